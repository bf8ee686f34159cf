namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// A printer that runs Link-OS.
    /// </summary>
    public interface ZebraPrinterLinkOs : ZebraPrinter
    {
        LinkOsInformation LinkOsInformation { get; }
    }
}
