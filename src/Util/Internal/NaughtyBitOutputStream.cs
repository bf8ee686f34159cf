/*
 * Passes every written byte to the destination stream with all its bits flipped, so applying it
 * twice gives back the original bytes. Reading and seeking are not supported.
 */
using System;
using System.IO;

namespace Zebra.Sdk.Util.Internal
{
    /// <summary>
    /// A write-only stream that inverts every byte on its way to the destination stream.
    /// </summary>
    public class NaughtyBitOutputStream : Stream
    {
        /// <summary>
        /// Disposing this stream leaves the destination open, since Dispose is not overridden.
        /// </summary>
        private readonly Stream destination;

        public NaughtyBitOutputStream(Stream destination)
        {
            this.destination = destination;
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

        public override void Flush()
        {
            destination.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Each call fills a fresh array of count bytes and leaves the caller's buffer
            // unchanged; 0x00 becomes 0xFF and 0x3C becomes 0xC3.
            byte[] inverted = new byte[count];
            for (int i = 0; i < count; i++)
            {
                inverted[i] = (byte)~buffer[offset + i];
            }
            destination.Write(inverted, 0, count);
        }
    }
}
