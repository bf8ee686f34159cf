/*
 * Opens a Bluetooth socket that allows encryption without authentication. It blocks on the
 * asynchronous open through Result, so failures arrive wrapped in an AggregateException.
 */
using Windows.Networking.Sockets;

namespace Zebra.Sdk.Comm.Internal
{
    class BluetoothInsecureZebraConnectorImpl : BluetoothZebraConnectorImpl
    {
        public BluetoothInsecureZebraConnectorImpl(string macAddress, ConnectionChannel channel) : base(macAddress, channel) { }

        public override ZebraSocket Open() 
        {
            return BluetoothDeviceHelper.OpenConnection(this.macAddress, this.channelId, SocketProtectionLevel.BluetoothEncryptionAllowNullAuthentication).Result;
        }
    }
}
