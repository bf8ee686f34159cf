// Stand-in for the Windows Runtime API, for a machine with a Bluetooth radio that finds no device.
using System;
using System.Collections.Generic;
using Windows.Devices.Bluetooth.Rfcomm;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Networking;

namespace Windows.Devices.Bluetooth
{
    /// <summary>
    /// A remote Bluetooth device. On this stand-in no device is ever found, so no instance is made.
    /// </summary>
    public class BluetoothDevice : IDisposable
    {
        private BluetoothDevice()
        {
        }

        public string Name { get; }

        public HostName HostName { get; }

        public DeviceInformation DeviceInformation { get; }

        /// <summary>
        /// A selector for DeviceInformation.CreateWatcher that matches devices of the given class.
        /// </summary>
        public static string GetDeviceSelectorFromClassOfDevice(BluetoothClassOfDevice classOfDevice)
        {
            return "System.Devices.Aep.Bluetooth.Cod.Raw:=" + classOfDevice.rawValue;
        }

        /// <summary>
        /// Completes with null: no device is found.
        /// </summary>
        public static IAsyncOperation<BluetoothDevice> FromIdAsync(string deviceId)
        {
            return new CompletedOperation<BluetoothDevice>((BluetoothDevice)null);
        }

        /// <summary>
        /// Completes with null: no device is found.
        /// </summary>
        public static IAsyncOperation<BluetoothDevice> FromBluetoothAddressAsync(ulong bluetoothAddress)
        {
            return new CompletedOperation<BluetoothDevice>((BluetoothDevice)null);
        }

        public IAsyncOperation<DeviceAccessStatus> RequestAccessAsync()
        {
            return new CompletedOperation<DeviceAccessStatus>(DeviceAccessStatus.Allowed);
        }

        /// <summary>
        /// Completes with no services.
        /// </summary>
        public IAsyncOperation<RfcommDeviceServicesResult> GetRfcommServicesAsync(BluetoothCacheMode cacheMode)
        {
            return new CompletedOperation<RfcommDeviceServicesResult>(
                new RfcommDeviceServicesResult(new List<RfcommDeviceService>(), BluetoothError.Success));
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The class of a Bluetooth device, as its raw value.
    /// </summary>
    public class BluetoothClassOfDevice
    {
        internal readonly uint rawValue;

        private BluetoothClassOfDevice(uint rawValue)
        {
            this.rawValue = rawValue;
        }

        public static BluetoothClassOfDevice FromRawValue(uint rawValue)
        {
            return new BluetoothClassOfDevice(rawValue);
        }
    }

    /// <summary>
    /// Whether a query may use cached values.
    /// </summary>
    public enum BluetoothCacheMode
    {
        Uncached = 1
    }

    /// <summary>
    /// The outcome of a Bluetooth query.
    /// </summary>
    public enum BluetoothError
    {
        Success = 0
    }
}
