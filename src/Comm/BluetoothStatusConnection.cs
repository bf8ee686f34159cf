using System;
using System.Collections.Generic;
using System.Linq;
using Zebra.Sdk.Comm.Internal;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// A connection to the Status Channel of a BluetoothConnection.
    /// </summary>
    public class BluetoothStatusConnection : ConnectionStatusA
    {
        #region Properties

        protected string macAddress;
        protected string friendlyName = "";
        

        private BluetoothStreamReader streamReader;

        private const int PRE_CLOSE_DELAY = 5000;
        private const int POST_CLOSE_DELAY = 100;
        #endregion

        private static string ConnectionBuilderPrefix => "BT_STATUS";

        protected BluetoothStatusConnection(ConnectionInfo connectionInfo)
        {

            string connectionStr = connectionInfo.GetMyData();
            // Group 2 is the MAC address, and fewer than 3 entries means no match. Unlike
            // BluetoothConnection, there is no "mB=" form here.
            List<string> matches = RegexUtil.GetMatches(@"^\s*(" + ConnectionBuilderPrefix + @":)?([a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2})\s*$", connectionStr);
            if (matches.Count < 3)
            {
                // The fallback takes any colon-free text, with an optional "BT_STATUS:" prefix.
                matches = RegexUtil.GetMatches(@"^\s*(" + ConnectionBuilderPrefix + @":)?([^:]+)\s*$", connectionStr);
                if (matches.Count < 3)
                {
                    throw new NotMyConnectionDataException("BT Connection doesn't understand " + connectionStr);
                }
            }
            BluetoothHelper bluetoothHelper = new BluetoothHelper();
            if (bluetoothHelper.IsWindows10())
            {
                string validatedMacAddress = bluetoothHelper.FormatMacAddress(matches[2]);
                // This is the same connector type as the printing connection, but on the status
                // channel.
                this.zebraConnector = new BluetoothZebraConnectorImpl(validatedMacAddress, ConnectionChannel.STATUS_CHANNEL);
                this.macAddress = validatedMacAddress;
                this.maxTimeoutForRead = DEFAULT_MAX_TIMEOUT_FOR_READ;
                this.timeToWaitForMoreData = DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA;
            }
            else
            {
                // An unsupported OS throws ConnectionException, not NotMyConnectionDataException.
                throw new ConnectionException("Operating system not supported for Bluetooth connections");
            }
        }

        /// <summary>
        /// Create a connection to a given Bluetooth printer using the default times to wait for data to read.
        /// </summary>
        /// <param name="macAddress">MAC address of printer in form 00:22:58:00:15:8A</param>
        public BluetoothStatusConnection(string macAddress) : this(macAddress, DEFAULT_MAX_TIMEOUT_FOR_READ, DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA)
        {

        }

        /// <summary>
        /// Create a connection to a given Bluetooth printer.
        /// </summary>
        /// <param name="macAddress">MAC address of printer in form 00:22:58:00:15:8A</param>
        /// <param name="maxTimeoutForRead">Time to wait from when the read is started until a -1 is returned if no data is present</param>
        /// <param name="timeToWaitForMoreData">Time to wait from between peeks to see if there is more data</param>
        public BluetoothStatusConnection(string macAddress, int maxTimeoutForRead, int timeToWaitForMoreData) : this(new BluetoothZebraConnectorImpl(new BluetoothHelper().FormatMacAddress(macAddress), ConnectionChannel.STATUS_CHANNEL), new BluetoothHelper().FormatMacAddress(macAddress), maxTimeoutForRead, timeToWaitForMoreData)
        {
        }

        protected BluetoothStatusConnection(ZebraConnector zebraConnector, string macAddress, int maxTimeoutForRead, int timeToWaitForMoreData) 
        {
            if (new BluetoothHelper().IsWindows10())
            {
                this.zebraConnector = zebraConnector;
                this.macAddress = macAddress;
                this.maxTimeoutForRead = maxTimeoutForRead;
                this.timeToWaitForMoreData = timeToWaitForMoreData;
            }
            else
            {
                throw new ConnectionException("Operating system not supported for Bluetooth connections");
            }
        }

        /// <summary>
        /// Open the connection to the printer, retrieving the
        /// friendly name.
        /// </summary>
        /// <exception cref="ConnectionException">If unable to open the connection</exception>
        public override void Open()
        {
            // base.Open must precede the reader, which wraps inputStream.
            base.Open();
            friendlyName = BluetoothDeviceHelper.GetFriendlyNameFromDevice(macAddress);

            this.streamReader = new BluetoothStreamReader(this.inputStream.BaseStream);
        }

        /// <summary>
        /// Close the connection to the printer and clear the friendly name.
        /// </summary>
        /// <exception cref="ConnectionException">If unable to close the connection</exception>
        public override void Close()
        {
            // If we are connected, sleep for 5 seconds to allow the printer to flush all data.
            if (Connected)
                Sleeper.Sleep(PRE_CLOSE_DELAY);

            // The name is cleared before base.Close runs.
            friendlyName = "";

            base.Close();

            if (streamReader != null)
                streamReader.Close();

            // Give the connection time to be released.
            Sleeper.Sleep(POST_CLOSE_DELAY);
        }

        // inherited; see Connection interface
        public override string ToString()
        {
            // Unlike BluetoothConnection, this reads the fields directly; the values are the same.
            return string.Format("Bluetooth_STATUS:{0}:{1}", macAddress, friendlyName);
        }

        // inherited; see Connection
        public override string SimpleConnectionName
        {
            get
            {
                return string.Format("{0}:{1}", MACAddress, FriendlyName);
            }
        }

        /// <summary>
        /// Get the MAC address property of the connection.
        /// </summary>
        public string MACAddress
        {
            get
            {
                return macAddress;
            }
        }

        /// <summary>
        /// Get the friendly name of the connection (if the is a matching
        /// entry in the Bluetooth device list), otherwise an empty string.
        /// </summary>
        public string FriendlyName
        {
            get
            {
                return friendlyName;
            }
        }

        // inherited javadoc; see SocketConnection#BytesAvailable()
        public override int BytesAvailable()
        {
            if (Connected)
            {
                // streamReader is set only in Open, so Connected implies that it exists.
                return streamReader.BytesAvailable();
            }
            else
            {
                return -1; //convention for reporting a problem.
            }
        }

        // inherited; see SocketConnection
        public override int ReadChar()
        {
            byte[] character = Read(1);
            if (character == null || character.Length == 0)
                return -1;
            return character[0];
        }

        public override byte[] Read(int maxBytesToRead)
        {
            if (Connected)
                return streamReader.Read(maxBytesToRead);
            else
                return null;
        }

        /// <summary>
        /// This is the prefix with a colon, e.g. "BT_STATUS:".
        /// </summary>
        protected static string CONNECTION_STRING_ID = ConnectionBuilderPrefix + ":";
    }
}
