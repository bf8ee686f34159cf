using System.IO;
using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Printer.Internal
{
    /// <summary>
    /// A printer on a connection, with its language and, for a Link-OS printer, its Link-OS version.
    /// </summary>
    class ZebraPrinterImpl : ZebraPrinterLinkOs
    {
        public ZebraPrinterImpl(Connection connection, PrinterLanguage language, LinkOsInformation linkOsInformation)
        {
            Connection = connection;
            PrinterControlLanguage = language;
            LinkOsInformation = linkOsInformation;
        }

        public Connection Connection { get; }

        public PrinterLanguage PrinterControlLanguage { get; }

        public LinkOsInformation LinkOsInformation { get; }

        public void DownloadTtfFont(Stream source, string pathOnPrinter)
        {
            MemoryStream command = new MemoryStream();
            FontConverterZpl.SaveAsTtfPrinterFont(source, command, pathOnPrinter);
            Connection.Write(command.ToArray());
        }

        public void DownloadTteFont(Stream source, string pathOnPrinter)
        {
            MemoryStream command = new MemoryStream();
            FontConverterZpl.SaveAsTtePrinterFont(source, command, pathOnPrinter);
            Connection.Write(command.ToArray());
        }
    }
}
