using System.Linq;
using Zebra.Sdk.Comm.Internal;

namespace Zebra.Sdk.Comm
{
    /// <summary> 
    /// A BluetoothStatusConnection that doesn't need to be encrypted.
    /// </summary>
    public class BluetoothStatusConnectionInsecure : BluetoothStatusConnection
    {
        /// <summary>
        /// The base constructor creates the secure status connector, which is replaced here by the
        /// insecure one, as the MAC-address constructors use.
        /// </summary>
        protected BluetoothStatusConnectionInsecure(ConnectionInfo connectionInfo) : base(connectionInfo)
        {
            this.zebraConnector = new BluetoothInsecureZebraConnectorImpl(macAddress, ConnectionChannel.STATUS_CHANNEL);
        }

        /// <summary>
        /// Create a connection to a given Bluetooth printer using the default times to wait for data to read.
        /// </summary>
        /// <param name="macAddress">MAC address of printer in form 00:22:58:00:15:8A</param>
        public BluetoothStatusConnectionInsecure(string macAddress) : this(macAddress, DEFAULT_MAX_TIMEOUT_FOR_READ, DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA)
        {

        }

        /// <summary> 
        /// Create a connection to a given Bluetooth printer that doesn't need to be encrypted.
        /// </summary>
        /// <param name="macAddress">MAC address of printer in form 00:22:58:00:15:8A</param>
        /// <param name="maxTimeoutForRead">Time to wait from when the read is started until a -1 is returned if no data is present</param>
        /// <param name="timeToWaitForMoreData">Time to wait from between peeks to see if there is more data</param>
        public BluetoothStatusConnectionInsecure(string macAddress, int maxTimeoutForRead, int timeToWaitForMoreData) : base(new BluetoothInsecureZebraConnectorImpl(new BluetoothHelper().FormatMacAddress(macAddress), ConnectionChannel.STATUS_CHANNEL), new BluetoothHelper().FormatMacAddress(macAddress), maxTimeoutForRead, timeToWaitForMoreData)
        {
        }
    }
}
