namespace Zebra.Sdk.Comm.Internal
{
    /// <summary>
    /// Opens a TCP socket to an address and port.
    /// </summary>
    class TcpZebraConnector : ZebraConnector
    {
        private readonly string address;
        private readonly int port;

        public TcpZebraConnector(string address, int port)
        {
            this.address = address;
            this.port = port;
        }

        public ZebraSocket Open()
        {
            ZebraSocket socket = new TcpZebraSocket(address, port);
            socket.Connect();
            return socket;
        }
    }
}
