using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Zebra.Sdk.Printer.Discovery.Internal;

namespace Zebra.Sdk.Printer.Discovery
{
    /// <summary>
    /// Finds printers on the network: it sends a discovery request (see <see cref="DiscoveryPacket"/>)
    /// to UDP port 4201 and reports each printer that answers, once, until the timeout; then
    /// DiscoveryFinished. Each call returns at once and reports on a thread of its own; a socket error
    /// is reported with DiscoveryError.
    /// </summary>
    public static class NetworkDiscoverer
    {
        private const int DEFAULT_TIMEOUT = 5000;
        private const int DEFAULT_HOPS = 5;

        private static readonly Regex SUBNET = new Regex(@"^(\d{1,3}\.\d{1,3}\.\d{1,3})\.(?:(\*)|(\d{1,3})(?:-(\d{1,3}))?)$");

        /// <summary>
        /// The default discovery: a local broadcast and a multicast of 5 hops, for 5 seconds.
        /// </summary>
        public static void FindPrinters(DiscoveryHandler discoveryHandler)
        {
            Start(discoveryHandler, DEFAULT_TIMEOUT, true, DEFAULT_HOPS, IPAddress.Broadcast, DiscoveryPacket.MULTICAST_GROUP);
        }

        /// <summary>
        /// Sends the request to the discovery multicast group, across at most hops routers; waits 5 seconds.
        /// </summary>
        public static void Multicast(DiscoveryHandler discoveryHandler, int hops)
        {
            Start(discoveryHandler, DEFAULT_TIMEOUT, false, hops, DiscoveryPacket.MULTICAST_GROUP);
        }

        /// <summary>
        /// Sends the request to 255.255.255.255, the printers of the local network.
        /// </summary>
        public static void LocalBroadcast(DiscoveryHandler discoveryHandler, int waitForResponsesTimeout)
        {
            Start(discoveryHandler, waitForResponsesTimeout, true, 0, IPAddress.Broadcast);
        }

        /// <summary>
        /// Sends the request to each address of the subnet: "1.2.3.*" (1.2.3.1 to 1.2.3.254),
        /// "1.2.3.4-100" (1.2.3.4 to 1.2.3.100) or one address "1.2.3.4".
        /// </summary>
        /// <exception cref="DiscoveryException">if the subnet is none of these forms.</exception>
        public static void SubnetSearch(DiscoveryHandler discoveryHandler, string subnet, int waitForResponsesTimeout)
        {
            Start(discoveryHandler, waitForResponsesTimeout, false, 0, SubnetAddresses(subnet));
        }

        /// <summary>
        /// Sends the request to a broadcast address, such as 10.1.2.255 for the printers of 10.1.2.0/24.
        /// </summary>
        /// <exception cref="DiscoveryException">if the address is not an IPv4 address.</exception>
        public static void DirectedBroadcast(DiscoveryHandler discoveryHandler, string address, int waitForResponsesTimeout)
        {
            if (!IPAddress.TryParse(address, out IPAddress target) || target.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new DiscoveryException($"Invalid address '{address}'");
            }
            Start(discoveryHandler, waitForResponsesTimeout, true, 0, target);
        }

        private static IPAddress[] SubnetAddresses(string subnet)
        {
            Match match = SUBNET.Match(subnet ?? "");
            if (match.Success && IPAddress.TryParse(match.Groups[1].Value + ".0", out _))
            {
                int first = match.Groups[2].Success ? 1 : int.Parse(match.Groups[3].Value);
                int last = match.Groups[2].Success ? 254 : match.Groups[4].Success ? int.Parse(match.Groups[4].Value) : first;
                if (first <= last && last <= 255)
                {
                    return Enumerable.Range(first, last - first + 1).Select(n => IPAddress.Parse(match.Groups[1].Value + "." + n)).ToArray();
                }
            }
            throw new DiscoveryException($"Invalid subnet '{subnet}': give 1.2.3.*, 1.2.3.4-100 or 1.2.3.4");
        }

        private static void Start(DiscoveryHandler handler, int timeout, bool broadcast, int hops, params IPAddress[] targets)
        {
            new Thread(() => Discover(handler, timeout, broadcast, hops, targets)) { IsBackground = true }.Start();
        }

        private static void Discover(DiscoveryHandler handler, int timeout, bool broadcast, int hops, IPAddress[] targets)
        {
            try
            {
                using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Any, 0)))
                {
                    udp.EnableBroadcast = broadcast;
                    if (hops > 0)
                    {
                        udp.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, hops);
                    }
                    byte[] request = DiscoveryPacket.Request();
                    foreach (IPAddress target in targets)
                    {
                        udp.Send(request, request.Length, new IPEndPoint(target, DiscoveryPacket.PORT));
                    }

                    HashSet<string> found = new HashSet<string>();
                    DateTime end = DateTime.UtcNow.AddMilliseconds(timeout);
                    int left;
                    while ((left = (int)(end - DateTime.UtcNow).TotalMilliseconds) > 0)
                    {
                        if (udp.Client.Poll(Math.Min(left, 1000) * 1000, SelectMode.SelectRead))
                        {
                            IPEndPoint sender = null;
                            Dictionary<string, string> fields = DiscoveryPacket.ParseAnswer(udp.Receive(ref sender));
                            if (fields != null && found.Add(fields["ADDRESS"]))
                            {
                                handler.FoundPrinter(new DiscoveredPrinterNetwork(fields));
                            }
                        }
                    }
                }
            }
            catch (SocketException e)
            {
                handler.DiscoveryError(e.Message);
                return;
            }
            handler.DiscoveryFinished();
        }
    }
}
