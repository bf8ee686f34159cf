using Zebra.Sdk.Comm.Internal;

namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// A connection to the status port of a network printer, described as TCP_STATUS:host[:port].
    /// </summary>
    public class TcpStatusConnection : ConnectionStatusA
    {
        public static readonly int DEFAULT_STATUS_TCP_PORT = 9200;

        protected string address;
        protected int port;

        protected TcpStatusConnection(ConnectionInfo connectionInfo) : this(TcpConnection.ParseConnectionInfo(connectionInfo, "TCP_STATUS", false, DEFAULT_STATUS_TCP_PORT))
        {
        }

        private TcpStatusConnection(string[] addressAndPort) : this(addressAndPort[0], int.Parse(addressAndPort[1]))
        {
        }

        public TcpStatusConnection(string address, int port) : this(address, port, DEFAULT_MAX_TIMEOUT_FOR_READ, DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA)
        {
        }

        public TcpStatusConnection(string address, int port, int maxTimeoutForRead, int timeToWaitForMoreData)
        {
            this.address = address;
            this.port = port;
            this.maxTimeoutForRead = maxTimeoutForRead;
            this.timeToWaitForMoreData = timeToWaitForMoreData;
            this.zebraConnector = new TcpZebraConnector(address, port);
        }

        public override string ToString()
        {
            return $"TCP_STATUS:{address}:{port}";
        }

        public override string SimpleConnectionName
        {
            get { return $"{address}:{port}"; }
        }
    }
}
