// Stand-in for the Windows Runtime API, for a machine with a Bluetooth radio that finds no device.

namespace Windows.Networking
{
    /// <summary>
    /// The name of a network host, such as a Bluetooth device address.
    /// </summary>
    public class HostName
    {
        private HostName()
        {
        }

        public string DisplayName { get; }
    }
}
