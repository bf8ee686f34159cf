/*
 * Wraps a TcpClient as a ZebraSocket: the constructor only stores the address and port, and
 * Connect creates and connects the client, which the stream getters and Available need first.
 */
using System.IO;
using System.Net.Sockets;

namespace Zebra.Sdk.Comm.Internal
{
    /// <summary>
    /// A TCP socket to a printer's port.
    /// </summary>
    class TcpZebraSocket : ZebraSocket
    {
        private readonly string address;
        private readonly int port;
        private TcpClient client;

        public TcpZebraSocket(string address, int port)
        {
            this.address = address;
            this.port = port;
        }

        public void Connect()
        {
            client = new TcpClient();
            client.Connect(address, port);
        }

        public Stream GetInputStream()
        {
            // Input and output are the same network stream of the client.
            return client.GetStream();
        }

        public Stream GetOutputStream()
        {
            return client.GetStream();
        }

        public int Available
        {
            get { return client.Available; }
        }

        public void Close()
        {
            // Null-safe, so closing before Connect does nothing.
            client?.Close();
        }
    }
}
