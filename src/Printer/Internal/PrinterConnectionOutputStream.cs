/*
 * Lets code that writes to a Stream send its bytes straight to a printer connection. The
 * connection must be opened with OpenPrinterConnection before writing and closed with
 * ClosePrinterConnection. Disposing the stream does not close it, since Stream's own Dispose is
 * not overridden here.
 */
using System;
using System.IO;
using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Printer.Internal
{
    /// <summary>
    /// A write-only stream onto a printer connection, opened and closed by its own two methods.
    /// </summary>
    public class PrinterConnectionOutputStream : Stream
    {
        private readonly Connection connection;

        public PrinterConnectionOutputStream(Connection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// A stream onto the connection that ConnectionBuilder builds from the string.
        /// </summary>
        public PrinterConnectionOutputStream(string connectionString) : this(ConnectionBuilder.Build(connectionString))
        {
        }

        public void OpenPrinterConnection()
        {
            connection.Open();
        }

        public void ClosePrinterConnection()
        {
            connection.Close();
        }

        public override bool CanRead => false;

        public override bool CanSeek => false;

        public override bool CanWrite => true;

        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// Each Write goes to the connection at once, so there is nothing left to flush.
        /// </summary>
        public override void Flush()
        {
        }

        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Copies only the requested slice, since connection.Write takes a whole array. With
            // offset 4 and count 10 on a 100-byte buffer, only bytes 4 to 13 are sent.
            byte[] data = new byte[count];
            Buffer.BlockCopy(buffer, offset, data, 0, count);
            connection.Write(data);
        }
    }
}
