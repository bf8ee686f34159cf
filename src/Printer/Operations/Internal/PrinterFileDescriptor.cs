using System;
using System.IO;

namespace Zebra.Sdk.Printer.Operations.Internal
{
    /// <summary>
    /// A file to store on the printer: its contents, its name on the printer and its metadata.
    /// </summary>
    public class PrinterFileDescriptor : IDisposable
    {
        public PrinterFileDescriptor(Stream source, string fileNameOnPrinter, PrinterFileMetadata metadata)
        {
            SourceStream = source;
            FileName = fileNameOnPrinter;
            Metadata = metadata;
        }

        public Stream SourceStream { get; }

        public string FileName { get; }

        public PrinterFileMetadata Metadata { get; }

        /// <summary>
        /// Disposes the source stream.
        /// </summary>
        public void Dispose()
        {
            SourceStream.Dispose();
        }
    }
}
