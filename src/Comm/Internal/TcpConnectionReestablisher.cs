using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.Comm.Internal
{
    /// <summary>
    /// Reconnects to the same address and port with the old timeouts, waits for the printer to
    /// answer, then passes a Link-OS printer and its firmware version to the handler.
    /// </summary>
    class TcpConnectionReestablisher : ConnectionReestablisherBase, ConnectionReestablisher
    {
        /// <summary>
        /// Waited before reconnecting, so the printer has gone down before it is polled.
        /// </summary>
        private static readonly int POWER_DOWN_DELAY = 1000;

        public TcpConnectionReestablisher(Connection c, long thresholdTime) : base(c, thresholdTime)
        {
        }

        public override void ReestablishConnection(PrinterReconnectionHandler handler)
        {
            TcpConnection tcpConnection = (TcpConnection)zebraPrinterConnection;
            // Without this wait the old, still-up printer could answer the probe before it
            // restarts.
            Sleeper.Sleep(POWER_DOWN_DELAY);
            Connection printerConnection = new TcpConnection(tcpConnection.Address, int.Parse(tcpConnection.PortNumber), tcpConnection.MaxTimeoutForRead, tcpConnection.TimeToWaitForMoreData);
            string fwVersion = WaitForPrinterToComeOnlineViaSgdAndGetFwVer(printerConnection);

            ZebraPrinterLinkOs linkOsPrinter = ZebraPrinterFactory.CreateLinkOsPrinter(ZebraPrinterFactory.GetInstance(printerConnection));
            handler.PrinterOnline(linkOsPrinter, fwVersion);
        }
    }
}
