using System.IO;

namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// A printer that runs Link-OS.
    /// </summary>
    public interface ZebraPrinterLinkOs : ZebraPrinter
    {
        LinkOsInformation LinkOsInformation { get; }

        /// <summary>
        /// Stores the TrueType font of source on the printer as a TTF named pathOnPrinter.
        /// </summary>
        void DownloadTtfFont(Stream source, string pathOnPrinter);

        /// <summary>
        /// Stores the TrueType font of source on the printer as a TTE named pathOnPrinter.
        /// </summary>
        void DownloadTteFont(Stream source, string pathOnPrinter);
    }
}
