/*
 * Checks how ConnectionBuilder reads connection strings and how TcpConnection times its reads. The
 * builder tests fix the connection type each prefix yields, the ports filled in when missing, that
 * ToString text builds back to the same string, and which strings are refused with
 * ConnectionException. The read test runs a local TCP server on its own thread, which sends bytes
 * on a fixed schedule.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using Zebra.Sdk.Comm;

namespace PrinterCli.Tests
{
    public class ConnectionTests
    {
        /// <summary>
        /// A string with no prefix is taken as TCP, and a lower-case prefix is accepted. Missing
        /// ports are filled in: 9100 for TCP, 9200 for the status channel, and 9200 as the second
        /// port of TCP_MULTI.
        /// </summary>
        [Theory]
        [InlineData("1.2.3.4", typeof(TcpConnection), "TCP:1.2.3.4:9100")]
        [InlineData("printer.local:6101", typeof(TcpConnection), "TCP:printer.local:6101")]
        [InlineData("tcp:1.2.3.4:6101", typeof(TcpConnection), "TCP:1.2.3.4:6101")]
        [InlineData("TCP_STATUS:1.2.3.4", typeof(TcpStatusConnection), "TCP_STATUS:1.2.3.4:9200")]
        [InlineData("TCP_MULTI:1.2.3.4:6101", typeof(MultichannelTcpConnection), "TCP_MULTI:1.2.3.4:6101:9200")]
        [InlineData("TCP_MULTI:1.2.3.4:6101:6102", typeof(MultichannelTcpConnection), "TCP_MULTI:1.2.3.4:6101:6102")]
        public void BuilderPicksTheTypeByItsStringAndToStringRoundTrips(string description, System.Type type, string text)
        {
            Connection c = ConnectionBuilder.Build(description);
            Assert.IsType(type, c);
            Assert.Equal(text, c.ToString());
            Assert.Equal(text, ConnectionBuilder.Build(text).ToString());
        }

        [Theory]
        [InlineData("USB:ZDesigner QLn320", "Could not build a connection from 'USB:ZDesigner QLn320'")]
        [InlineData("USB_DIRECT:\\\\?\\usb#vid_0a5f", "Could not build a connection from")]
        [InlineData("BT:11:22:33:44:55:66", "Operating system not supported for Bluetooth connections")]
        [InlineData("TCP:host:notaport", "Could not build a connection from")]
        public void StringsNothingTakesHereAreRefused(string description, string message)
        {
            ConnectionException e = Assert.Throws<ConnectionException>(() => ConnectionBuilder.Build(description));
            Assert.Contains(message, e.Message);
        }

        [Fact]
        public void ReadWaitsForTheFirstByteThenForMoreData()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // The server sends 'ab' at about 300 ms and 'cd' 100 ms later. After 800 ms of quiet
            // it sends 'ef', then waits 500 ms before closing the socket.
            Thread server = new Thread(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream s = client.GetStream();
                    Thread.Sleep(300);
                    s.Write(Encoding.ASCII.GetBytes("ab"), 0, 2);
                    Thread.Sleep(100);
                    s.Write(Encoding.ASCII.GetBytes("cd"), 0, 2);
                    Thread.Sleep(800);
                    s.Write(Encoding.ASCII.GetBytes("ef"), 0, 2);
                    Thread.Sleep(500);
                }
            });
            server.Start();
            // The assertions treat 1000 as how long Read waits for a first byte and 300 as the
            // longest gap it waits for more. 'ab' and 'cd' arrive 100 ms apart and join, and the
            // 800 ms pause ends that read. 'ef' arrives about 500 ms into the next read, and the
            // last read gets nothing before the server closes.
            TcpConnection c = new TcpConnection("127.0.0.1", port, 1000, 300);
            c.Open();
            try
            {
                Assert.Equal("abcd", Encoding.ASCII.GetString(c.Read()));
                Assert.Equal("ef", Encoding.ASCII.GetString(c.Read()));
                Assert.Empty(c.Read());
            }
            finally
            {
                c.Close();
                server.Join();
                listener.Stop();
            }
        }
    }
}
