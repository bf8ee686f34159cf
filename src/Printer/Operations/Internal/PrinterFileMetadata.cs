using System.IO;

namespace Zebra.Sdk.Printer.Operations.Internal
{
    /// <summary>
    /// The size and checksum of the bytes a source stream holds from its current position to its
    /// end; the stream is left at the position it had.
    /// </summary>
    public class PrinterFileMetadata
    {
        public PrinterFileMetadata(Stream source)
        {
            long start = source.Position;
            byte[] buffer = new byte[65536];
            int n;
            while ((n = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                Size += n;
                for (int i = 0; i < n; i++)
                {
                    Checksum = (Checksum + buffer[i]) & 0xFFFF;
                }
            }
            source.Position = start;
        }

        /// <summary>
        /// The number of bytes.
        /// </summary>
        public long Size { get; }

        /// <summary>
        /// The sum of the bytes, modulo 65536.
        /// </summary>
        public int Checksum { get; }
    }
}
