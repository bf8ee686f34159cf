// Stand-in for the Windows Runtime API, for a machine with a Bluetooth radio that finds no device.
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Networking.Sockets
{
    /// <summary>
    /// The protection a socket connection asks for.
    /// </summary>
    public enum SocketProtectionLevel
    {
        BluetoothEncryptionAllowNullAuthentication = 3,
        BluetoothEncryptionWithAuthentication = 4
    }

    /// <summary>
    /// A stream socket. On this stand-in no device is ever found, so it never connects.
    /// </summary>
    public class StreamSocket : IDisposable
    {
        private const int E_NOTFOUND = unchecked((int)0x80070490);

        /// <exception cref="InvalidOperationException">The socket is not connected.</exception>
        public IInputStream InputStream => throw new InvalidOperationException("The socket is not connected.");

        /// <exception cref="InvalidOperationException">The socket is not connected.</exception>
        public IOutputStream OutputStream => throw new InvalidOperationException("The socket is not connected.");

        /// <summary>
        /// Ends in error: no device is found.
        /// </summary>
        public IAsyncAction ConnectAsync(HostName remoteHostName, string remoteServiceName, SocketProtectionLevel protectionLevel)
        {
            return new CompletedAction(Task.FromException(new COMException("Element not found.", E_NOTFOUND)));
        }

        public void Dispose()
        {
        }
    }
}
