// Stand-in for the Windows Runtime API, for a machine with a Bluetooth radio that finds no device.
// AsInputStream really wraps the given stream, and AsStreamForRead / AsStreamForWrite unwrap it.
using Windows.Storage.Streams;

namespace System.IO
{
    /// <summary>
    /// Converts between .NET streams and Windows Runtime streams.
    /// </summary>
    public static class WindowsRuntimeStreamExtensions
    {
        public static IInputStream AsInputStream(this Stream stream)
        {
            return new StreamAdapter(stream);
        }

        public static Stream AsStreamForRead(this IInputStream windowsRuntimeStream)
        {
            return ((StreamAdapter)windowsRuntimeStream).stream;
        }

        public static Stream AsStreamForWrite(this IOutputStream windowsRuntimeStream)
        {
            return ((StreamAdapter)windowsRuntimeStream).stream;
        }
    }
}
