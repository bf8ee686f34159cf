using System;
using System.Collections.Generic;
using System.Linq;
using Zebra.Sdk.Comm.Internal;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.Comm
{
	/// <summary>
	/// Implements a Bluetooth connection to a Zebra Printer.
	/// </summary>
	public class BluetoothConnection : ConnectionA
	{
        #region Properties

        protected string macAddress;
		protected string friendlyName = "";

		internal BluetoothStreamReader streamReader;

		private const int PRE_CLOSE_DELAY = 5000;
		private const int POST_CLOSE_DELAY = 100;
        #endregion

        /// <summary>
        /// Constructor is protected for subclasses to inherit.
        /// </summary>
		protected BluetoothConnection() { }

        private static string ConnectionBuilderPrefix => "BT";

        protected BluetoothConnection(ConnectionInfo connectionInfo)
        {
            string connectionStr = connectionInfo.GetMyData();
            // Group 0 is the whole match, group 1 the optional "BT:" prefix and group 2 the MAC
            // address. Fewer than 3 entries means the MAC form did not match.
            List<string> matches = RegexUtil.GetMatches(@"^\s*(" + BluetoothConnection.ConnectionBuilderPrefix + @":)?([a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2})\s*$", connectionStr);
            if (matches.Count < 3)
            {
                // This is the query-string form, where matches[2] is the text between "mB=" and
                // the next "&".
                matches = RegexUtil.GetMatches(@"(.*)mB=(.*?)&(.*)", connectionStr);
                if (!matches.Any())
                {
                    // The fallback accepts any text with no colon, which is passed to
                    // FormatMacAddress as the address.
                    matches = RegexUtil.GetMatches(@"^\s*(" + BluetoothConnection.ConnectionBuilderPrefix + @":)?([^:]+)\s*$", connectionStr);
                    if (!matches.Any())
                    {
                        throw new NotMyConnectionDataException("BT Connection doesn't understand " + connectionStr);
                    }
                }
            }

            BluetoothHelper bluetoothHelper = new BluetoothHelper();
            // Unparseable data throws NotMyConnectionDataException, but an unsupported OS throws
            // ConnectionException.
            if (bluetoothHelper.IsWindows10())
            {
                string validatedMacAddress = bluetoothHelper.FormatMacAddress(matches[2]);
                this.zebraConnector = new BluetoothZebraConnectorImpl(validatedMacAddress, ConnectionChannel.PRINTING_CHANNEL);
                this.macAddress = validatedMacAddress;
                this.maxTimeoutForRead = DEFAULT_MAX_TIMEOUT_FOR_READ;
                this.timeToWaitForMoreData = DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA;
            }
            else
            {
                throw new ConnectionException("Operating system not supported for Bluetooth connections");
            }
        }

        /// <summary>
        /// Create a connection to a given Bluetooth printer using the default times to wait for data to read.
        /// </summary>
        /// <param name="macAddress">MAC address of printer in form 00:22:58:00:15:8A</param>
        public BluetoothConnection(string macAddress) : this(macAddress, DEFAULT_MAX_TIMEOUT_FOR_READ, DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA)
        {

        }

        /// <summary>
        /// Create a connection to a given Bluetooth printer.
        /// </summary>
        /// <param name="macAddress">MAC address of printer in the form 00:22:58:00:15:8A</param>
        /// <param name="maxTimeoutForRead">Time to wait from when the read is started until a -1 is returned if no data is present</param>
        /// <param name="timeToWaitForMoreData">Time to wait between peeks to see if there is more data</param>
        public BluetoothConnection(string macAddress, int maxTimeoutForRead, int timeToWaitForMoreData) : this(new BluetoothZebraConnectorImpl(new BluetoothHelper().FormatMacAddress(macAddress), ConnectionChannel.PRINTING_CHANNEL), new BluetoothHelper().FormatMacAddress(macAddress), maxTimeoutForRead, timeToWaitForMoreData)
        {

        }

        protected BluetoothConnection(ZebraConnector zebraConnector, string macAddress, int maxTimeoutForRead, int timeToWaitForMoreData)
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
			// base.Open must run first, because the stream reader wraps inputStream.
			base.Open();

            // The name is looked up from the device only after the link is open.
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

			friendlyName = "";

			// The friendly name is cleared before base.Close, so ToString already shows an empty
			// name while the connection closes.
			base.Close();

			// streamReader is null if Open was never called.
			if (this.streamReader != null)
				this.streamReader.Close();

			// Give the connection time to be released.
			Sleeper.Sleep(POST_CLOSE_DELAY);
		}


		// inherited; see Connection interface
		public override string ToString()
		{
			// This format is what ToString reports for the connection.
			return string.Format("Bluetooth:{0}:{1}", MACAddress, FriendlyName);
		}

		
		// inherited; see Connnection interface.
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


		// inherited javadoc; see Connection interface
		public override ConnectionReestablisher GetConnectionReestablisher(long thresholdTime)
		{
			return new BluetoothConnectionReestablisher(this, thresholdTime);
		}

		// inherited javadoc; see SocketConnection#BytesAvailable()
		public override int BytesAvailable()
		{
			if (Connected)
			{
                // streamReader is set only in Open, so Connected implies that it exists.
                return this.streamReader.BytesAvailable();
            }
			else
			{
				return -1; //convention for reporting a problem.
			}
		}


		// inherited; see SocketConnection
		public override int ReadChar()
		{
			// Returns -1 both when the connection is closed and when no byte arrives.
			byte[] character = Read(1);
			if (character == null || character.Length == 0)
				return -1;
			return character[0];
		}
		

		// inherited; see SocketConnection
        public override byte[] Read(int maxBytesToRead)
        {
            if (Connected)
            {
                return streamReader.Read(maxBytesToRead);
            }
            else
                return null;
		}
	}
}
