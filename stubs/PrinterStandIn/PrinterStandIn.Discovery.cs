// Stand-in for a label printer, for runs and tests: answers network discovery on UDP.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PrinterStandIn
{
    public partial class PrinterStandIn
    {
        /// <summary>The multicast group of discovery requests; joined when listening on any address.</summary>
        private static readonly IPAddress DiscoveryGroup = IPAddress.Parse("239.255.42.1");

        /// <summary>The settings whose values are the strings of the answer, in their order.</summary>
        private static readonly string[] DiscoveryStrings = { "device.product_name", "appl.name", "device.unique_id", "device.friendly_name" };

        private readonly int discoveryPortWanted = 4201;
        private UdpClient discoveryListener;

        /// <summary>
        /// As the other constructor, with the UDP port on which it answers discovery (4201 there; 0: any free port).
        /// </summary>
        public PrinterStandIn(string address, int rawPort, int statusPort, int discoveryPort,
            string settingsFile = null, string storeFolder = null, TextWriter log = null)
            : this(address, rawPort, statusPort, settingsFile, storeFolder, log)
        {
            discoveryPortWanted = discoveryPort;
        }

        /// <summary>
        /// Begins answering discovery requests on its address. The printer's ip.port becomes its raw port,
        /// and its ip.addr the address it listens on (unless that is any address).
        /// </summary>
        private void StartDiscovery()
        {
            Settings["ip.port"] = RawPort.ToString();
            if (!listenAddress.Equals(IPAddress.Any))
            {
                Settings["ip.addr"] = listenAddress.ToString();
            }
            discoveryListener = new UdpClient();
            discoveryListener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            discoveryListener.Client.Bind(new IPEndPoint(listenAddress, discoveryPortWanted));
            if (listenAddress.Equals(IPAddress.Any))
            {
                discoveryListener.JoinMulticastGroup(DiscoveryGroup);
            }
            UdpClient udp = discoveryListener;
            new Thread(() => AnswerDiscovery(udp)) { IsBackground = true }.Start();
            WriteLog($"answering discovery on UDP {discoveryListener.Client.LocalEndPoint}");
        }

        private void StopDiscovery()
        {
            discoveryListener?.Close();
        }

        private void AnswerDiscovery(UdpClient udp)
        {
            try
            {
                while (true)
                {
                    IPEndPoint from = null;
                    byte[] request = udp.Receive(ref from);
                    if (request.Length != 5 || Encoding.ASCII.GetString(request, 0, 4) != "PDSC" || request[4] != 1)
                    {
                        WriteLog($"discovery: not a request, {request.Length} bytes from {from}");
                        continue;
                    }
                    byte[] answer = DiscoveryAnswer();
                    udp.Send(answer, answer.Length, from);
                    WriteLog($"discovery: answered {from}");
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        /// <summary>
        /// The answer, built from the settings table to the layout described in the program's
        /// src/Printer/Discovery/Internal/DiscoveryPacket.cs.
        /// </summary>
        private byte[] DiscoveryAnswer()
        {
            MemoryStream packet = new MemoryStream();
            packet.Write(Encoding.ASCII.GetBytes("PDSC"), 0, 4);
            packet.WriteByte(2);
            packet.Write(IPAddress.Parse(Settings["ip.addr"]).GetAddressBytes(), 0, 4);
            int port = int.Parse(Settings["ip.port"]);
            packet.WriteByte((byte)(port >> 8));
            packet.WriteByte((byte)port);
            foreach (string hex in Settings["interface.network.active.mac_addr"].Split(':'))
            {
                packet.WriteByte(Convert.ToByte(hex, 16));
            }
            foreach (string name in DiscoveryStrings)
            {
                byte[] text = Encoding.UTF8.GetBytes(Settings[name]);
                packet.WriteByte((byte)Math.Min(text.Length, 255));
                packet.Write(text, 0, Math.Min(text.Length, 255));
            }
            return packet.ToArray();
        }
    }
}
