using System;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.Comm.Internal
{
    /// <summary>
    /// What the reestablishers share: polling a restarted printer until it answers, within a time limit.
    /// </summary>
    public abstract class ConnectionReestablisherBase
    {
        private const int RETRY_INTERVAL = 1000;

        protected Connection zebraPrinterConnection;
        protected long startTime;
        protected long thresholdTime;

        protected ConnectionReestablisherBase(Connection c, long thresholdTime)
        {
            this.zebraPrinterConnection = c;
            this.thresholdTime = thresholdTime;
        }

        public abstract void ReestablishConnection(PrinterReconnectionHandler handler);

        /// <summary>
        /// Opens the connection and asks for appl.name until the printer answers; the connection is
        /// left open. Throws ConnectionException once the threshold time has passed.
        /// </summary>
        protected string WaitForPrinterToComeOnlineViaSgdAndGetFwVer(Connection connection)
        {
            startTime = Math.Abs(Environment.TickCount);
            while (true)
            {
                try
                {
                    connection.Open();
                    string firmwareVersion = SGD.GET("appl.name", connection);
                    if (!string.IsNullOrEmpty(firmwareVersion))
                    {
                        return firmwareVersion;
                    }
                }
                catch (ConnectionException)
                {
                }
                try
                {
                    connection.Close();
                }
                catch (ConnectionException)
                {
                }
                Sleeper.Sleep(RETRY_INTERVAL);
                TimeoutCheck();
            }
        }

        protected void TimeoutCheck()
        {
            if (Math.Abs(Environment.TickCount) - startTime > thresholdTime)
            {
                throw new ConnectionException("Timed out waiting for the printer to come back online");
            }
        }
    }
}
