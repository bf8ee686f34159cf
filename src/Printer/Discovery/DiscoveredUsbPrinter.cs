/*
 * Holds a USB-attached printer identified by its symbolic name. Its discovery settings are either
 * loaded from the device through UsbUtils or taken from a supplied map. Both constructors throw on
 * non-Windows systems, and GetConnection opens a USB connection to the address.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Comm.Internal;
using Zebra.Sdk.Comm.Usb.Direct;

namespace Zebra.Sdk.Printer.Discovery
{
    /**
    * A {@link DiscoveredPrinter} that is connected over USB.
    */
    public class DiscoveredUsbPrinter : DiscoveredPrinter
    {
        public DiscoveredUsbPrinter(string symbolicName) : base(symbolicName)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                discoSettings = new UsbUtils().LoadDeviceIdMap(symbolicName);
            }
            else
            {
                throw new ConnectionException($"Unsupported OS '{RuntimeInformation.OSDescription}'");
            }
        }

        public DiscoveredUsbPrinter(string symbolicName, Dictionary<string, string> attributes) : base(symbolicName)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // When attributes is null, the existing discoSettings is kept and ADDRESS is added
                // to it. A non-null map is assigned by reference, so the caller's own map also
                // gains the ADDRESS entry.
                if (attributes != null)
                {
                    discoSettings = attributes;
                }
                discoSettings.Add("ADDRESS", symbolicName);
            }
            else
            {
                throw new ConnectionException($"Unsupported OS '{RuntimeInformation.OSDescription}'");
            }
        }

        public override Connection GetConnection()
        {
            // Returns null instead of throwing when the USB connection cannot be created.
            Connection connection = null;
            try
            {
                connection = new UsbConnection(address);
            }
            catch (ConnectionException)
            {
                // ignore, most likely because no printer can establish a connection.
            }
            return connection;
        }
    }
}
