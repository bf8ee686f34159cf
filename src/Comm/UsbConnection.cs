/*
 * Connection to a USB-attached printer on Windows, addressed by a device symbolic name.
 * Construction only records the name and timeouts and creates a UsbDevice. Open rebuilds the
 * device if Close disposed it, loads the device-ID attribute map and serial number (which can
 * query the printer), and then opens the device. Reads go through a read-ahead buffer that
 * BytesAvailable fills in 1024-byte chunks, and Read and ReadChar drain it before asking the
 * device again. SimpleConnectionName, Manufacturer and SerialNumber depend on the attribute map
 * and return null until Open has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Zebra.Sdk.Comm.Internal;
using Zebra.Sdk.Comm.Usb;
using Zebra.Sdk.Comm.Usb.Direct;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Printer.Discovery;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.Comm
{
    public class UsbConnection : ConnectionA, ConnectionI
    {
        private string serialNumber = null;
        protected string symbolicName;
        /// <summary>
        /// Holds bytes fetched ahead of a request; null or an empty array means nothing is held.
        /// </summary>
        private byte[] temporaryReadBuffer;
        private UsbDevice usbDevice;
        private UsbUtils usbUtils = new UsbUtils();
        private Dictionary<string, string> connectionAttributes;

        public UsbConnection(string symbolicName) : this(symbolicName, DEFAULT_MAX_TIMEOUT_FOR_READ, DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA) { }

        public UsbConnection(string symbolicName, int maxTimeoutForRead, int timeToWaitForMoreData)
        {
            CreateUsbConnection(symbolicName, maxTimeoutForRead, timeToWaitForMoreData);
        }

        private void CreateUsbConnection(string symbolicName, int maxTimeoutForRead, int timeToWaitForMoreData)
        {
            // Checked before any field is set, so on other platforms construction fails outright.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                throw new ConnectionException(string.Format("Unsupported OS '{0}'", RuntimeInformation.OSDescription));
            }

            this.symbolicName = symbolicName;
            this.maxTimeoutForRead = maxTimeoutForRead;
            this.timeToWaitForMoreData = timeToWaitForMoreData;
            // Only the read timeout reaches the device; timeToWaitForMoreData is kept on this
            // object.
            usbDevice = new UsbDevice(symbolicName) { MaxReadTimeout = maxTimeoutForRead };
        }

        /// <summary>
        /// A constructor that allows the same logic of connecting to a usb printer without first having an instance.
        /// This allows us to reconnect in certain edge cases to usb printers.
        /// </summary>
        /// <param name="connectionInfo"></param>
        protected UsbConnection(ConnectionInfo connectionInfo)
        {
            String connectionData = connectionInfo.GetMyData();
            // Accepts an optional USB_DIRECT: prefix followed by a path containing "usb#vid", a
            // non-digit, lower-case hex, then "pid", a non-digit and lower-case hex. Other text is
            // rejected as not belonging to this connection type.
            List<String> matches = RegexUtil.GetMatches("^\\s*(USB_DIRECT:)?([^:]*(usb#vid\\D){1}([a-f0-9]+)(\\Dpid\\D){1}([a-f0-9]+)[^:]+)\\s*$", connectionData);
            if (matches.Count == 0)
                throw new NotMyConnectionDataException(string.Format("USB Connection doesn't understand {0}", connectionData));

            symbolicName = connectionData;
            // With more than two entries returned, the third entry replaces the raw connection
            // data as the name.
            if (matches.Count > 2)
            {
                symbolicName = matches[2];
            }

            // Strips backslashes and question marks from the name and looks for a discovered
            // address that ends with the result. The loop does not stop early, so the last match
            // wins.
            foreach (DiscoveredPrinter printer in UsbDiscoverer.GetZebraUsbPrinters().ToList())
            {
                if (printer.Address.EndsWith(this.symbolicName.Replace("\\", "").Replace("?", "")))
                {
                    this.symbolicName = printer.Address;
                }
            }

            CreateUsbConnection(symbolicName, DEFAULT_MAX_TIMEOUT_FOR_READ, DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA);
        }

        internal virtual List<DiscoveredPrinter> GetZebraUsbPrinters()
        {
            return UsbDiscoverer.GetZebraUsbPrinters().ToList<DiscoveredPrinter>();
        }

        public override void Open()
        {
            OpenPrinter();
        }

        private void OpenPrinter()
        {
            try
            {
                // Open does nothing more while already connected.
                if (isDeviceConnected)
                {
                    return;
                }

                // Close disposes and clears the device, so reopening builds a new one using the
                // current maxTimeoutForRead.
                if(usbDevice == null)
                {
                    usbDevice = new UsbDevice(symbolicName) { MaxReadTimeout = maxTimeoutForRead};
                }
              
                // Runs before the device is opened below, because fetching the serial number opens
                // and closes the device on its own.
                LoadDeviceMap();

                isDeviceConnected = usbDevice.Open();

                if (!isDeviceConnected)
                {
                    // A false result from Open becomes the generic "Unable to connect"
                    // ConnectionException through the catch below. ConnectionExceptions raised
                    // earlier pass through unchanged.
                    throw new Exception();
                }
            }
            catch (ConnectionException)
            {
                throw;
            }
            catch (Exception)
            {
                throw new ConnectionException(string.Format("Unable to connect to USB device '{0}'", symbolicName));
            }
        }

        public override void Close()
        {
            ClosePrinter();
        }

        private void ClosePrinter()
        {
            if (usbDevice != null)
            {
                // Clearing the field lets a second Close skip disposal and lets a later Open
                // recreate the device.
                usbDevice.Dispose();
                usbDevice = null;
            }

            isDeviceConnected = false;
        }

        public override void Write(byte[] data)
        {
            WriteToPrinter(data);
        }

        public override void Write(byte[] data, int offset, int length)
        {
            // Array.Copy throws ArgumentException when offset plus length runs past the end of
            // data.
            byte[] copyData = new byte[length];
            Array.Copy(data, offset, copyData, 0, copyData.Length);
            WriteToPrinter(copyData);
        }

        private void WriteToPrinter(byte[] data)
        {
            usbDevice.Write(data, data.Length);
            // Logging happens only after the device write returns, so a write that throws is not
            // logged.
            WriteToLogStream(data, 0, data.Length);
        }

        public override int ReadChar()
        {
            // Returns -1 both when disconnected and when no byte arrives. Real byte values come
            // back as 0 to 255, so -1 cannot be confused with data.
            if (Connected)
            {
                byte[] character = Read(1);
                if (character == null || character.Length == 0)
                    return -1;
                return character[0];
            }
            return -1;
        }

        /// <summary>
        /// Requests above one byte go straight to the device while the read-ahead buffer is empty;
        /// any other request is served from the buffer, and a negative count returns everything
        /// held.
        /// </summary>
        public override byte[] Read(int maxBytesToRead)
        {
            byte[] data = null;

            if (maxBytesToRead > 1 && (temporaryReadBuffer == null || temporaryReadBuffer.Length == 0))
            {
                data = usbDevice.Read(maxBytesToRead);
            }
            else
            {
                // Called only to fill the buffer; its count is discarded. Read(1) with an empty
                // buffer therefore fetches up to 1024 bytes and returns the first one.
                BytesAvailable();

                // The buffer is still null here if the device returned nothing or a lone zero
                // byte, and then data stays null.
                if (temporaryReadBuffer != null)
                {
                    if (maxBytesToRead < 0 || maxBytesToRead >= temporaryReadBuffer.Length)
                    {
                        data = new byte[temporaryReadBuffer.Length];
                        Array.Copy(temporaryReadBuffer, 0, data, 0, temporaryReadBuffer.Length);
                        temporaryReadBuffer = null;
                    }
                    else
                    {
                        data = new byte[maxBytesToRead];
                        Array.Copy(temporaryReadBuffer, 0, data, 0, maxBytesToRead);
                        // For example, with 10 bytes buffered, Read(4) returns the first 4 and
                        // keeps the last 6, and a later Read(100) returns those 6 and clears the
                        // buffer.
                        int newSize = temporaryReadBuffer.Length - maxBytesToRead;
                        byte[] remaining = new byte[newSize];
                        Array.Copy(temporaryReadBuffer, maxBytesToRead, remaining, 0, newSize);
                        temporaryReadBuffer = remaining;
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// Returns the amount of bytes read by the usb channel.
        /// </summary>
        public override int BytesAvailable()
        {
            int bytesAvailable = 0;
            try
            {
                // A non-empty buffer is reported without touching the device. An empty array
                // triggers a refill, but this call still reports 0.
                if (temporaryReadBuffer != null)
                {
                    bytesAvailable = temporaryReadBuffer.Length;

                    if (bytesAvailable == 0)
                    {
                        temporaryReadBuffer = usbDevice.Read(1024);
                    }
                }
                else
                {
                    temporaryReadBuffer = usbDevice.Read(1024);
                    if (temporaryReadBuffer == null)
                    {
                        bytesAvailable = 0;
                    }
                    else if (temporaryReadBuffer.Length == 1 && temporaryReadBuffer[0] == 0)
                    {
                        bytesAvailable = 0;
                        temporaryReadBuffer = null;
                    }
                    else
                    {
                        bytesAvailable = temporaryReadBuffer.Length;
                    }
                }
            }
            catch (Exception)
            {
                // Every failure, including a ConnectionException from the device, is rewrapped
                // with the port name.
                throw new ConnectionException(string.Format("Failed to read from the USB port: {0}", symbolicName));
            }

            return bytesAvailable;
        }

        private void LoadDeviceMap()
        {
            // The map is loaded once per object and reused on reopen; the serial number is fetched
            // only when none is known yet.
            if (connectionAttributes == null || connectionAttributes.Count == 0)
            {
                connectionAttributes = usbUtils.LoadDeviceIdMap(symbolicName, usbDevice);
                if (string.IsNullOrEmpty(serialNumber))
                {
                    serialNumber = GetSerialNumber();
                }
            }

            // Reassigned on every open because the device may be a new instance after Close.
            usbDevice.ConnectionAttributes = connectionAttributes;
        }

        public override string SimpleConnectionName
        {
            get
            {
                String address = null;
                if (connectionAttributes != null)
                {
                    if (connectionAttributes.ContainsKey("ADDRESS"))
                        address = connectionAttributes["ADDRESS"];
                }
                return address;
            }
        }

        public virtual string SerialNumber
        {
            get { return serialNumber; }
        }

        private string ConnectionBuilderPrefix
        {
            get { return "USB_DIRECT"; }
        }

        public override string ToString()
        {
            return ConnectionBuilderPrefix + ":" + SimpleConnectionName;
        }

        public override ConnectionReestablisher GetConnectionReestablisher(long thresholdTime)
        {
            // Card printers get a reestablisher loaded by reflection; all others use the USB
            // reestablisher.
            if (usbUtils.IsCardPrinter(connectionAttributes))
            {
                return ReflectionUtil.LoadUsbCardConnectionReestablisher(this, (int)thresholdTime);
            }
            return new UsbConnectionReestablisher(this, thresholdTime);
        }

        public override int MaxTimeoutForRead
        {
            // Changes only the stored value; an existing device keeps its timeout until Close and
            // Open create a new one.
            set { this.maxTimeoutForRead = value; }
            get { return maxTimeoutForRead; }
        }

        public override String Manufacturer
        {
            get
            {
                String manufacturer = null;

                if ((connectionAttributes != null) && (connectionAttributes.ContainsKey("MFG")))
                {
                    manufacturer = connectionAttributes["MFG"];
                }

                return manufacturer;
            }
        }

        private string GetSerialNumber()
        {
            // The indexer throws KeyNotFoundException if the map has no SERIAL_NUMBER entry.
            var serialNumber = connectionAttributes["SERIAL_NUMBER"];
            if (!usbUtils.IsCardPrinter(connectionAttributes))
            {
                try
                {
                    // Opens the device briefly to send an SGD getvar and read one reply of up to
                    // 1024 bytes. The reply, with quotes stripped, replaces the descriptor serial
                    // in both the result and the map.
                    usbDevice.Open();
                    WriteToPrinter(Encoding.UTF8.GetBytes("! U1 getvar \"device.unique_id\"\r\n"));
                    var serialNumberFromPrinter = Encoding.UTF8.GetString(usbDevice.Read(1024));

                    if (!string.IsNullOrEmpty(serialNumberFromPrinter))
                    {
                        serialNumber = StringUtilities.StripQuotes(serialNumberFromPrinter);
                        connectionAttributes["SERIAL_NUMBER"] = serialNumber;
                    }
                }
                catch (ConnectionException)
                {
                    // Ignore errors like ACCESS_DENIED etc. and fall back to the usb descriptor serial number.
                }
                finally
                {
                    try
                    {
                        // Leaves the device closed so that OpenPrinter's own Open starts from a
                        // known state.
                        usbDevice.Close();
                    }
                    catch (ConnectionException)
                    {
                        // Ignoring closing of device incase of any issues.
                    }
                }
            }

            return serialNumber;
        }

        internal Dictionary<string, string> ConnectionAttributes => connectionAttributes;
    }
}
