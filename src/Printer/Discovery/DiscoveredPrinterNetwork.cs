using System.Collections.Generic;
using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Printer.Discovery
{
    /// <summary>
    /// A printer found by network discovery. Its DiscoveryDataMap holds the fields of its answer:
    /// ADDRESS, PORT_NUMBER, HARDWARE_ADDRESS, MODEL, FIRMWARE_VER, SERIAL_NUMBER and FRIENDLY_NAME.
    /// </summary>
    public class DiscoveredPrinterNetwork : DiscoveredPrinter
    {
        public DiscoveredPrinterNetwork(Dictionary<string, string> discoveryData) : base(discoveryData["ADDRESS"])
        {
            discoSettings = discoveryData;
        }

        /// <summary>
        /// A TCP connection to the printer's address and port.
        /// </summary>
        public override Connection GetConnection()
        {
            return new TcpConnection(address, int.Parse(discoSettings["PORT_NUMBER"]));
        }
    }
}
