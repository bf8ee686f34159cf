using System;

namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// Told how a firmware update goes: the progress of the download, its end, and the printer
    /// online again with its firmware version. Each call is passed to the settable action, if any.
    /// </summary>
    public class FirmwareUpdateHandler : PrinterReconnectionHandler
    {
        public Action<ZebraPrinterLinkOs, string> printerOnline;
        public Action firmwareDownloadComplete;
        public Action<long, long> progressUpdate;

        public virtual void PrinterOnline(ZebraPrinterLinkOs printer, string firmwareVersion)
        {
            printerOnline?.Invoke(printer, firmwareVersion);
        }

        public virtual void FirmwareDownloadComplete()
        {
            firmwareDownloadComplete?.Invoke();
        }

        public virtual void ProgressUpdate(long bytesWritten, long totalBytes)
        {
            progressUpdate?.Invoke(bytesWritten, totalBytes);
        }
    }
}
