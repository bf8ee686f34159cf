/*
 * Discovers printers named in a URL by reading hardware addresses from its query. A Bluetooth
 * address is looked up directly as a device and reported. Wireless and wired addresses are
 * collected and handed to network discovery, whose results pass through a handler that forwards
 * only printers whose hardware address is in that list. DiscoveryFinished comes from network
 * discovery when it runs, or is sent directly when no network address is present.
 */
using System.Collections.Generic;
using System.Linq;
using Windows.Devices.Bluetooth;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Comm.Internal;

namespace Zebra.Sdk.Printer.Discovery
{
    /// <summary>
    /// A tool used to find printers based on a URL.
    /// </summary>
    public class UrlPrinterDiscoverer
    {
        /// <summary>
        /// A value of twelve zeros marks an interface with no address, and GetAddress treats it as
        /// absent.
        /// </summary>
        private static readonly string INTERFACE_NOT_PRESENT = "000000000000";

        private UrlPrinterDiscoverer() { }

        /// <summary>
        /// Finds a Zebra printer based on a supplied url.
        /// </summary>
        /// <param name="url">the url to use to find the printer.</param>
        /// <param name="discoveryHandler">This handler will be notified during the discovery process.</param>
        /// <exception cref="DiscoveryException">if the url is unsupported or invalid.</exception>
        public static void FindPrinters(string url, DiscoveryHandler discoveryHandler)
        {
            BluetoothHelper bluetoothHelper = new BluetoothHelper();
            if (bluetoothHelper.IsWindows10())
            {
                string idString = "zebra.com/apps/r/nfc?";
                // Any URL containing this substring is accepted, and the query is parsed only
                // afterwards.
                if (!url.Contains(idString))
                {
                    throw new DiscoveryException($"Unsupported URL format");
                }

                Dictionary<string, string> queryPairs = new ZebraUrlParser().GetVariables(url);

                string btKey = "mB";
                string wlanKey = "mW";
                string enthKey = "mE";

                string btAddress = GetAddress(queryPairs, btKey);
                string wlanAddress = GetAddress(queryPairs, wlanKey);
                string enthAddress = GetAddress(queryPairs, enthKey);

                // The Bluetooth lookup runs synchronously before network discovery. If no device
                // is returned, nothing is reported for it and no error is raised.
                if (btAddress != null)
                {
                    string macAddress = bluetoothHelper.FormatMacAddress(btAddress);

                    // The formatted MAC is converted to a numeric address for the device lookup.
                    BluetoothDevice btDevice = BluetoothDeviceHelper.GetBluetoothDevice(bluetoothHelper.ConvertMacAddressToUlong(macAddress));
                    if (btDevice != null)
                    {
                        string mac = BluetoothDeviceHelper.GetMacAddressFromDevice(btDevice);
                        discoveryHandler.FoundPrinter(new DiscoveredPrinterBluetooth(mac, btDevice.Name));
                    }
                }

                List<string> addressList = new List<string>();

                if (wlanAddress != null)
                {
                    addressList.Add(wlanAddress);
                }

                if (enthAddress != null)
                {
                    addressList.Add(enthAddress);
                }

                // With no network addresses, DiscoveryFinished is sent here, because no network
                // discovery will run to send it.
                if (addressList.Count > 0)
                {
                    NetworkDiscoverer.FindPrinters(new NetworkDiscoveryHandler(discoveryHandler, addressList));
                }
                else
                {
                    discoveryHandler.DiscoveryFinished();
                }
            }
            else
            {
                throw new DiscoveryException($"Operating system not supported for URL discovery");
            }
        }

        private static string GetAddress(Dictionary<string, string> variables, string key)
        {
            string address = null;

            // Keys are matched exactly. A present address is upper-cased so that it compares with
            // the upper-cased hardware addresses in FoundPrinter.
            if (variables.ContainsKey(key))
            {
                string addressVariable = variables[key];

                if (!addressVariable.Equals(INTERFACE_NOT_PRESENT))
                {
                    address = addressVariable.ToUpper();
                }
            }

            return address;
        }

        private class NetworkDiscoveryHandler : DiscoveryHandler
        {
            private DiscoveryHandler handler;
            private List<string> addressList;

            public NetworkDiscoveryHandler(DiscoveryHandler handler, List<string> addressList)
            {
                this.handler = handler;
                this.addressList = addressList;
            }

            public void DiscoveryError(string message)
            {
                handler.DiscoveryError(message);
            }

            public void DiscoveryFinished()
            {
                handler.DiscoveryFinished();
            }

            public void FoundPrinter(DiscoveredPrinter printer)
            {
                // Colons are stripped and letters upper-cased before the lookup, so a reported
                // value such as 0a:1b matches a URL value of 0A1B.
                if (this.addressList.Contains(printer.DiscoveryDataMap["HARDWARE_ADDRESS"].Replace(":", "").ToUpper()))
                {
                    handler.FoundPrinter(printer);
                }
            }
        }
    }
}
