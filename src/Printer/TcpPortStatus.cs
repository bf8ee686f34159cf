namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// One open TCP port of the printer: its number and name, the remote end and the state.
    /// </summary>
    public class TcpPortStatus
    {
        private readonly string portNumber;
        private readonly string portName;
        private readonly string remoteIpAddress;
        private readonly string remotePort;
        private readonly string status;

        public TcpPortStatus(string portNumber, string portName, string remoteIpAddress, string remotePort, string status)
        {
            this.portNumber = portNumber;
            this.portName = portName;
            this.remoteIpAddress = remoteIpAddress;
            this.remotePort = remotePort;
            this.status = status;
        }

        /// <summary>
        /// The port, its name, the remote address and port, and the state, e.g. "9100 raw 10.0.0.2:51234 ESTABLISHED".
        /// </summary>
        public override string ToString()
        {
            return $"{portNumber} {portName} {remoteIpAddress}:{remotePort} {status}";
        }
    }
}
