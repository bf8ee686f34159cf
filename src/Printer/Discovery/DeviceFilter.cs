using Windows.Devices.Bluetooth;

namespace Zebra.Sdk.Printer.Discovery
{
    /// <summary>
    /// An interface that the user can implement in order to filter unwanted paired Windows Devices during discovery
    /// </summary>
    public interface DeviceFilter
    {
        /// <summary>
        /// Indicates whether or not we should keep a given Windows Runtime BluetoothDevice during discovery
        /// </summary>
        /// <param name="device">The Windows Runtime Bluetooth device to check</param>
        /// <returns>true if we should add the device, false if not</returns>
        bool ShouldAddPrinter(BluetoothDevice device);
    }
}
