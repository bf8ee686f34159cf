/*
 * Holds a Bluetooth printer found by MAC address and name, records both in the discovery settings,
 * and returns a Bluetooth connection to that address. The constructor throws unless the helper
 * reports Windows 10.
 */
using Zebra.Sdk.Comm;
using Zebra.Sdk.Comm.Internal;

namespace Zebra.Sdk.Printer.Discovery
{
    /**
     * Represents a Bluetooth printer found on the network.
     */
    public class DiscoveredPrinterBluetooth : DiscoveredPrinter
    {
        public readonly string friendlyName;

        public DiscoveredPrinterBluetooth(string macAddress, string friendlyName) : base(macAddress)
        {
            if (new BluetoothHelper().IsWindows10())
            {
                this.friendlyName = friendlyName;
                this.discoSettings.Add("MAC_ADDRESS", this.Address);
                this.discoSettings.Add("FRIENDLY_NAME", friendlyName);
            }
            else
            {
                throw new ConnectionException("Operating system not supported for Bluetooth discovery");
            }
           
        }

        public override Connection GetConnection()
        {
            return new BluetoothConnection(Address);
        }
    }
}
