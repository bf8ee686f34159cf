/*
 * Looks up a Bluetooth device by its colon-separated MAC address and reports which of its RFCOMM
 * services map to the printer's status and printing channels. The constructor resolves the device
 * synchronously and stores it. DoDiscovery then requests access and queries the device's RFCOMM
 * services without the cache. It converts each service UUID through ServiceUUIDToChannel, passes
 * matches to FoundService, and ends with DiscoveryFinished whether or not the query succeeded.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Rfcomm;
using Windows.Devices.Enumeration;
using Zebra.Sdk.Printer.Discovery;

namespace Zebra.Sdk.Comm.Internal
{
    class BtServiceDiscoverer
    {
        /// <summary>
        /// Resolved once in the constructor and reused by every DoDiscovery call.
        /// </summary>
        private BluetoothDevice device;

        private ServiceDiscoveryHandler serviceDiscoveryHandler;

        public BtServiceDiscoverer(string macAddress, ServiceDiscoveryHandler serviceDiscoveryHandler)
        {
            this.serviceDiscoveryHandler = serviceDiscoveryHandler;
            // Blocks on the async lookup with .Result, so the constructor does not return until
            // the lookup completes; a failure surfaces here wrapped in an AggregateException.
            this.device = GetDevice(macAddress).Result;
        }

        private async Task<BluetoothDevice> GetDevice(String macAddress)
        {
            // Colons are stripped and the rest is read as base 16, e.g. "00:11:22:33:44:55"
            // becomes 0x001122334455; any non-hex character makes Convert.ToUInt64 throw
            // FormatException.
            return await BluetoothDevice.FromBluetoothAddressAsync(
                Convert.ToUInt64(macAddress.Replace(":", ""), 16));
        }

        /// <summary>
        /// async void: nothing can be returned to the caller, so an error ends the discovery with
        /// the services found so far, and the handler's DiscoveryFinished call is the only
        /// completion signal.
        /// </summary>
        public async void DoDiscovery()
        {
            try
            {
                await RequestDeviceAccess();

                // Uncached forces a fresh query of the device instead of returning service records
                // cached from an earlier contact.
                var rfcommDeviceServicesResult = await device.GetRfcommServicesAsync(BluetoothCacheMode.Uncached);

                if (rfcommDeviceServicesResult != null && rfcommDeviceServicesResult.Error == BluetoothError.Success)
                {
                    foreach (var rfcommDeviceService in rfcommDeviceServicesResult.Services)
                    {
                        // Services whose UUID is neither printer channel yield null and are
                        // skipped; FoundService is called once per matching service.
                        var channel = ServiceUUIDToChannel(rfcommDeviceService.ServiceId.Uuid);
                        if (channel != null)
                        {
                            serviceDiscoveryHandler.FoundService((ConnectionChannel)channel);
                        }
                    }
                }
                else
                {
                    throw new DiscoveryException(String.Format("Service discovery exception: {0}",
                        rfcommDeviceServicesResult.Error));
                }
            }
            catch (Exception)
            {
                // The handler has no error callback; an unknown device, denied access or a failed
                // query must not escape this async void method and end the process.
            }
            finally
            {
                serviceDiscoveryHandler.DiscoveryFinished();
            }
        }

        /// <summary>
        /// Maps an RFCOMM service UUID to the printer channel it serves, or returns null for any
        /// other UUID.
        /// </summary>
        private ConnectionChannel? ServiceUUIDToChannel(Guid guid)
        {
            if (guid.Equals(BluetoothUuids.STATUS_CHANNEL_ID))
            {
                return ConnectionChannel.STATUS_CHANNEL;
            }
            else if (guid.Equals(BluetoothUuids.PRINTING_CHANNEL_ID))
            {
                return ConnectionChannel.PRINTING_CHANNEL;
            }
            else
            {
                return null;
            }
        }

        private async Task RequestDeviceAccess()
        {
            var deviceAccessRequestResult = await device.RequestAccessAsync();
            if (deviceAccessRequestResult != DeviceAccessStatus.Allowed)
            {
                throw new DiscoveryException(String.Format("Access denied: {0}", deviceAccessRequestResult.ToString()));
            }
        }
    }
}
