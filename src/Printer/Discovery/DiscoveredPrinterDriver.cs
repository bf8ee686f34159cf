using Zebra.Sdk.Comm;
using System.Collections.Generic;
using System.Text;
using Zebra.Sdk.Comm.Usb.Direct;

namespace Zebra.Sdk.Printer.Discovery
{
    public class DiscoveredPrinterDriver : DiscoveredPrinter
    {
        /// <summary>
        /// Only the first entry is checked by UsbDiscoverer to decide whether the printer is on a
        /// USB port.
        /// </summary>
        List<string> portNames = new List<string>();

        internal List<string> PortNames { get { return portNames; } }

        private string driverName;
        private string printerName;

        public string PrinterName { get { return printerName; } }

        /// <summary>
        /// The printer name is also used as the base address, and GetConnection connects by it.
        /// </summary>
        public DiscoveredPrinterDriver(string printerName, string driverName, List<string> portNames) : base(printerName)
        {
            this.printerName = printerName;
            this.driverName = driverName;
            this.portNames = portNames;

            // Replaces any settings the base constructor may have put in discoSettings.
            this.discoSettings = new Dictionary<string, string>()
            {
                { "PRINTER_NAME", this.printerName },
                { "DRIVER_NAME", this.driverName }
            };

            // Joins the ports comma-separated, e.g. ["USB001","USB002"] becomes "USB001,USB002".
            // An empty list gives an empty string.
            StringBuilder stringBuilder = new StringBuilder();
            foreach (string portName in portNames)
            {
                stringBuilder.Append($"{portName},");
            }

            string portNamesString = stringBuilder.ToString().TrimEnd(',');
            this.discoSettings.Add("PORT_NAMES", portNamesString);
        }

        /// <summary>
        /// Gets a string representation of this DiscoveredPrinterDriver.
        /// </summary>
        /// <returns>a string representation of this DiscoveredPrinterDriver.</returns>
        public override string ToString()
        {
            return printerName;
        }

        /// <summary>
        /// Gets a {@link Connection} object suitable for communicating with the discovered printer.
        /// </summary>
        /// <returns>a Connection object suitable for communicating with the discovered printer.</returns>
        /// <seealso cref="Connection"/>
        public override Connection GetConnection()
        {
            // Returns null instead of throwing when no connection can be made, so callers must
            // check for null.
            Connection connection = null;
            try
            {
                connection = new DriverPrinterConnection(printerName);
            }
            catch (ConnectionException)
            {
                // ignore, most likely because no printer can establish a connection.
            }
            return connection;
        }
    }
}
