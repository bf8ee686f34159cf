/*
 * Forwards every firmware update event to the wrapped handler. When verbose is set, it first
 * writes the event to the console: progress rewritten on one line, then one line each when the
 * download finishes and when the printer is back online. The inner handler is called whether or
 * not verbose is set.
 */
using System;
using Zebra.Sdk.Printer;

namespace Zebra.Sdk.CommandLine.Internal
{
    /// <summary>
    /// Wraps another firmware update handler: prints the progress and each step when verbose, and
    /// passes each call on.
    /// </summary>
    public class FirmwareUpdateHandlerVerboseDecorator : FirmwareUpdateHandler
    {
        private readonly bool verbose;
        private readonly string connectionString;
        private readonly string firmwareFilePath;
        private readonly FirmwareUpdateHandler inner;

        public FirmwareUpdateHandlerVerboseDecorator(bool verbose, string connectionString, string firmwareFilePath, FirmwareUpdateHandler inner)
        {
            this.verbose = verbose;
            this.connectionString = connectionString;
            this.firmwareFilePath = firmwareFilePath;
            this.inner = inner;
        }

        /// <summary>
        /// The progress stays on one line, rewritten at each piece.
        /// </summary>
        public override void ProgressUpdate(long bytesWritten, long totalBytes)
        {
            if (verbose)
            {
                // The carriage return redraws the same line. The percent uses integer division, so
                // 8192 of 32768 bytes shows 25, and a total of 0 shows 100 rather than dividing by
                // zero.
                Console.Write("\rSending {0}: {1} of {2} bytes ({3}%)", firmwareFilePath, bytesWritten, totalBytes, totalBytes == 0 ? 100 : bytesWritten * 100 / totalBytes);
            }
            inner.ProgressUpdate(bytesWritten, totalBytes);
        }

        public override void FirmwareDownloadComplete()
        {
            if (verbose)
            {
                // Ends the progress line, which has no newline of its own.
                Console.WriteLine();
                Console.WriteLine("Firmware sent, waiting for printer {0} to restart...", connectionString);
            }
            inner.FirmwareDownloadComplete();
        }

        public override void PrinterOnline(ZebraPrinterLinkOs printer, string firmwareVersion)
        {
            if (verbose)
            {
                Console.WriteLine("Printer {0} is back online with firmware version {1}", connectionString, firmwareVersion);
            }
            inner.PrinterOnline(printer, firmwareVersion);
        }
    }
}
