using System;
using System.IO;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Rfcomm;
using Windows.Networking.Sockets;

namespace Zebra.Sdk.Comm.Internal
{
    /// <summary>
    /// An RFCOMM socket to a printer's Bluetooth service. It owns the device it was given and
    /// disposes it on Close.
    /// </summary>
    class ZebraBluetoothSocket : ZebraSocket
    {
        private readonly RfcommDeviceService service;
        private readonly SocketProtectionLevel protectionLevel;
        private BluetoothDevice device;
        private StreamSocket socket;

        public ZebraBluetoothSocket(RfcommDeviceService service, SocketProtectionLevel protectionLevel, BluetoothDevice device)
        {
            this.service = service;
            this.protectionLevel = protectionLevel;
            this.device = device;
        }

        /// <summary>
        /// Blocks until the socket is connected. A failure is thrown as it is, so its HResult
        /// still tells a disabled radio apart.
        /// </summary>
        public void Connect()
        {
            socket = new StreamSocket();
            try
            {
                socket.ConnectAsync(service.ConnectionHostName, service.ConnectionServiceName, protectionLevel).AsTask().GetAwaiter().GetResult();
            }
            catch
            {
                socket.Dispose();
                socket = null;
                throw;
            }
        }

        public Stream GetInputStream()
        {
            return socket.InputStream.AsStreamForRead();
        }

        public Stream GetOutputStream()
        {
            return socket.OutputStream.AsStreamForWrite();
        }

        /// <summary>
        /// Always 0: the socket reports no count. The Bluetooth connections count what has
        /// arrived through their BluetoothStreamReader instead.
        /// </summary>
        public int Available
        {
            get { return 0; }
        }

        public void Close()
        {
            socket?.Dispose();
            socket = null;
            device?.Dispose();
            device = null;
        }
    }
}
