using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace Zebra.Sdk.Printer.Discovery.Internal
{
    /// <summary>
    /// The packets of network discovery, over UDP to port 4201. This is the one description of their
    /// layout (the printer stand-in builds its answers to it); integers are big-endian.
    /// <code>
    /// request:  "PDSC" (4 ASCII bytes), kind 1 (1 byte)                       5 bytes
    /// answer:   "PDSC" (4 ASCII bytes), kind 2 (1 byte)
    ///           IPv4 address (4 bytes)                ip.addr
    ///           port (2 bytes)                        ip.port
    ///           hardware address (6 bytes)            interface.network.active.mac_addr
    ///           then four strings, each a length byte and that many UTF-8 bytes:
    ///           model                                 device.product_name
    ///           firmware                              appl.name
    ///           serial number                         device.unique_id
    ///           friendly name (its DNS name)          device.friendly_name
    /// </code>
    /// A request goes to the printer's address (subnet search), to a broadcast address, or to the
    /// multicast group <see cref="MULTICAST_GROUP"/>; each printer answers the sender with its answer.
    /// </summary>
    static class DiscoveryPacket
    {
        public const int PORT = 4201;

        public static readonly IPAddress MULTICAST_GROUP = IPAddress.Parse("239.255.42.1");

        private const string MAGIC = "PDSC";
        private const byte REQUEST = 1;
        private const byte ANSWER = 2;
        private const int FIXED_LENGTH = 17;

        private static readonly string[] STRING_KEYS = { "MODEL", "FIRMWARE_VER", "SERIAL_NUMBER", "FRIENDLY_NAME" };

        public static byte[] Request()
        {
            byte[] request = new byte[MAGIC.Length + 1];
            Encoding.ASCII.GetBytes(MAGIC).CopyTo(request, 0);
            request[MAGIC.Length] = REQUEST;
            return request;
        }

        /// <summary>
        /// The fields of an answer (ADDRESS, PORT_NUMBER, HARDWARE_ADDRESS, then the strings' keys), or
        /// null when the packet is not a whole answer.
        /// </summary>
        public static Dictionary<string, string> ParseAnswer(byte[] packet)
        {
            if (packet.Length < FIXED_LENGTH || packet[4] != ANSWER || Encoding.ASCII.GetString(packet, 0, 4) != MAGIC)
            {
                return null;
            }
            byte[] ip = new byte[4];
            Array.Copy(packet, 5, ip, 0, 4);
            Dictionary<string, string> fields = new Dictionary<string, string>
            {
                { "ADDRESS", new IPAddress(ip).ToString() },
                { "PORT_NUMBER", ((packet[9] << 8) | packet[10]).ToString() },
                { "HARDWARE_ADDRESS", BitConverter.ToString(packet, 11, 6).Replace('-', ':') }
            };
            int at = FIXED_LENGTH;
            foreach (string key in STRING_KEYS)
            {
                if (at >= packet.Length || at + 1 + packet[at] > packet.Length)
                {
                    return null;
                }
                fields.Add(key, Encoding.UTF8.GetString(packet, at + 1, packet[at]));
                at += 1 + packet[at];
            }
            return fields;
        }
    }
}
