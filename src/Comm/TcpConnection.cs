using System.Collections.Generic;
using Zebra.Sdk.Comm.Internal;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// A connection to the raw port of a network printer, described as [TCP:]host[:port].
    /// </summary>
    public class TcpConnection : ConnectionA
    {
        public static readonly int DEFAULT_ZPL_TCP_PORT = 9100;

        protected string address;
        protected int port;

        protected TcpConnection(ConnectionInfo connectionInfo) : this(ParseConnectionInfo(connectionInfo, "TCP", true, DEFAULT_ZPL_TCP_PORT))
        {
        }

        private TcpConnection(string[] addressAndPort) : this(addressAndPort[0], int.Parse(addressAndPort[1]))
        {
        }

        public TcpConnection(string address, int port) : this(address, port, DEFAULT_MAX_TIMEOUT_FOR_READ, DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA)
        {
        }

        public TcpConnection(string address, int port, int maxTimeoutForRead, int timeToWaitForMoreData)
        {
            this.address = address;
            this.port = port;
            this.maxTimeoutForRead = maxTimeoutForRead;
            this.timeToWaitForMoreData = timeToWaitForMoreData;
            this.zebraConnector = new TcpZebraConnector(address, port);
        }

        /// <summary>
        /// Reads prefix:host[:port] (the prefix optional when prefixOptional is set) into the host
        /// and the port, the default port when none is given.
        /// </summary>
        internal static string[] ParseConnectionInfo(ConnectionInfo connectionInfo, string prefix, bool prefixOptional, int defaultPort)
        {
            string data = connectionInfo.GetMyData();
            List<string> matches = RegexUtil.GetMatches(@"^\s*(?i:(" + prefix + @":)" + (prefixOptional ? "?" : "") + @")([^:\s]+)(:(\d+))?\s*$", data);
            if (matches.Count == 0)
            {
                throw new NotMyConnectionDataException($"{prefix} connection doesn't understand {data}");
            }
            return new[] { matches[2], matches[4] != "" ? matches[4] : defaultPort.ToString() };
        }

        public string Address
        {
            get { return address; }
        }

        public string PortNumber
        {
            get { return port.ToString(); }
        }

        public override string ToString()
        {
            return $"TCP:{address}:{port}";
        }

        public override string SimpleConnectionName
        {
            get { return $"{address}:{port}"; }
        }

        /// <summary>
        /// Reconnects to the same address and port once the printer has restarted.
        /// </summary>
        public override ConnectionReestablisher GetConnectionReestablisher(long thresholdTime)
        {
            return new TcpConnectionReestablisher(this, thresholdTime);
        }
    }
}
