using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace PrinterCli.Tests
{
    public class FontTests : IClassFixture<StandInFixture>, IDisposable
    {
        /// <summary>A real TrueType font, from Debian's fonts-dejavu-core.</summary>
        private const string Font = "/usr/share/fonts/truetype/dejavu/DejaVuSansMono.ttf";

        private readonly StandInFixture fixture;
        /// <summary>
        /// Each test instance gets a fresh, uniquely named folder, so copied font files never
        /// collide between tests.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "FontTests-" + Guid.NewGuid().ToString("N"));

        public FontTests(StandInFixture fixture)
        {
            this.fixture = fixture;
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // Recursive delete, so files copied in by a test go with the folder.
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The local file of the stand-in's store that holds the printer file, once its log says it is
        /// stored (two seconds at most).
        /// </summary>
        private string StoredFile(string name)
        {
            // The log line must end with the name and the font's exact byte count. A partial store
            // therefore keeps the loop waiting, up to 100 × 20 ms.
            for (int i = 0; i < 100 && !fixture.Printer.Log.Any(line => line.EndsWith("stored " + name + ", " + new FileInfo(Font).Length + " bytes")); i++)
            {
                Thread.Sleep(20);
            }
            // The path is returned even if the log line never appeared. The byte comparison in the
            // caller then reports the failure.
            return fixture.Printer.FilePath(name);
        }

        [Theory]
        [InlineData("E:FONT.TTF")]
        [InlineData("E:FONT.TTE", "--tte")]
        [InlineData("E:SANS.TTF", "--name", "E:SANS.TTF")]
        public void ConvertFontJobStoresTheFontOnThePrinterUnderItsName(string name, params string[] options)
        {
            // Without "--name" the printer name defaults to E:FONT with an extension from the
            // type: ".TTF", or ".TTE" when "--tte" is given. "--name" replaces it outright.
            ConsoleCapture run = ConsoleCapture.Run(new[] { "convertfont", Font, "--printer", fixture.Address }.Concat(options).ToArray());
            Assert.Equal(0, run.ExitCode);
            // The stored file must match the source font byte for byte, so the download header
            // must not end up in the store.
            Assert.Equal(File.ReadAllBytes(Font), File.ReadAllBytes(StoredFile(name)));
        }

        [Theory]
        [InlineData("font.ttf", "T")]
        [InlineData("font.TTE", "E")]
        [InlineData("font.otf", "T")]
        [InlineData("font", "T")]
        [InlineData("font.tte", "T", "--ttf")]
        [InlineData("font.ttf", "E", "-e")]
        public void TypeComesFromTheOptionElseTheExtensionElseTtf(string fileName, string kind, params string[] options)
        {
            string file = Path.Combine(folder, fileName);
            // Only the copy's file name varies between cases; its contents are always the real
            // font.
            File.Copy(Font, file);
            // With no "--printer" or "--save", the command goes to standard output as hex digits.
            ConsoleCapture run = ConsoleCapture.Run(new[] { "convertfont", file }.Concat(options).ToArray());
            Assert.Equal(0, run.ExitCode);

            byte[] font = File.ReadAllBytes(Font);
            // The expected header uses the default name E:FONT whatever the file is called, then
            // B, the type letter, the font's length in bytes, and two commas.
            byte[] header = Encoding.ASCII.GetBytes($"~DYE:FONT,B,{kind},{font.Length},,");
            string hex = run.Out;
            // Each pair of hex characters becomes one byte. For example, "7E" becomes 0x7E, the
            // "~" that starts the header.
            byte[] output = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
            Assert.Equal(header.Concat(font).ToArray(), output);
        }

        [Fact]
        public void SaveWritesTheCommandForTheFontOnStandardInput()
        {
            string file = Path.Combine(folder, "font.zpl");
            // The font comes from standard input here: "not a real font" is 15 bytes, which is the
            // length the header must carry.
            Assert.Equal(0, ConsoleCapture.RunProgram("not a real font", "convertfont", "--tte", "--name", "R:MY.TTE", "--save", file).ExitCode);
            // The saved file holds the raw command rather than hex. The name keeps its drive and
            // loses its extension, and "--tte" gives type E.
            Assert.Equal("~DYR:MY,B,E,15,,not a real font", File.ReadAllText(file));
        }

        [Fact]
        public void APrinterThatIsNotLinkOsIsRefused()
        {
            fixture.Printer.Settings.TryRemove("appl.link_os_version", out string version);
            int before = fixture.Printer.Log.Count;
            try
            {
                ConsoleCapture run = ConsoleCapture.Run("convertfont", Font, "--printer", fixture.Address);
                Assert.Equal(1, run.ExitCode);
                Assert.Equal("The printer is not a Link-OS printer", run.Error.Trim());
                // Only log lines written after this run started are checked. No "~DY" among them
                // means the refusal came before any font was sent.
                Assert.DoesNotContain(fixture.Printer.Log.Skip(before), line => line.Contains("~DY"));
            }
            finally
            {
                fixture.Printer.Settings["appl.link_os_version"] = version;
            }
        }
    }
}
