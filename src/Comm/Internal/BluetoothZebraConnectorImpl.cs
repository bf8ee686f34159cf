/*
 * Opens Bluetooth sockets to a device by MAC address. It uses the printing channel unless
 * ConnectionChannel.STATUS_CHANNEL is given.
 */
using System;
using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Comm.Internal
{
    class BluetoothZebraConnectorImpl : ZebraConnector
    {
        protected string macAddress;
        protected Guid channelId = BluetoothUuids.PRINTING_CHANNEL_ID;

        public BluetoothZebraConnectorImpl(string macAddress, ConnectionChannel channel)
        {
            this.macAddress = macAddress;
            if (channel == ConnectionChannel.STATUS_CHANNEL)
            {
                channelId = BluetoothUuids.STATUS_CHANNEL_ID;
            }
        }

        public virtual ZebraSocket Open()
        {
            // Reading Result blocks until the attempt finishes, and failures surface wrapped in an
            // AggregateException.
            return BluetoothDeviceHelper.OpenConnection(macAddress, channelId, Windows.Networking.Sockets.SocketProtectionLevel.BluetoothEncryptionWithAuthentication).Result;
        }

    }
}
