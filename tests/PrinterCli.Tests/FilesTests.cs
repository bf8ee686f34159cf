/*
 * Tests the file jobs ls, delete, store and get against the printer from StandInFixture. The tests
 * read and write that printer's file store directly through FileNames, FilePath and StoreFile.
 * Each test calls Seed to reset the store, runs a job through ConsoleCapture, and then compares
 * either the printed text or the file names polled with Files. A temporary folder holds local
 * files for one test and is removed in Dispose. One test builds a CISDF header directly with
 * FileWrapper.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;
using Zebra.Sdk.Printer.Operations.Internal;

namespace PrinterCli.Tests
{
    public class FilesTests : IClassFixture<StandInFixture>, IDisposable
    {
        /// <summary>
        /// This is 700 bytes of i*7 kept to a byte; for example, i = 37 gives 259, stored as 3.
        /// Because 7 and 256 share no factor, every byte value occurs.
        /// </summary>
        private static readonly byte[] Binary = Enumerable.Range(0, 700).Select(i => (byte)(i * 7)).ToArray();
        private readonly StandInFixture fixture;
        /// <summary>
        /// xUnit builds the class once per test, so a fresh GUID name keeps tests from sharing
        /// local files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public FilesTests(StandInFixture fixture)
        {
            this.fixture = fixture;
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>Empties the printer's file store, then stores each name with its name as contents.</summary>
        private void Seed(params string[] names)
        {
            foreach (string name in fixture.Printer.FileNames())
            {
                File.Delete(fixture.Printer.FilePath(name));
            }
            foreach (string name in names)
            {
                fixture.Printer.StoreFile(name, Encoding.ASCII.GetBytes(name));
            }
        }

        /// <summary>The printer's file names once the condition holds on them (two seconds at most).</summary>
        private string Files(Func<string, bool> done)
        {
            string names = "";
            // Polls every 20 ms, up to 100 times, and returns the last list even if the condition
            // never held. The caller's assertion then shows what was actually there.
            for (int i = 0; i < 100 && !done(names = string.Join(",", fixture.Printer.FileNames())); i++)
            {
                Thread.Sleep(20);
            }
            return names;
        }

        private string TempFile(string name, byte[] data)
        {
            File.WriteAllBytes(Path.Combine(folder, name), data);
            return Path.Combine(folder, name);
        }

        /// <summary>
        /// With no filter every drive is listed, and '*.ZPL' without a drive matches on both E: and
        /// R:. A filter matching nothing prints 'No files found.'
        /// </summary>
        [Theory]
        [InlineData(null, "E:A.ZPL\nE:B.GRF\nE:README\nR:C.ZPL\n")]
        [InlineData("E:*.ZPL", "E:A.ZPL\n")]
        [InlineData("*.ZPL", "E:A.ZPL\nR:C.ZPL\n")]
        [InlineData("E:R*", "E:README\n")]
        [InlineData("R:*.GRF", "No files found.\n")]
        public void LsJobListsTheFilesMatchingTheFilter(string filter, string expected)
        {
            Seed("E:A.ZPL", "E:B.GRF", "R:C.ZPL", "E:README");
            ConsoleCapture run = filter == null ? ConsoleCapture.Run("ls", fixture.Address) : ConsoleCapture.Run("ls", fixture.Address, filter);
            Assert.Equal(0, run.ExitCode);
            // Carriage returns are dropped so the expected text holds under either newline style.
            Assert.Equal(expected, run.Out.Replace("\r", ""));
        }

        [Theory]
        [InlineData("--xml", "<PRINTER_FILES>\n  <FILE>E:A&amp;B.ZPL</FILE>\n  <FILE>E:C.ZPL</FILE>\n</PRINTER_FILES>\n")]
        [InlineData("--json", "{\n  \"files\": [\n    \"E:A&B.ZPL\",\n    \"E:C.ZPL\"\n  ]\n}\n")]
        public void LsListsAsXmlOrJson(string option, string expected)
        {
            Seed("E:A&B.ZPL", "E:C.ZPL");
            ConsoleCapture run = ConsoleCapture.Run("ls", fixture.Address, "E:*.*", option);
            Assert.Equal(expected, run.Out.Replace("\r", ""));
        }

        [Fact]
        public void DeleteJobDeletesTheMatchingFilesAndReportsThemWhenVerbose()
        {
            Seed("E:A.ZPL", "E:B.ZPL", "R:C.ZPL", "E:D.GRF");
            ConsoleCapture run = ConsoleCapture.Run("delete", fixture.Address, "E:*.ZPL", "-v");
            // Verbose output counts and lists the deleted files, and a second run finds nothing
            // left to delete.
            Assert.Equal("Deleted 2 files:\n\tE:A.ZPL\n\tE:B.ZPL\n", run.Out.Replace("\r", ""));
            Assert.Equal("No files deleted\n", ConsoleCapture.Run("delete", fixture.Address, "E:*.ZPL", "-v").Out.Replace("\r", ""));

            // Without a drive, the pattern also takes R:C.ZPL, leaving only the GRF file.
            Assert.Equal(0, ConsoleCapture.Run("delete", fixture.Address, "*.ZPL").ExitCode);
            Assert.Equal("E:D.GRF", Files(names => names == "E:D.GRF"));
        }

        [Fact]
        public void StoreJobStoresTextAndBinaryFiles()
        {
            Seed();
            // This non-ASCII UTF-8 text must come back byte for byte, which is checked below.
            string text = TempFile("label.zpl", Encoding.UTF8.GetBytes("^XA^FDgrüße^FS^XZ"));
            string binary = TempFile("logo.bin", Binary);
            Assert.Equal(0, ConsoleCapture.Run("store", fixture.Address, text).ExitCode);
            Assert.Equal(0, ConsoleCapture.Run("store", fixture.Address, binary, "--name", "E:LOGO.GRF").ExitCode);
            // The local name label.zpl is stored as E:LABEL.ZPL, upper-cased on drive E:.
            Assert.Equal("E:LABEL.ZPL,E:LOGO.GRF", Files(names => names.Contains("LOGO")));
            Assert.Equal("^XA^FDgrüße^FS^XZ", File.ReadAllText(fixture.Printer.FilePath("E:LABEL.ZPL")));
            Assert.Equal(Binary, File.ReadAllBytes(fixture.Printer.FilePath("E:LOGO.GRF")));

            ConsoleCapture missing = ConsoleCapture.Run("store", fixture.Address, text + ".none");
            Assert.Equal(1, missing.ExitCode);
            Assert.Contains("File does not exist.", missing.Error);
        }

        /// <summary>
        /// Without a given name, the base name is cut to 16 characters and the extension to 3, all
        /// upper case on E:. So labelformatlongname1 becomes LABELFORMATLONGN, and jpeg becomes
        /// JPE.
        /// </summary>
        [Theory]
        [InlineData("labelformatlongname1.zpl", null, "E:LABELFORMATLONGN.ZPL")]
        [InlineData("Readme", null, "E:README")]
        [InlineData("photo.jpeg", null, "E:PHOTO.JPE")]
        [InlineData("photo.jpeg", "R:OTHER.TXT", "R:OTHER.TXT")]
        public void StoreNamesTheFileFromTheLocalNameUnlessOneIsGiven(string local, string name, string expected)
        {
            Seed();
            string file = TempFile(local, Encoding.ASCII.GetBytes("data"));
            ConsoleCapture run = name == null ? ConsoleCapture.Run("store", fixture.Address, file) : ConsoleCapture.Run("store", fixture.Address, file, "-n", name);
            Assert.Equal(0, run.ExitCode);
            Assert.Equal(expected, Files(names => names != ""));
        }

        [Theory]
        [InlineData("ABC", "3", "00C6")]
        [InlineData(null, "300", "2AD4")]
        public void CisdfHeaderCarriesNameSizeAndChecksum(string text, string size, string checksum)
        {
            // The expected checksums equal the byte sum kept to four hex digits. For ABC, 65 + 66
            // + 67 = 198 = 00C6; for 300 bytes of 255, the sum is 76500 = 0x12AD4, giving 2AD4.
            byte[] data = text == null ? Enumerable.Repeat((byte)0xFF, 300).ToArray() : Encoding.ASCII.GetBytes(text);
            MemoryStream source = new MemoryStream(data);
            using (PrinterFileDescriptor d = new PrinterFileDescriptor(source, "E:CERT.NRD", new PrinterFileMetadata(source)))
            {
                Assert.Equal($"! CISDF\r\nE:CERT.NRD\r\n{size}\r\n{checksum}\r\n", FileWrapper.CreateCisdfHeader(d));
                // The stream is back at its start after the header is made, so the body can still
                // be read from its first byte.
                Assert.Equal(0, d.SourceStream.Position);
            }
        }

        [Fact]
        public void GetJobFetchesAFileToStandardOutputToAFileAndOverFtp()
        {
            Seed("E:LABEL.ZPL");
            fixture.Printer.StoreFile("E:LOGO.GRF", Binary);
            // Seed stored each name as the file's contents, so the printed text is the name
            // itself.
            Assert.Equal("E:LABEL.ZPL", ConsoleCapture.Run("get", fixture.Address, "E:LABEL.ZPL").Out);

            string saved = Path.Combine(folder, "saved");
            Assert.Equal(0, ConsoleCapture.Run("get", fixture.Address, "E:LOGO.GRF", "--save", saved).ExitCode);
            Assert.Equal(Binary, File.ReadAllBytes(saved));

            // The same file is fetched again after StartFtp, with the password passed by -p and
            // the short -s form of --save.
            fixture.Printer.StartFtp("secret");
            File.Delete(saved);
            Assert.Equal(0, ConsoleCapture.Run("get", fixture.Address, "E:LOGO.GRF", "-p", "secret", "-s", saved).ExitCode);
            Assert.Equal(Binary, File.ReadAllBytes(saved));
        }
    }
}
