using System.IO;
using System.Text;
using System.Threading;
using Xunit;
using Zebra.Sdk.Printer.Internal;
using StandIn = PrinterStandIn.PrinterStandIn;

namespace PrinterCli.Tests
{
    public class FirmwareTests : IClassFixture<StandInFixture>
    {
        private readonly StandInFixture fixture;

        public FirmwareTests(StandInFixture fixture)
        {
            this.fixture = fixture;
            fixture.Printer.Settings["standin.restart_pause_ms"] = "100";
        }

        private static string FirmwareFile(string version)
        {
            string file = Path.GetTempFileName();
            // The first line "! FIRMWARE <version>" is the only part the version is read from. The
            // bytes after it and the closing marker are just payload.
            File.WriteAllText(file, $"! FIRMWARE {version}\nfirmware bytes\n! END FIRMWARE\n");
            return file;
        }

        [Fact]
        public void UpdateSendsANewVersionAndSkipsTheSameOne()
        {
            string file = FirmwareFile("V90.1.1Z");
            try
            {
                ConsoleCapture run = ConsoleCapture.Run("update", fixture.Address, file, "-v", "--timeout", "5000");
                Assert.Equal(0, run.ExitCode);
                Assert.Contains("upgrading to V90.1.1Z", run.Out);
                Assert.Contains("is back online with firmware version V90.1.1Z", run.Out);
                Assert.Equal("V90.1.1Z", fixture.Printer.Settings["appl.name"]);

                // Only the bytes received after this point count. Because the second run leaves no
                // "FIRMWARE" text among them, the file was not sent again once the versions
                // matched.
                int before = fixture.Printer.Received.Length;
                run = ConsoleCapture.Run("update", fixture.Address, file, "-v");
                Assert.Contains("Printer is up to date with firmware version V90.1.1Z", run.Out);
                byte[] received = fixture.Printer.Received;
                Assert.DoesNotContain("FIRMWARE", Encoding.ASCII.GetString(received, before, received.Length - before));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Theory]
        [InlineData("! FIRMWARE V85.20.20Z\r\nfirmware bytes\r\n! END FIRMWARE\r\n", "V85.20.20Z")]
        [InlineData("! FIRMWARE \nfirmware bytes", "")]
        [InlineData("^XA^FDnot firmware^FS^XZ\n! FIRMWARE V85.20.20Z", "")]
        [InlineData("", "")]
        public void TheVersionIsTheOneTheFirstLineNames(string contents, string version)
        {
            // The version comes only from a first line that starts with "! FIRMWARE ". A CRLF
            // ending is stripped, a blank name gives "", and a firmware line that is not first
            // gives "", as does an empty stream.
            Assert.Equal(version, FirmwareUtil.ExtractFirmwareVersion(new MemoryStream(Encoding.ASCII.GetBytes(contents))));
        }

        [Theory]
        [InlineData("V85.20.19Z", "V85.20.19Z", true)]
        [InlineData("V85.20.19Z", " v85.20.19z", true)]
        [InlineData("V85.20.19Z", "V85.20.20Z", false)]
        [InlineData("V85.20.19Z", "", false)]
        [InlineData("", "", false)]
        public void VersionsMatchOnlyWhenBothNameTheSameOne(string current, string candidate, bool match)
        {
            // As the inline data shows, case and surrounding spaces are ignored (" v85.20.19z"
            // matches "V85.20.19Z"). An empty version never matches, even against another empty
            // one.
            Assert.Equal(match, FirmwareUtil.FirmwareVersionsMatch(current, candidate));
        }

        [Fact]
        public void UpdateFailsWhenThePrinterDoesNotComeBackInTime()
        {
            string file = FirmwareFile("V90.2.0Z");
            using (StandIn printer = new StandIn(rawPort: 0, statusPort: 0, log: TextWriter.Null))
            using (ManualResetEventSlim back = new ManualResetEventSlim())
            {
                printer.Start();
                printer.Settings["standin.restart_pause_ms"] = "2000";
                printer.Restarted += back.Set;
                // The 200 ms timeout is far below the 2000 ms restart pause, so the program gives
                // up waiting and exits with 1.
                ConsoleCapture run = ConsoleCapture.Run("update", "127.0.0.1:" + printer.RawPort, file, "--timeout", "200");
                File.Delete(file);
                back.Wait(5000);
                Assert.Equal(1, run.ExitCode);
                Assert.Contains("Error updating printer firmware.", run.Out);
                Assert.Contains("Timed out waiting for the printer to come back online", run.Error);
            }
        }
    }
}
