// Stand-in for the Windows Runtime API, for a machine with a Bluetooth radio that finds no device.
// DataReader really reads from the .NET stream that AsInputStream wraps.
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Storage.Streams
{
    /// <summary>
    /// A sequential stream of bytes to read.
    /// </summary>
    public interface IInputStream
    {
    }

    /// <summary>
    /// A sequential stream of bytes to write.
    /// </summary>
    public interface IOutputStream
    {
    }

    /// <summary>
    /// How LoadAsync waits for data.
    /// </summary>
    public enum InputStreamOptions
    {
        /// <summary>
        /// LoadAsync completes as soon as some bytes have arrived.
        /// </summary>
        Partial = 1
    }

    /// <summary>
    /// Loads bytes from an input stream into a buffer, and hands them out.
    /// </summary>
    public class DataReader : IDisposable
    {
        private readonly Stream stream;
        private byte[] buffer = new byte[0];

        public DataReader(IInputStream inputStream)
        {
            stream = ((StreamAdapter)inputStream).stream;
        }

        public InputStreamOptions InputStreamOptions { get; set; }

        /// <summary>
        /// The number of loaded bytes not read yet.
        /// </summary>
        public uint UnconsumedBufferLength => (uint)buffer.Length;

        /// <summary>
        /// Reads up to count bytes into the buffer, and gives the number read. With Partial it reads
        /// once; otherwise it reads until count bytes have come or the stream ends.
        /// </summary>
        public IAsyncOperation<uint> LoadAsync(uint count)
        {
            try
            {
                byte[] data = new byte[count];
                int loaded = 0;
                while (loaded < count)
                {
                    int read = stream.Read(data, loaded, (int)count - loaded);
                    if (read == 0)
                    {
                        break;
                    }
                    loaded += read;
                    if (InputStreamOptions == InputStreamOptions.Partial)
                    {
                        break;
                    }
                }

                byte[] joined = new byte[buffer.Length + loaded];
                Array.Copy(buffer, joined, buffer.Length);
                Array.Copy(data, 0, joined, buffer.Length, loaded);
                buffer = joined;
                return new CompletedOperation<uint>((uint)loaded);
            }
            catch (Exception e)
            {
                return new CompletedOperation<uint>(Task.FromException<uint>(e));
            }
        }

        /// <summary>
        /// Fills value with the next loaded bytes.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">Fewer bytes are loaded than value holds.</exception>
        public void ReadBytes(byte[] value)
        {
            if (value.Length > buffer.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(value), "Fewer bytes are loaded than requested.");
            }
            Array.Copy(buffer, value, value.Length);
            byte[] rest = new byte[buffer.Length - value.Length];
            Array.Copy(buffer, value.Length, rest, 0, rest.Length);
            buffer = rest;
        }

        public void Dispose()
        {
            stream.Dispose();
        }
    }

    /// <summary>
    /// A Windows Runtime stream over a .NET stream.
    /// </summary>
    internal class StreamAdapter : IInputStream, IOutputStream
    {
        internal readonly Stream stream;

        internal StreamAdapter(Stream stream)
        {
            this.stream = stream;
        }
    }
}
