using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Printer;

namespace PrinterCli.Tests
{
    public class SendTests : IClassFixture<StandInFixture>
    {
        private readonly StandInFixture fixture;

        public SendTests(StandInFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// What the stand-in received after the first count bytes, once it has come (two seconds at most).
        /// </summary>
        private string ReceivedSince(int count, Encoding encoding, string expected)
        {
            string received = "";
            // The increment part sleeps after every check, so a wait that never matches takes
            // about two seconds and returns the last text read.
            for (int i = 0; i < 100 && received != expected; i++, System.Threading.Thread.Sleep(20))
            {
                received = encoding.GetString(fixture.Printer.Received.Skip(count).ToArray());
            }
            return received;
        }

        [Fact]
        public void SendJobSendsDataFilesAndStandardInputInTheEncoding()
        {
            int before = fixture.Printer.Received.Length;
            // The data argument is not a file here, so the text itself is sent. Without "-e" it
            // goes as UTF-8, so "ü" and "ß" arrive as multi-byte sequences.
            Assert.Equal(0, ConsoleCapture.Run("send", fixture.Address, "^XA^FDgrüße^FS^XZ", "--tcp").ExitCode);
            Assert.Equal("^XA^FDgrüße^FS^XZ", ReceivedSince(before, Encoding.UTF8, "^XA^FDgrüße^FS^XZ"));

            string file = Path.GetTempFileName();
            // File.WriteAllText writes UTF-8. Matching the ISO-8859-1 decoding below therefore
            // shows that the program re-encoded the text, "ñ" becoming a single byte.
            File.WriteAllText(file, "ñ from a file");
            before = fixture.Printer.Received.Length;
            // The data argument is an existing file's path, so its contents are sent rather than
            // the path.
            Assert.Equal(0, ConsoleCapture.Run("send", fixture.Address, file, "-e", "ISO-8859-1").ExitCode);
            Assert.Equal("ñ from a file", ReceivedSince(before, Encoding.GetEncoding("ISO-8859-1"), "ñ from a file"));
            File.Delete(file);

            before = fixture.Printer.Received.Length;
            // With no data argument, what the program reads on standard input is sent.
            Assert.Equal(0, ConsoleCapture.RunProgram("piped data", "send", fixture.Address).ExitCode);
            Assert.Equal("piped data", ReceivedSince(before, Encoding.UTF8, "piped data"));
        }

        [Fact]
        public void SendJsonJobGetsAndSetsSettings()
        {
            // A null value asks for the setting's current value, and the reply is printed as JSON.
            ConsoleCapture get = ConsoleCapture.Run("sendJSON", fixture.Address, "{}{\"device.languages\":null}");
            Assert.Equal("{\"device.languages\":\"zpl\"}", get.Out.Trim());

            ConsoleCapture set = ConsoleCapture.Run("sendJSON", fixture.Address, "{}{\"print.tone\":\"12.0\"}", "-s");
            Assert.Equal("", set.Out);
            Assert.Equal("12.0", fixture.Printer.Settings["print.tone"]);
        }

        [Fact]
        public void SendJsonToAPrinterNothingListensOnGivesTheConnectionError()
        {
            // Nothing listens on port 1 of loopback, so the connection fails and the run exits
            // with 1.
            ConsoleCapture run = ConsoleCapture.Run("sendJSON", "127.0.0.1:1", "{}{\"device.languages\":null}");
            Assert.Equal(1, run.ExitCode);
            Assert.Contains("Could not connect to 127.0.0.1:1", run.Error);
        }

        [Theory]
        [InlineData("--driver", "Could not build a connection from 'USB:name'")]
        [InlineData("--usb", "Could not build a connection from 'USB_DIRECT:name'")]
        [InlineData("--bluetooth", "Operating system not supported for Bluetooth connections")]
        public void WindowsOnlyTransportsAreRefusedHere(string option, string message)
        {
            // The messages show the connection string each option builds from the name: "USB:" for
            // "--driver" and "USB_DIRECT:" for "--usb". Neither can be built here, and Bluetooth
            // is refused outright.
            ConsoleCapture run = ConsoleCapture.Run("send", "name", "data", option);
            Assert.Equal(1, run.ExitCode);
            Assert.Contains(message, run.Error);
        }

        [Fact]
        public void SgdAndFactoryReadThePrinter()
        {
            Connection c = ConnectionBuilder.Build("TCP_STATUS:127.0.0.1:" + fixture.Printer.StatusPort);
            c.Open();
            try
            {
                SGD.SET("media.type", "label", c);
                Assert.Equal("label", SGD.GET("media.type", c));
                // An unknown setting reads back as "?" rather than throwing.
                Assert.Equal("?", SGD.GET("no.such.setting", c));

                ZebraPrinterLinkOs printer = ZebraPrinterFactory.GetLinkOsPrinter(c);
                Assert.Equal(PrinterLanguage.ZPL, printer.PrinterControlLanguage);
                // The major version comes from appl.link_os_version, restored as "6.3" below.
                Assert.Equal(6, printer.LinkOsInformation.Major);

                // Switching the language and blanking the Link-OS version makes the same
                // connection look like a plain line-print printer.
                fixture.Printer.Settings["device.languages"] = "line_print";
                fixture.Printer.Settings["appl.link_os_version"] = "";
                ZebraPrinter plain = ZebraPrinterFactory.GetInstance(c);
                Assert.Equal(PrinterLanguage.LINE_PRINT, plain.PrinterControlLanguage);
                // Creating a Link-OS printer from a non-Link-OS one gives null, whereas
                // GetLinkOsPrinter on the connection throws.
                Assert.Null(ZebraPrinterFactory.CreateLinkOsPrinter(plain));
                Assert.Throws<NotALinkOsPrinterException>(() => ZebraPrinterFactory.GetLinkOsPrinter(c));
            }
            finally
            {
                fixture.Printer.Settings["device.languages"] = "zpl";
                fixture.Printer.Settings["appl.link_os_version"] = "6.3";
                c.Close();
            }
        }
    }
}
