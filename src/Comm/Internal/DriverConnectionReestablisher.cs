/*
 * Reconnects to a printer reached through a DriverPrinterConnection after it drops offline. It
 * waits a fixed delay and opens a new connection with the old connection's printer name and read
 * timeouts. It waits through the inherited WaitForPrinterToComeOnlineViaSgdAndGetFwVer for the
 * firmware version, then hands a Link-OS printer built on the new connection to the handler.
 */
using System;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.Comm.Internal
{
    /// <summary>
    /// This class provides an implementation of the <see cref="Zebra.Sdk.Comm.ConnectionReestablisher"/> interface
    /// for <see cref="Zebra.Sdk.Comm.DriverPrinterConnection"/> s.
    /// </summary>
    class DriverConnectionReestablisher : ConnectionReestablisherBase, ConnectionReestablisher
    {
        /// <summary>
        /// 60 * 1000 ms: ReestablishConnection blocks the calling thread a full minute before its
        /// first attempt.
        /// </summary>
        private static readonly int POWER_DOWN_DELAY = 60 * 1000;

        public DriverConnectionReestablisher(Connection c, long thresholdTime) : base(c, thresholdTime)
        { }

        public override void ReestablishConnection(Printer.PrinterReconnectionHandler handler)
        {
            DriverPrinterConnection driverConnection = (DriverPrinterConnection) zebraPrinterConnection;
            string systemName = driverConnection.PrinterName;
            int maxTimeoutForRead = driverConnection.MaxTimeoutForRead;
            int timeToWaitForMoreData = driverConnection.TimeToWaitForMoreData;
            Sleeper.Sleep(POWER_DOWN_DELAY);
            DriverPrinterConnection conn = new DriverPrinterConnection(systemName, maxTimeoutForRead, timeToWaitForMoreData);
            
            String fwVer = WaitForPrinterToComeOnlineViaSgdAndGetFwVer(conn);
            ZebraPrinterLinkOs printerLinkOs = ZebraPrinterFactory.CreateLinkOsPrinter(ZebraPrinterFactory.GetInstance(conn));
            handler.PrinterOnline(printerLinkOs, fwVer);
        }
    }
}
