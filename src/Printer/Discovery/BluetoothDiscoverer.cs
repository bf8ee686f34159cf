using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Comm.Internal;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.Printer.Discovery
{
    /// <summary>
    /// A class that provides methods to discover Bluetooth printers on a local Bluetooth radio.
    /// </summary> 
    public class BluetoothDiscoverer
    {
        /// <summary>
        /// Set once per discovery run. Only the instance event handlers read these.
        /// </summary>
        private DiscoveryHandler discoveryHandler;
        private DeviceFilter deviceFilter;
        /// <summary>
        /// Passed as a raw class-of-device value, so the watcher only reports devices whose
        /// advertised class matches it.
        /// </summary>
        private const uint BLUETOOTH_PRINTER_CLASS = 0x680;

        private BluetoothDiscoverer(DiscoveryHandler discoveryHandler, DeviceFilter deviceFilter)
        {
            this.discoveryHandler = discoveryHandler;
            this.deviceFilter = deviceFilter;
        }

        /// <summary>
        /// Searches for Bluetooth printers on a local Bluetooth radio, returning only Bluetooth printers that are ready to accept connections.
        /// </summary>
        /// <param name="discoveryHandler"> A event-driven handler on which found printers should be reported.</param>
        public static void FindPrinters(DiscoveryHandler discoveryHandler)
        {
            FindPrinters(discoveryHandler, new DeviceFilterImpl(), -1);
        }

        /// <summary>
        /// Searches for Bluetooth printers on a local Bluetooth radio, returning only Bluetooth printers that are ready to accept connections.
        /// </summary>
        /// <param name="discoveryHandler"> A event-driven handler on which found printers should be reported.</param>
        /// <param name="waitForResponsesTimeout"> The amount of time in milliseconds to continue looking for printers on the network, waiting for new responses. -1 means to keep looking indefinitely.  </param>
        public static void FindPrinters(DiscoveryHandler discoveryHandler, int waitForResponsesTimeout)
        {
            FindPrinters(discoveryHandler, new DeviceFilterImpl(), waitForResponsesTimeout);
        }

        /// <summary>
        /// Searches for Bluetooth printers on a local Bluetooth radio, returning only Bluetooth printers that are ready to accept connections.
        /// </summary>
        /// <param name="discoveryHandler"> A event-driven handler on which found printers should be reported.</param>
        /// <param name="deviceFilter"> A filter that can be provided to not report certain found devices. If a class variable of the class that contains
        /// this method is not initialized in ShouldAddPrinter, it will default to false. Ex: intVar is int. If intVar is not initialized in DeviceFilterImpl, printer not added</param>
        public static void FindPrinters(DiscoveryHandler discoveryHandler, DeviceFilter deviceFilter)
        {
            FindPrinters(discoveryHandler, deviceFilter, -1);
        }

        /// <summary>
        /// Searches for Bluetooth printers on a local Bluetooth radio, returning only Bluetooth printers that are ready to accept connections.  
        /// </summary>
        /// <param name="discoveryHandler"> A event-driven handler on which found printers should be reported.</param>
        /// <param name="deviceFilter"> A filter that can be provided to not report certain found devices. If a class variable of the class that contains
        /// this method is not initialized in ShouldAddPrinter, it will default to false. Ex: intVar is int. If intVar is not initialized in DeviceFilterImpl, printer not added</param>
        /// <param name="waitForResponsesTimeout"> The amount of time in milliseconds to continue looking for printers on the network, waiting for new responses. -1 means to keep looking indefinitely.  </param>
        public static void FindPrinters(DiscoveryHandler discoveryHandler, DeviceFilter deviceFilter, int waitForResponsesTimeout)
        {
            // This check runs before any discovery. On any other OS, ConnectionException is thrown
            // synchronously to the caller, and no handler callback is made.
            if (new BluetoothHelper().IsWindows10())
            {
                GetBluetoothPrinters(discoveryHandler, deviceFilter, waitForResponsesTimeout);
            }
            else
            {
                throw new ConnectionException("Operating system not supported for Bluetooth discovery");
            }
        }

        /// <summary>
        /// Asynchronously searches for services on a remote Bluetooth device. Does not return paired or unpaired devices.
        /// </summary>
        /// <param name="macAddress">The mac address of the device you wish to discover services on. Delimiters are optional </param>
        /// <param name="serviceDiscoveryHandler">An event-driven handler on which found services should be reported. </param>
        public static void FindServices(string macAddress, ServiceDiscoveryHandler serviceDiscoveryHandler)
        {
            string formattedMacAddress = new BluetoothHelper().FormatMacAddress(macAddress);
            BtServiceDiscoverer serviceDiscoverer = new BtServiceDiscoverer(formattedMacAddress, serviceDiscoveryHandler);
            serviceDiscoverer.DoDiscovery();
        }

        /// <summary>
        /// Searches for Bluetooth printers on all enabled local Bluetooth radios, returning only Bluetooth printers that are ready to accept connections.
        /// </summary>
        /// <param name="discoveryHandler"> A event-driven handler on which found printers should be reported.</param>
        /// <param name="deviceFilter"> A filter that can be provided to not report certain found devices.</param>
        /// <param name="waitForResponsesTimeout"> The amount of time in milliseconds to continue looking for printers on the network, waiting for new responses. -1 means to keep looking indefinitely.  </param>
        private static async void GetBluetoothPrinters(DiscoveryHandler discoveryHandler, DeviceFilter deviceFilter, int waitForResponsesTimeout)
        {
            // This method is async void, so FindPrinters returns before this check completes. Any
            // outcome, including a missing radio, reaches the caller only through the handler and
            // never as a returned exception.
            if (await BluetoothRadioHelper.GetRadioInfo() == null)
            {
                discoveryHandler.DiscoveryError("No bluetooth radio found");
                return;
            }

            BluetoothDiscoverer btDiscoverer = new BluetoothDiscoverer(discoveryHandler, deviceFilter);

            btDiscoverer.DoBluetoothDisco(waitForResponsesTimeout);
        }

        /// <summary>
        /// Searches for Bluetooth printers on a local Bluetooth radio, returning only Bluetooth printers that are ready to accept connections.
        /// </summary>
        /// <param name="waitForResponsesTimeout"> The amount of time in milliseconds to continue looking for printers on the network, waiting for new responses. -1 means to keep looking indefinitely.  </param>
        private void DoBluetoothDisco(int waitForResponsesTimeout)
        {
            // Holds MAC addresses already reported by this watcher. A device that raises Added
            // more than once is reported only once.
            List<string> foundDevices = new List<string>();

            string classDeviceSelector = Windows.Devices.Bluetooth.BluetoothDevice.GetDeviceSelectorFromClassOfDevice(BluetoothClassOfDevice.FromRawValue(BLUETOOTH_PRINTER_CLASS));

            // The token cancels only the delayed Stop scheduled below. It does not stop the
            // watcher itself.
            DeviceWatcher btDevWatcher = DeviceInformation.CreateWatcher(classDeviceSelector);
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

            btDevWatcher.Added += (devWatcher, devInfo) =>
            {

                // Each Added callback blocks its thread, polling every 100 ms until the lookup
                // reaches Completed or Error.
                IAsyncOperation<BluetoothDevice> bluetoothDeviceOperation = BluetoothDevice.FromIdAsync(devInfo.Id);

                while (bluetoothDeviceOperation.Status != AsyncStatus.Completed && bluetoothDeviceOperation.Status != AsyncStatus.Error)
                {
                    Sleeper.Sleep(100);
                }

                try
                {
                    // GetResults throws when the lookup ended in Error. The catch below handles
                    // that.
                    using (BluetoothDevice btDevice = bluetoothDeviceOperation.GetResults())
                    {
                        string macAddress = BluetoothDeviceHelper.GetMacAddressFromDevice(btDevice);

                        // A null filter means no device is ever reported. The MAC is recorded only
                        // after the handler accepts the report.
                        if (!foundDevices.Contains(macAddress) && deviceFilter != null && deviceFilter.ShouldAddPrinter(btDevice))
                        {
                            discoveryHandler.FoundPrinter(new DiscoveredPrinterBluetooth(macAddress, btDevice.Name));
                            foundDevices.Add(macAddress);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Only the device-not-ready HRESULT stops discovery. Any other exception is
                    // swallowed, and that device is skipped.
                    if (e.HResult == unchecked((int)BluetoothDeviceHelper.DEVICE_NOT_READY))
                    {
                        // Cancelling first keeps the delayed Stop from running against a watcher
                        // stopped here.
                        cancellationTokenSource.Cancel();
                        btDevWatcher.Stop();
                        discoveryHandler.DiscoveryError("Bluetooth radio is currently disabled");
                    }
                }

            };

            // Finishing enumeration reports DiscoveryFinished, cancels the timed Stop and stops the
            // watcher, so no device is reported after DiscoveryFinished.
            btDevWatcher.EnumerationCompleted += (devWatcher, objArgs) =>
            {
                discoveryHandler.DiscoveryFinished();
                cancellationTokenSource.Cancel();
                btDevWatcher.Stop();
            };

            // Task.Delay(-1) never completes, so with -1 the watcher stops only when enumeration
            // completes or on the radio-disabled path. Negative values other than -1 make Task.Delay
            // throw. A stopped watcher raises no EnumerationCompleted, so the timed Stop reports
            // DiscoveryFinished itself.
            Task.Delay(waitForResponsesTimeout).ContinueWith(t => { btDevWatcher.Stop(); discoveryHandler.DiscoveryFinished(); }, cancellationTokenSource.Token);

            // Handlers are attached before Start so that no early Added or EnumerationCompleted
            // events are missed.
            btDevWatcher.Start();
        }

        /// <summary>
        /// Default filter used by the overloads that take no filter. It accepts every device.
        /// </summary>
        private class DeviceFilterImpl : DeviceFilter
        {
            public bool ShouldAddPrinter(BluetoothDevice device)
            {
                return true;
            }
        }
    }
}
