// Stand-in for the Windows Runtime API, for a machine with a Bluetooth radio that finds no device.
using System;
using System.Collections.Generic;
using Windows.Networking;

namespace Windows.Devices.Bluetooth.Rfcomm
{
    /// <summary>
    /// An RFCOMM service of a remote device. On this stand-in no service is ever found.
    /// </summary>
    public class RfcommDeviceService
    {
        private RfcommDeviceService()
        {
        }

        public RfcommServiceId ServiceId { get; }

        public HostName ConnectionHostName { get; }

        public string ConnectionServiceName { get; }
    }

    /// <summary>
    /// The id of an RFCOMM service.
    /// </summary>
    public class RfcommServiceId
    {
        private RfcommServiceId()
        {
        }

        public Guid Uuid { get; }
    }

    /// <summary>
    /// The services found on a device, and the outcome of the query.
    /// </summary>
    public class RfcommDeviceServicesResult
    {
        internal RfcommDeviceServicesResult(IReadOnlyList<RfcommDeviceService> services, BluetoothError error)
        {
            Services = services;
            Error = error;
        }

        public IReadOnlyList<RfcommDeviceService> Services { get; }

        public BluetoothError Error { get; }
    }
}
