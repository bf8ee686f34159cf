using Zebra.Sdk.Printer;

namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// Reconnects to a printer that restarts, and hands the printer back to the handler once it is online.
    /// </summary>
    public interface ConnectionReestablisher
    {
        void ReestablishConnection(PrinterReconnectionHandler handler);
    }
}
