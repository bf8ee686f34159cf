using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// A printer reached over a connection.
    /// </summary>
    public interface ZebraPrinter
    {
        Connection Connection { get; }

        PrinterLanguage PrinterControlLanguage { get; }
    }
}
