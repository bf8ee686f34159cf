/*
 * Implements the Link-OS printer interface over a connection. The font methods collect in memory
 * the commands that FontConverterZpl writes and send them in one write. The firmware update
 * streams a file over the connection and reports progress. It then closes the connection and hands
 * the handler to the connection's reestablisher.
 */
using System.IO;
using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Printer.Internal
{
    /// <summary>
    /// A printer on a connection, with its language and, for a Link-OS printer, its Link-OS version.
    /// </summary>
    class ZebraPrinterImpl : ZebraPrinterLinkOs
    {
        private const int FIRMWARE_PIECE_SIZE = 16 * 1024;
        private const long DEFAULT_FIRMWARE_UPDATE_TIMEOUT = 180000;

        public ZebraPrinterImpl(Connection connection, PrinterLanguage language, LinkOsInformation linkOsInformation)
        {
            Connection = connection;
            PrinterControlLanguage = language;
            LinkOsInformation = linkOsInformation;
        }

        public Connection Connection { get; }

        public PrinterLanguage PrinterControlLanguage { get; }

        public LinkOsInformation LinkOsInformation { get; }

        public void DownloadTtfFont(Stream source, string pathOnPrinter)
        {
            MemoryStream command = new MemoryStream();
            FontConverterZpl.SaveAsTtfPrinterFont(source, command, pathOnPrinter);
            Connection.Write(command.ToArray());
        }

        public void DownloadTteFont(Stream source, string pathOnPrinter)
        {
            MemoryStream command = new MemoryStream();
            FontConverterZpl.SaveAsTtePrinterFont(source, command, pathOnPrinter);
            Connection.Write(command.ToArray());
        }

        /// <summary>
        /// Sends the file in pieces, telling the handler the progress, then closes the connection
        /// and waits through its reestablisher for the printer to come back.
        /// </summary>
        public void UpdateFirmwareUnconditionally(string firmwareFilePath, long timeout, FirmwareUpdateHandler handler)
        {
            using (FileStream firmware = File.OpenRead(firmwareFilePath))
            {
                long total = firmware.Length, written = 0;
                byte[] piece = new byte[FIRMWARE_PIECE_SIZE];
                int count;
                // A 40,000-byte file goes out as 16384, 16384 and 7232 bytes, with progress
                // reported as 16384, 32768 and 40000 of 40000. An empty file sends nothing and
                // reports no progress, but still completes.
                while ((count = firmware.Read(piece, 0, piece.Length)) > 0)
                {
                    // The last piece is usually shorter than the buffer, so only the bytes read
                    // are copied and written.
                    byte[] data = new byte[count];
                    System.Buffer.BlockCopy(piece, 0, data, 0, count);
                    Connection.Write(data);
                    written += count;
                    handler.ProgressUpdate(written, total);
                }
            }
            // The handler hears of completion before the connection is closed.
            handler.FirmwareDownloadComplete();
            Connection.Close();
            // A timeout of 0 means the default of 180000.
            Connection.GetConnectionReestablisher(timeout == 0 ? DEFAULT_FIRMWARE_UPDATE_TIMEOUT : timeout).ReestablishConnection(handler);
        }
    }
}
