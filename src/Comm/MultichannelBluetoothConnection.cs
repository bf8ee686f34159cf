using System.Collections.Generic;
using System.Linq;
using System;
using Zebra.Sdk.Comm.Internal;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.Comm
{

    /// <summary>
    /// A simple connection implementation that can create a BluetoothConnection and a BluetoothStatusConnection.
    /// </summary>
    public class MultichannelBluetoothConnection : MultichannelConnection
    {

        // We need to wait between opening the printing channel and the status channel connections or else the printer does not send the EXTERNAL_WIRED_CHANGE_RESPONSE
        // that configures the printer for multi-channel use.
        private static int STATUS_CHANNEL_OPEN_DELAY = 2000;

        private string ConnectionBuilderPrefix => "BT_MULTI";

        protected MultichannelBluetoothConnection(ConnectionInfo connectionInfo)
        {
            string connectionStr = connectionInfo.GetMyData();
            // Group 2 holds the MAC address. The parsing follows BluetoothConnection, but uses the
            // "BT_MULTI:" prefix.
            List<string> matches = RegexUtil.GetMatches(@"^\s*(" + ConnectionBuilderPrefix + @":)?([a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2})\s*$", connectionStr);
            if (matches.Count < 3)
            {
                matches = RegexUtil.GetMatches(@"(.*)mB=(.*?)&(.*)", connectionStr);
                if (!matches.Any())
                {
                    matches = RegexUtil.GetMatches(@"^\s*(" + ConnectionBuilderPrefix + @":)?([^:]+)\s*$", connectionStr);
                    if (!matches.Any())
                    {
                        throw new NotMyConnectionDataException("Bluetooth Connection doesn't understand " + connectionStr);
                    }
                }
            }
            BluetoothHelper bluetoothHelper = new BluetoothHelper();
            if (bluetoothHelper.IsWindows10())
            {
                // The string-built connection uses the default timeouts on both channels.
                string validatedMacAddress = bluetoothHelper.FormatMacAddress(matches[2]);
                Init(validatedMacAddress, ConnectionA.DEFAULT_MAX_TIMEOUT_FOR_READ, ConnectionA.DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA, ConnectionA.DEFAULT_MAX_TIMEOUT_FOR_READ, ConnectionA.DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA);
            }
            else
            {
                throw new ConnectionException("Operating system not supported for Bluetooth connections");
            }
        }

        /// <summary>
        /// Create a MultichannelBluetoothConnection to the given MAC address.
        /// </summary>
        /// <param name="macAddress">The MAC address of the printer to which to connect.</param>
        public MultichannelBluetoothConnection(string macAddress) : this(macAddress, ConnectionA.DEFAULT_MAX_TIMEOUT_FOR_READ, ConnectionA.DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA)
        {

        }

        /// <summary>
        /// Create a MultichannelBluetoothConnection to the given MAC address using the given timeout values.
        /// </summary>
        /// <param name="macAddress">The MAC address of the printer to which to connect.</param>
        /// <param name="maxTimeoutForRead">Time to wait from when the read is started until a -1 is returned if no data is present</param>
        /// <param name="timeToWaitForMoreData">Time to wait between peeks to see if there is more data</param>
        public MultichannelBluetoothConnection(string macAddress, int maxTimeoutForRead, int timeToWaitForMoreData) : this(macAddress, maxTimeoutForRead, timeToWaitForMoreData, maxTimeoutForRead, timeToWaitForMoreData)
        {
        }

        /// <summary>
        /// Create a MultichannelBluetoothConnection to the given MAC address using the given timeout values.
        /// </summary>
        /// <param name="macAddress">The MAC address of the printer to which to connect.</param>
        /// <param name="printingChannelMaxTimeoutForRead">Time to wait from when the read is started until a -1 is returned if no data is present (Printing Channel)</param>
        /// <param name="printingChannelTimeToWaitForMoreData">Time to wait between peeks to see if there is more data (Printing Channel)</param>
        /// <param name="statusChannelMaxTimeoutForRead">Time to wait from when the read is started until a -1 is returned if no data is present (Status Channel)</param>
        /// <param name="statusChannelTimeToWaitForMoreData">Time to wait between peeks to see if there is more data (Status Channel)</param>
        public MultichannelBluetoothConnection(string macAddress, int printingChannelMaxTimeoutForRead, int printingChannelTimeToWaitForMoreData, int statusChannelMaxTimeoutForRead, int statusChannelTimeToWaitForMoreData)
        {
            // No OS check is done here; the Bluetooth constructors called by Init throw on an
            // unsupported OS.
            Init(macAddress, printingChannelMaxTimeoutForRead, printingChannelTimeToWaitForMoreData, statusChannelMaxTimeoutForRead, statusChannelTimeToWaitForMoreData);
        }

        public override void Open()
        {
            // Open succeeds if either channel opens; it fails only if both do.
            bool opened = false;
            try
            {
                OpenPrintingChannel();
                opened = true;
            }
            catch (ConnectionException) { }

            // The delay is always taken, even when the printing channel failed to open.
            Sleeper.Sleep(STATUS_CHANNEL_OPEN_DELAY);

            try
            {
                OpenStatusChannel();
                opened = true;
            }
            catch (ConnectionException) { }

            if (!opened)
                throw new ConnectionException("Could not open connection");         
        }

        public override void Close()
        {
            // The status channel is closed first. Each close may sleep 5 seconds if that channel
            // is connected.
            settings.Close();
            raw.Close();
        }

        // inherited; see Connection
        public override string ToString()
        {
            // The cast holds because Init always sets raw to a BluetoothConnection.
            return string.Format("Bluetooth_MULTI:{0}:{1}", ((BluetoothConnection)raw).MACAddress, ((BluetoothConnection)raw).FriendlyName);
        }

        // inherited; see Connection
        public override string SimpleConnectionName
        {
            get
            {
                return ((BluetoothConnection)raw).SimpleConnectionName;
            }
        }

        private void Init(string macAddress, int printingChannelMaxTimeoutForRead, int printingChannelTimeToWaitForMoreData, int statusChannelMaxTimeoutForRead, int statusChannelTimeToWaitForMoreData)
        {
            // Both channels use the same MAC address, each with its own timeouts.
            raw = new BluetoothConnection(macAddress, printingChannelMaxTimeoutForRead, printingChannelTimeToWaitForMoreData);
            settings = new BluetoothStatusConnection(macAddress, statusChannelMaxTimeoutForRead, statusChannelTimeToWaitForMoreData);
        }
    }
}
