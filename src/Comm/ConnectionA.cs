/*
 * Implements the shared connection behaviour over a ZebraSocket: Open gets a socket from the
 * ZebraConnector and wraps its streams, Write sends and flushes, and Read polls the socket's
 * Available count to gather a reply. Connected, backed by isDeviceConnected, gates every read and
 * write, so Open must succeed before data moves and Close stops both. Reads end on timeouts rather
 * than on any terminator: a long wait for the reply to start, then short waits between bursts.
 */
using System;
using System.Diagnostics;
using System.IO;
using Zebra.Sdk.Comm.Internal;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// The base of the connections that talk to a printer through the socket a ZebraConnector opens.
    /// </summary>
    public abstract class ConnectionA : Connection
    {
        public static readonly int DEFAULT_MAX_TIMEOUT_FOR_READ = 5000;
        public static readonly int DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA = 500;

        /// <summary>
        /// How often a read looks again for data while it waits.
        /// </summary>
        private const int POLL_INTERVAL = 10;

        protected ZebraConnector zebraConnector;
        protected int maxTimeoutForRead;
        protected int timeToWaitForMoreData;
        protected bool isDeviceConnected;
        protected BinaryReader inputStream;
        protected Stream outputStream;
        protected ZebraSocket socket;

        public virtual void Open()
        {
            // Opening an already open connection returns without asking the connector for a second
            // socket.
            if (Connected)
            {
                return;
            }
            try
            {
                socket = zebraConnector.Open();
                inputStream = new BinaryReader(socket.GetInputStream());
                outputStream = socket.GetOutputStream();
                // Set only after both streams exist, so a failed open leaves Connected false.
                isDeviceConnected = true;
            }
            catch (ConnectionException)
            {
                // A ConnectionException from the connector passes through unchanged; any other
                // failure is wrapped with the connection's name.
                throw;
            }
            catch (Exception e)
            {
                throw new ConnectionException($"Could not connect to {SimpleConnectionName}: {e.Message}", e);
            }
        }

        public virtual void Close()
        {
            // Cleared before the socket closes, so afterwards Read returns null and Write throws
            // instead of touching the old streams.
            isDeviceConnected = false;
            socket?.Close();
            socket = null;
        }

        public bool Connected
        {
            get { return isDeviceConnected; }
        }

        public virtual string SimpleConnectionName
        {
            get { return ToString(); }
        }

        public virtual int MaxTimeoutForRead
        {
            get { return maxTimeoutForRead; }
            set { maxTimeoutForRead = value; }
        }

        public int TimeToWaitForMoreData
        {
            get { return timeToWaitForMoreData; }
        }

        public virtual string Manufacturer
        {
            get { return ""; }
        }

        public virtual ConnectionReestablisher GetConnectionReestablisher(long thresholdTime)
        {
            // Subclasses that can reconnect override this.
            throw new ConnectionException($"{GetType().Name} cannot reestablish its connection");
        }

        public virtual int BytesAvailable()
        {
            // Returns -1 when closed; WaitForData treats that like no data and waits out its
            // timeout.
            return Connected ? socket.Available : -1;
        }

        public virtual int ReadChar()
        {
            byte[] character = Read(1);
            // Returns -1 both when closed (Read gives null) and when nothing arrived within
            // MaxTimeoutForRead (Read gives an empty array).
            return character == null || character.Length == 0 ? -1 : character[0];
        }

        public virtual byte[] Read()
        {
            // With no byte cap, only the timeouts end this read.
            return Read(int.MaxValue);
        }

        /// <summary>
        /// Waits up to MaxTimeoutForRead for the first byte, then reads for as long as more data
        /// comes within TimeToWaitForMoreData, up to maxBytesToRead bytes.
        /// </summary>
        public virtual byte[] Read(int maxBytesToRead)
        {
            if (!Connected)
            {
                return null;
            }
            MemoryStream data = new MemoryStream();
            // The first wait is the long one; after the first chunk, each wait drops to
            // TimeToWaitForMoreData. With 5000 and 500, a reply arriving after 2 s in two bursts
            // 300 ms apart is returned whole, about 500 ms after its last byte.
            int wait = MaxTimeoutForRead;
            try
            {
                while (data.Length < maxBytesToRead && WaitForData(wait))
                {
                    // Caps the chunk at the room left: ReadChar's limit of 1 with 20 bytes
                    // available reads 1 and leaves 19 for a later read.
                    int count = (int)Math.Min(BytesAvailable(), maxBytesToRead - data.Length);
                    data.Write(inputStream.ReadBytes(count), 0, count);
                    wait = TimeToWaitForMoreData;
                }
            }
            catch (IOException e)
            {
                throw new ConnectionException("Error reading from connection: " + e.Message, e);
            }
            return data.ToArray();
        }

        private bool WaitForData(int timeout)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The timeout is checked before each POLL_INTERVAL sleep, so a wait can overrun it by
            // about one interval.
            while (BytesAvailable() <= 0)
            {
                if (watch.ElapsedMilliseconds >= timeout)
                {
                    return false;
                }
                Sleeper.Sleep(POLL_INTERVAL);
            }
            return true;
        }

        public virtual void Write(byte[] data)
        {
            Write(data, 0, data.Length);
        }

        public virtual void Write(byte[] data, int offset, int length)
        {
            if (!Connected)
            {
                throw new ConnectionException("The connection is not open");
            }
            try
            {
                outputStream.Write(data, offset, length);
                // Flushed on every write so the data is on the wire before a following Read starts
                // waiting.
                outputStream.Flush();
                // Traced only after a successful write, and only the byte count.
                WriteToLogStream(data, offset, length);
            }
            catch (IOException e)
            {
                throw new ConnectionException("Error writing to connection: " + e.Message, e);
            }
        }

        public byte[] SendAndWaitForResponse(byte[] dataToSend)
        {
            Write(dataToSend);
            return Read();
        }

        /// <summary>
        /// Traces the bytes written, for the listeners of System.Diagnostics.Trace.
        /// </summary>
        protected void WriteToLogStream(byte[] data, int offset, int length)
        {
            Trace.WriteLine($"{SimpleConnectionName} <- {length} bytes");
        }
    }
}
