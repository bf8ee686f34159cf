// Stand-in for the Windows Runtime API, for a machine with a Bluetooth radio that finds no device.
using System.Collections;
using System.Collections.Generic;
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    /// <summary>
    /// A device found by enumeration. On this stand-in only the Bluetooth radio is ever found.
    /// </summary>
    public class DeviceInformation
    {
        private DeviceInformation(string id)
        {
            Id = id;
        }

        public string Id { get; }

        public DeviceInformationPairing Pairing { get; }

        public static DeviceWatcher CreateWatcher(string aqsFilter)
        {
            return new DeviceWatcher();
        }

        /// <summary>
        /// Completes with the Bluetooth radio for the radio selector, else with an empty collection.
        /// </summary>
        public static IAsyncOperation<DeviceInformationCollection> FindAllAsync(string aqsFilter)
        {
            DeviceInformationCollection found = new DeviceInformationCollection();
            if (aqsFilter == Radios.Radio.GetDeviceSelector())
            {
                found.Add(new DeviceInformation(@"\\?\bluetooth#radio"));
            }
            return new CompletedOperation<DeviceInformationCollection>(found);
        }
    }

    /// <summary>
    /// The devices found by FindAllAsync.
    /// </summary>
    public class DeviceInformationCollection : IReadOnlyList<DeviceInformation>
    {
        private readonly List<DeviceInformation> items = new List<DeviceInformation>();

        internal DeviceInformationCollection()
        {
        }

        internal void Add(DeviceInformation device)
        {
            items.Add(device);
        }

        public int Count => items.Count;

        public DeviceInformation this[int index] => items[index];

        public IEnumerator<DeviceInformation> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// The pairing state of a device.
    /// </summary>
    public class DeviceInformationPairing
    {
        private DeviceInformationPairing()
        {
        }
    }

    /// <summary>
    /// Reports devices as they are found. On this stand-in Start finds none and at once reports
    /// that enumeration has completed.
    /// </summary>
    public class DeviceWatcher
    {
        internal DeviceWatcher()
        {
        }

        /// <summary>
        /// Never raised: no device is found.
        /// </summary>
        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added
        {
            add { }
            remove { }
        }

        public event TypedEventHandler<DeviceWatcher, object> EnumerationCompleted;

        public void Start()
        {
            EnumerationCompleted?.Invoke(this, null);
        }

        public void Stop()
        {
        }
    }

    /// <summary>
    /// Whether the app may use a device.
    /// </summary>
    public enum DeviceAccessStatus
    {
        Allowed = 1
    }
}
