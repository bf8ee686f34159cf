using System.Collections.Generic;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// A connection over both a printer's raw and status ports, described as
    /// TCP_MULTI:host[:printingPort[:statusPort]].
    /// </summary>
    public class MultichannelTcpConnection : MultichannelConnection
    {
        private string address;
        private int printingPort;
        private int statusPort;

        protected MultichannelTcpConnection(ConnectionInfo connectionInfo)
        {
            string data = connectionInfo.GetMyData();
            List<string> matches = RegexUtil.GetMatches(@"^\s*(?i:TCP_MULTI:)([^:\s]+)(:(\d+))?(:(\d+))?\s*$", data);
            if (matches.Count == 0)
            {
                throw new NotMyConnectionDataException($"TCP_MULTI connection doesn't understand {data}");
            }
            Init(matches[1], matches[3] != "" ? int.Parse(matches[3]) : TcpConnection.DEFAULT_ZPL_TCP_PORT,
                matches[5] != "" ? int.Parse(matches[5]) : TcpStatusConnection.DEFAULT_STATUS_TCP_PORT);
        }

        public MultichannelTcpConnection(string address, int printingPort, int statusPort)
        {
            Init(address, printingPort, statusPort);
        }

        private void Init(string address, int printingPort, int statusPort)
        {
            this.address = address;
            this.printingPort = printingPort;
            this.statusPort = statusPort;
            raw = new TcpConnection(address, printingPort);
            settings = new TcpStatusConnection(address, statusPort);
        }

        public override string ToString()
        {
            return $"TCP_MULTI:{address}:{printingPort}:{statusPort}";
        }
    }
}
