namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// Told when a printer that restarted is online again.
    /// </summary>
    public interface PrinterReconnectionHandler
    {
        void PrinterOnline(ZebraPrinterLinkOs printer, string firmwareVersion);
    }
}
