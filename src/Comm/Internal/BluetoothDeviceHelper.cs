/*
 * Looks up a Windows Bluetooth device from a MAC address string and opens an RFCOMM socket to one
 * of its services. OpenConnection first checks that a radio exists and turns the address into a
 * number. It then finds the device within 5 seconds, asks for access, and queries uncached RFCOMM
 * services for one whose UUID equals the requested channel. The match is connected through a
 * ZebraBluetoothSocket at the given protection level. The device object is disposed on every path
 * except success, where the socket keeps it. The other helpers return a device's name, or its host
 * name without parentheses as a MAC string.
 */
using System;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth.Rfcomm;
using Windows.Devices.Bluetooth;
using Zebra.Sdk.Util.Internal;
using System.Text.RegularExpressions;
using Windows.Devices.Enumeration;
using Windows.Networking.Sockets;
using System.Runtime.InteropServices;

namespace Zebra.Sdk.Comm.Internal
{
    class BluetoothDeviceHelper
    {
        private const int WAIT_FOR_SERVICES_TIMEOUT = 5000;
        private const int WAIT_FOR_DEVICE_TIMEOUT = 5000;
        /// <summary>
        /// OpenConnection compares each caught exception's HResult with this value and reports a
        /// disabled radio when they match.
        /// </summary>
        internal static uint DEVICE_NOT_READY = 0x800710DF;

        public static BluetoothDevice GetBluetoothDevice(UInt64 btAddress)
        {
            var operation = BluetoothDevice.FromBluetoothAddressAsync(btAddress);
            // Blocks the caller for up to WAIT_FOR_DEVICE_TIMEOUT milliseconds. On timeout it
            // returns null, which callers report as "Device not found."
            if (operation.AsTask().Wait(WAIT_FOR_DEVICE_TIMEOUT))
            {
                return operation.GetResults();
            }
            return null;
        }

        public static async Task<ZebraBluetoothSocket> OpenConnection(String macAddress, Guid channelId, SocketProtectionLevel protectionLevel)
        {
            // Runs before address parsing, so a machine with no radio gets "No bluetooth radio
            // found" even for a malformed address.
            await CheckRadioStatus().ConfigureAwait(false);

            // This conversion sits outside the try, so a non-hex address raises FormatException
            // directly and is not passed through the HResult check below.
            UInt64 btAddress = new BluetoothHelper().ConvertMacAddressToUlong(macAddress);
            BluetoothDevice device = null;
            ZebraBluetoothSocket socket = null;
            try
            {
                device = GetBluetoothDevice(btAddress);
                if (device == null)
                {
                    throw new ConnectionException("Device not found.");
                }
                var deviceInformation = device.DeviceInformation.Pairing;
                var accessStatus = await device.RequestAccessAsync();

                if (accessStatus == DeviceAccessStatus.Allowed)
                {
                    RfcommDeviceService rfcommDeviceService = null;
                    int servicesRetries = 0;
                    // At most two queries are made: a failed first attempt sets the counter to 1
                    // and sleeps 100 ms, and a failed second attempt reaches 2 and leaves the
                    // loop.
                    while (true)
                    {
                        var operation = device.GetRfcommServicesAsync(BluetoothCacheMode.Uncached);
                        // A query that times out or returns null counts as a failed attempt, the
                        // same as a result with no matching UUID.
                        if (operation.AsTask().Wait(WAIT_FOR_SERVICES_TIMEOUT) && (operation.GetResults() != null))
                        {
                            var services = operation.GetResults().Services;

                            foreach (var service in services)
                            {
                                if (service.ServiceId.Uuid.Equals(channelId))
                                {
                                    rfcommDeviceService = service;
                                    break;
                                }
                            }
                        }

                        if (rfcommDeviceService != null)
                        {
                            break;
                        }
                        else
                        {
                            if (++servicesRetries >= 2)
                            {
                                break;
                            }
                            Sleeper.Sleep(100);
                        }
                    }

                    if (rfcommDeviceService != null)
                    {
                        socket = new ZebraBluetoothSocket(rfcommDeviceService, protectionLevel, device);
                        socket.Connect();
                        // Clearing the local variable hands ownership to the socket, so the
                        // finally block does not dispose a device that is now in use.
                        device = null; // don't dispose this in exception handling.
                    }
                    else
                    {
                        throw new ConnectionException("No services found");
                    }
                }
                else
                {
                    throw new ConnectionException(string.Format("Access denied: {0}", accessStatus.ToString()));
                }
            }
            catch (Exception e)
            {
                // This also catches the ConnectionExceptions thrown above. Only the matching
                // HResult is rewritten; everything else is rethrown with its original stack.
                if (e.HResult == (int)DEVICE_NOT_READY)
                {
                    throw new ConnectionException("Bluetooth radio is currently disabled");
                }
                else
                {
                    throw;
                }
            }
            finally
            {
                // in the event that it got here without everything lining up, we need to call the dispose.
                device?.Dispose();
            }

            return socket;
        }

        private static async Task CheckRadioStatus()
        {
            if (await BluetoothRadioHelper.GetRadioInfo() == null)
            {
				throw new ConnectionException("No bluetooth radio found");
            }
        }

        public static string GetFriendlyNameFromDevice(String macAddress)
        {
            BluetoothHelper helper = new BluetoothHelper();
            UInt64 btAddress = helper.ConvertMacAddressToUlong(macAddress);
            // The using block disposes the looked-up device once its name has been read, and a
            // null device is allowed.
            using (var device = GetBluetoothDevice(btAddress))
            {
                if (device != null)
                {
                    return device.Name;
                }
                else
                {
                    throw new ConnectionException("Device not found.");
                }
            }
        }

        public static string GetMacAddressFromDevice(BluetoothDevice device)
        {
            // A null device yields an empty string rather than null.
            String macAddress = "";

            if (device != null)
            {
                //HostName formatted as "(223214455534)".  We just need the chars, not the parentheses.
                macAddress = Regex.Replace(device.HostName.DisplayName, "[()]", "");
            }
            return macAddress;
        }
    }
}
