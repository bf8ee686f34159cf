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

        /// <summary>
        /// Sends the firmware file whatever version the printer has, then waits up to timeout
        /// milliseconds (180000 when 0) for the printer to restart and come back online.
        /// </summary>
        void UpdateFirmwareUnconditionally(string firmwareFilePath, long timeout, FirmwareUpdateHandler handler);
    }
}
