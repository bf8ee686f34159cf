using System;
using System.IO;
using System.Collections.Generic;
using Zebra.Sdk.Comm.Usb.Driver;
using Zebra.Sdk.Comm.Internal;
using Zebra.Sdk.Util.Internal;
using System.Runtime.InteropServices;

namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// Implements a printer driver connection to a compatible printer connected
    /// to the Windows printing system by USB.  Be careful to only call "open"
    /// and "close" once per instantiation.
    /// </summary>
    public class DriverPrinterConnection : ConnectionA, IDisposable
    {
        private string printerName;

        private MemoryStream readBuffer;

        UsbDeviceDriver usbDeviceDriver;

        protected DriverPrinterConnection(ConnectionInfo connectionInfo)
        {
            // A non-Windows OS throws NotMyConnectionDataException here, but the public
            // constructor throws ConnectionException instead.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                throw new NotMyConnectionDataException("Invalid OS");

            string connectionStr = connectionInfo.GetMyData();
            // The "USB:" prefix is case-insensitive, and the name is any text without a colon.
            List<string> matches = RegexUtil.GetMatches(@"^\s*((?i)USB:)?([^:]+)\s*$", connectionStr);
            if (matches.Count == 0)
            {
                throw new NotMyConnectionDataException(string.Format("USB Connection doesn't understand {0}",
                        connectionStr));
            }
            // Group 2 is the printer name without the prefix.
            printerName = matches[2];

            this.maxTimeoutForRead = DEFAULT_MAX_TIMEOUT_FOR_READ;
            this.timeToWaitForMoreData = DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA;
            readBuffer = new MemoryStream();
        }

        /// <summary>
        /// Create a printer driver connection object to the given printer name.
        /// </summary>
        /// <param name="printerName">name given the printer in the Windows printing system by the driver.</param>
        /// <exception cref="ConnectionException">if the printer with name "printerName" is not an installed printer</exception>
        public DriverPrinterConnection(string printerName) : this(printerName, DEFAULT_MAX_TIMEOUT_FOR_READ, DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA)
        {
        }

        /// <summary>
        /// Create a printer driver connection object to the given printer name.
        /// </summary>
        /// <param name="printerName">name given the printer in the Windows printing system by the driver.</param>
        /// <param name="maxTimeoutForRead">Time to wait from when the read is started until a -1 is returned</param>
        /// <param name="timeToWaitForMoreData">Time to wait from between peeks to see if there is more data</param>
        /// <exception cref="ConnectionException">if the printer with name "printerName" is not an installed printer</exception>
        public DriverPrinterConnection(string printerName, int maxTimeoutForRead, int timeToWaitForMoreData)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                throw new ConnectionException("Invalid OS");
            this.maxTimeoutForRead = maxTimeoutForRead;
            this.timeToWaitForMoreData = timeToWaitForMoreData;
            this.printerName = printerName;
            readBuffer = new MemoryStream();
        }

        private string ConnectionBuilderPrefix => "USB";

        /// <summary>
        /// Get the printer name property of this connection.
        /// </summary>
        public string PrinterName => printerName;

        /// <summary>
        /// Opens this connection.
        /// </summary>
        /// <exception cref="ConnectionException">if unable to open this connection or if this connection is already open</exception>
        public override void Open()
        {

            // Calling Open on an open connection returns without error.
            if (Connected)
            {
                return;
            }

            bool exists = false;
            List<Printer.Discovery.DiscoveredPrinterDriver> allInstalledPrinters = Printer.Discovery.UsbDiscoverer.GetZebraDriverPrinters();
            foreach (Printer.Discovery.DiscoveredPrinterDriver printer in allInstalledPrinters)
            {
                // The name must match exactly, including case.
                if (printer.PrinterName.Equals(printerName))
                {
                    exists = true;
                    break;
                }
            }

            if (!exists)
            {
                throw new ConnectionException(string.Format("No installed printer named {0}", printerName));
            }
            // The driver object is created once and reused across reopens.
            if(usbDeviceDriver == null)
                usbDeviceDriver = new UsbDeviceDriver();
            if (!usbDeviceDriver.OpenPrinter(printerName))
            {
                throw new ConnectionException(string.Format("Failed to open printer {0}", printerName));
            }
            isDeviceConnected = true;
        }

        /// <summary>
        /// Closes this connection.
        /// </summary>
        /// <exception cref="ConnectionException">if unable to close the connection</exception>
        public override void Close()
        {
            if (Connected)
            {
                // A failed close throws and leaves the connection marked as connected.
                if (!usbDeviceDriver.ClosePrinter(printerName))
                    throw new ConnectionException(string.Format("Failed to close printer {0}", printerName));
                isDeviceConnected = false;
            }
        }

        /// <summary>
        /// Reads all data currently available on this connection.
        /// </summary>
        /// <returns>A byte[] with all available data. If no data is available, a 0-length byte[] is returned</returns>
        /// <exception cref="ConnectionException"> if unable to read the response</exception>
        public override byte[] Read()
        {
            if (Connected)
            {
                // Bytes buffered earlier by BytesAvailable or ReadChar come first, followed by
                // fresh printer data.
                byte[] previous = (readBuffer.Length > 0) ? readBuffer.ToArray() : new byte[0];
                byte[] fromPrinter = ReadFromPrinter();

                byte[] ret = new byte[fromPrinter.Length + previous.Length];

                Array.Copy(previous, 0, ret, 0, previous.Length);
                Array.Copy(fromPrinter, 0, ret, previous.Length, fromPrinter.Length);
                // The buffer is emptied because its contents have now been returned.
                readBuffer = new MemoryStream();
                return ret;
            }

            return null;
        }

        /// <summary>
        /// Reads a single character from the connection.
        /// </summary>
        /// <returns> the next character, or -1 if the read timed out</returns>
        /// <exception cref="ConnectionException">if unable to read the response from the printer</exception>
        public override int ReadChar()
        {
            if (Connected)
            {
                byte[] readArray;
                // The printer is queried only when nothing is buffered.
                if (readBuffer.Length == 0)
                {
                    readArray = ReadFromPrinter();
                }
                else
                {
                    readArray = readBuffer.ToArray();
                }
                if (readArray.Length == 0)
                    return -1;
                readBuffer = new MemoryStream();
                // The bytes after the first one are kept for later reads.
                readBuffer.Write(readArray, 1, readArray.Length - 1);
                // The mask yields a value from 0 to 255.
                return readArray[0] & 0xFF;
            }
            return -1;
        }

        /// <summary>
        /// Writes data to this connection.
        /// </summary>
        /// <param name="data">the byte[] containing the data to write</param>
        /// <param name="offset">the position in data where the write should start</param>
        /// <param name="length">the length of data to write in bytes</param>
        /// <exception cref="ConnectionException">if unable to write to the connection</exception>
        public override void Write(byte[] data, int offset, int length)
        {
            if (!Connected) throw new ConnectionException("The connection is not open");
            string tempFilePath = "";
            try
            {
                // Every write uses a new file of its own in the temp folder, and the file is deleted
                // in finally.
                tempFilePath = Path.GetTempFileName();
                using (FileStream fs = new FileStream(tempFilePath, FileMode.Create))
                {
                    fs.Write(data, offset, length);
                    fs.Flush();
                }
                if (!usbDeviceDriver.SendFileToPrinter(printerName, tempFilePath)) throw new ConnectionException(string.Format("Error writing to connection: {0}", printerName));
                // Data is logged only after the driver has accepted it.
                WriteToLogStream(data, offset, length);
            }
            catch (ConnectionException)
            {
                // ConnectionExceptions pass through unchanged; all other exceptions are wrapped
                // below.
                throw;
            }
            catch (Exception ex)
            {
                throw new ConnectionException(ex.Message, ex);
            }
            finally
            {
                if (!string.IsNullOrEmpty(tempFilePath) && File.Exists(tempFilePath))
                {
                    File.Delete(tempFilePath);
                }
            }
        }

        /// <summary>
        /// Return the number of bytes that are immediately available for reading
        /// from this connection. This method will ALWAYS report the number of bytes
        /// available if the bytes are currently waiting. It will report 0 bytes if
        /// the number of bytes available can be determined to be 0 (preferrably in a
        /// non-blocking fashion). It will not return unless one of the previous two cases
        /// has occurred.
        /// You can use this method as a poll mechanism to determine if data is waiting.
        /// 0 !hasData, > 0 hasData. This call does not consume any data.
        /// </summary>
        /// <returns> the number of bytes available for reading from this connection</returns>
        /// <exception cref="ConnectionException">if unable to read the response from the printer</exception>
        public override int BytesAvailable()
        {
            int available = 0;
            // Fresh data is stored in readBuffer, so polling does not consume it. Read and ReadChar
            // return it later.
            if (Connected && readBuffer.Length == 0)
            {
                var data = ReadFromPrinter();
                if (data.Length < 0)
                {
                    throw new ConnectionException(string.Format("Failed to read from the USB port: {0}", printerName));
                }
                else if (data.Length != 0) //is data available on any interface?
                {
                    try
                    {
                        readBuffer.Write(data, 0, data.Length);
                    }
                    catch (IOException)
                    {
                        throw new ConnectionException(string.Format("Failed to read from the USB port: {0}", printerName));
                    }
                    available += data.Length;
                }
            }
            else
            {
                // Runs when bytes are already buffered or the connection is closed, and returns
                // the buffered count.
                available = (int)readBuffer.Length;
            }

            return available;
        }

        protected byte[] ReadFromPrinter()
        {
            return usbDeviceDriver.GetBinaryDataFromPrinter(printerName);
        }

        // inherited; see Connection
        public override string ToString()
        {
            return ConnectionBuilderPrefix + ":" + PrinterName;
        }


        // inherited; see Connection
        public override string SimpleConnectionName => printerName;


        // inherited javadoc; see Connection interface
        public override ConnectionReestablisher GetConnectionReestablisher(long thresholdTime)
        {
            return new DriverConnectionReestablisher(this, thresholdTime);
        }

        #region IDisposable Support
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // readBuffer is set to null, so members that use it fail after disposal.
                    if (readBuffer != null)
                    {
                        readBuffer.Dispose();
                        readBuffer = null;
                    }

                    if (usbDeviceDriver != null)
                    {
                        usbDeviceDriver.Dispose();
                    }
                }

                disposedValue = true;
            }
        }

      
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
