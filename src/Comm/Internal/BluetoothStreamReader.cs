/*
 * Buffers bytes from a stream on a background task so that callers can poll and read without
 * blocking. The constructor starts ReadDataTask, which repeatedly loads up to 16384 bytes through
 * a DataReader and appends them to dataBufferStream while holding readLock. BytesAvailable, under
 * the same lock, moves the accumulated bytes into temporaryReadBuffer and empties the memory
 * stream. Read calls it first and then hands out bytes from that array, keeping any remainder for
 * later calls. Close, also reached through Dispose, stops the background task and disposes the
 * memory stream.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace Zebra.Sdk.Comm.Internal
{
    internal class BluetoothStreamReader : IDisposable
    {
        private static int STREAM_BUFFER_SIZE = 16384;
        /// <summary>
        /// Guards dataBufferStream, so an append by the reader task cannot interleave with the
        /// snapshot-and-reset in BytesAvailable.
        /// </summary>
        internal object readLock = new object();
        /// <summary>
        /// Its token is passed to Task.Run and to each LoadAsync; cancelling it is what ends the
        /// read loop.
        /// </summary>
        private CancellationTokenSource cts = new CancellationTokenSource();
        private Task readTask = null;
        private System.IO.Stream inputStream;
        protected System.IO.MemoryStream dataBufferStream;
        //A non-thread-safe local copy of the data buffer.
        private byte[] temporaryReadBuffer;
        private bool disposedValue = false;
        public BluetoothStreamReader(System.IO.Stream inputStream)
        {
            this.inputStream = inputStream;
            dataBufferStream = new System.IO.MemoryStream();
            readTask = Task.Run(async () => { await ReadDataTask(); }, cts.Token);


        }

        /// <summary>
        /// A negative limit, or one at least as large as the buffered data, returns everything and
        /// clears the buffer. Otherwise only the front is returned: with 10 bytes buffered and a
        /// limit of 4, four bytes come back and six stay for the next call. Returns null when
        /// nothing is buffered.
        /// </summary>
        internal Byte[] Read(int maxBytesToRead)
        {
            byte[] bytesRead = null;
            // Called for its side effect of moving newly arrived bytes into temporaryReadBuffer;
            // the count is not needed.
            BytesAvailable();
            if (temporaryReadBuffer != null)
            {

                if (maxBytesToRead < 0 || maxBytesToRead >= temporaryReadBuffer.Length)
                {
                    bytesRead = new byte[temporaryReadBuffer.Length];
                    Array.Copy(temporaryReadBuffer, 0, bytesRead, 0, temporaryReadBuffer.Length);
                    temporaryReadBuffer = null;
                }
                else
                {
                    bytesRead = new byte[maxBytesToRead];
                    Array.Copy(temporaryReadBuffer, 0, bytesRead, 0, maxBytesToRead);
                    int leftoverLength = temporaryReadBuffer.Length - maxBytesToRead;
                    byte[] newTemporaryReadBuffer = new byte[leftoverLength];
                    Array.Copy(temporaryReadBuffer, maxBytesToRead, newTemporaryReadBuffer, 0, leftoverLength);
                    temporaryReadBuffer = newTemporaryReadBuffer;
                }
            }
            return bytesRead;
        }

        internal int BytesAvailable()
        {
            lock (readLock)
            {
                int available = 0;
                try
                {
                    if (temporaryReadBuffer != null)
                    {
                        available = temporaryReadBuffer.Length;
                        // An empty array is left here when an earlier poll found no data, since
                        // ToArray on an empty stream gives a zero-length array; it is refilled
                        // here.
                        if (available == 0)
                        {
                            temporaryReadBuffer = dataBufferStream.ToArray();
                            ResetDataBuffer();
                            available = temporaryReadBuffer.Length;
                        }
                    }
                    else
                    {
                        temporaryReadBuffer = dataBufferStream.ToArray();
                        ResetDataBuffer();
                        if (temporaryReadBuffer == null)
                        {
                            available = 0;
                        }
                        else if (temporaryReadBuffer.Length == 1 && temporaryReadBuffer[0] == 0)
                        {
                            available = 0;
                            temporaryReadBuffer = null;
                        }
                        else
                        {
                            available = temporaryReadBuffer.Length;
                        }
                    }
                }
                catch (Exception)
                {

                }
                return available;
            }
        }


        internal async Task ReadDataTask()
        {
            DataReader reader = null;
            try
            {
                reader = new DataReader(inputStream.AsInputStream());
                // Partial lets LoadAsync finish as soon as any bytes arrive instead of waiting for
                // the full buffer size.
                reader.InputStreamOptions = InputStreamOptions.Partial;
                while (true)
                {
                    // An ArgumentException skips only this pass. Any other exception, including
                    // the cancellation raised through cts, leaves the otherwise endless loop and
                    // ends the task.
                    try
                    {
                        await reader.LoadAsync((uint)BluetoothStreamReader.STREAM_BUFFER_SIZE).AsTask(cts.Token);
                        if (reader.UnconsumedBufferLength > 0)
                        {
                            byte[] tmpBufferArray = new byte[reader.UnconsumedBufferLength];
                            reader.ReadBytes(tmpBufferArray);
                            lock (readLock)
                            {
                                dataBufferStream.Write(tmpBufferArray, 0, tmpBufferArray.Length);
                            }
                        }
                    }
                    catch (ArgumentException)
                    {

                    }
                }

            }
            catch (Exception)
            {

            }
            finally
            {
                if (reader != null)
                {
                    reader.Dispose();
                }
            }
        }

        internal virtual void ResetDataBuffer()
        {
            try
            {
                // Resetting both length and position makes the next write start at offset zero.
                // BytesAvailable calls this while holding readLock.
                dataBufferStream.SetLength(0L);
                dataBufferStream.Position = 0L;
            }
            catch
            {

            }
        }

        internal void Close()
        {
            WaitForReadTask();
            if (dataBufferStream != null)
            {
                dataBufferStream.Dispose();
                dataBufferStream = null;
            }
        }

        private void WaitForReadTask()
        {
            if (readTask != null)
            {
                // The read loop only ends through an exception, so the 100 ms wait usually times
                // out; the task is then cancelled and polled every 10 ms until it finishes.
                if (!readTask.Wait(100))
                {
                    try
                    {
                        cts.Cancel();
                        while (!readTask.IsCompleted)
                        {
                            Zebra.Sdk.Util.Internal.Sleeper.Sleep(10);
                        }
                    }
                    catch
                    {

                    }
                }
                try
                {
                    // Task.Dispose throws InvalidOperationException on an unfinished task; that
                    // case is ignored.
                    readTask.Dispose();
                }
                catch (InvalidOperationException)
                {
                }
                readTask = null;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes a second Dispose a no-op; Dispose() always passes true, so Close
            // runs on the first call.
            if (!disposedValue)
            {
                if (disposing)
                {
                    Close();
                }
                disposedValue = true;
            }
        }


        public void Dispose()
        {
            Dispose(true);
        }
    }
}
