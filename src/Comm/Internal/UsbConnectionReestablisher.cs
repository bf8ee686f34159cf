/*
 * Reconnects to a USB printer after it drops by polling the enumerated USB printers every 2.5
 * seconds. It stops when one matches the old connection by name or serial number and opens as a
 * Link-OS printer. The matched connection replaces the inherited zebraPrinterConnection field, so
 * later calls use it. ReestablishConnection then reads the firmware version over it and reports
 * both to the handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Zebra.Sdk.Comm.Usb.Direct;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.Comm.Internal
{
    /// <summary>
    /// This class provides an implementation of the <see cref="Zebra.Sdk.Comm.ConnectionReestablisher"/> interface
    /// for <see cref="Zebra.Sdk.Comm.UsbConnection"/> s.
    /// </summary>
    class UsbConnectionReestablisher : ConnectionReestablisherBase, ConnectionReestablisher
    {
        /// <summary>
        /// Constructs a new instance of <see cref="Zebra.Sdk.Comm.Internal.UsbConnectionReestablisher"/>
        /// </summary>
        /// <param name="c">The connection</param>
        /// <param name="thresholdTime">The maximum amount of time to attempt to reestablish a connection</param>
        public UsbConnectionReestablisher(Connection c, long thresholdTime) : base(c, thresholdTime)
        {
        }

        public override void ReestablishConnection(Printer.PrinterReconnectionHandler handler)
        {
            // Blocks until the printer answers or the polling loop ends in an exception.
            ZebraPrinterLinkOs linkOsPrinter = WaitForUsbPrinterToComeOnline();
            try
            {
                string firmwareVersion = SGD.GET("appl.name", linkOsPrinter.Connection);
                handler.PrinterOnline(linkOsPrinter, firmwareVersion);
            }
            catch (Exception ex)
            {
                // Any failure, including one thrown by the handler, reaches the caller as a
                // ConnectionException with the original as inner exception.
                throw new ConnectionException(ex.Message, ex);
            }
        }

        /// <summary>
        /// This method periodically tries to connect to a printer until the maximum retry time
        /// has passed or a connection is successfully made.
        /// </summary>
        /// <returns>The printer of the successful connection</returns>
        protected ZebraPrinterLinkOs WaitForUsbPrinterToComeOnline()
        {
            // Restarts the inherited timing window checked by TimeoutCheck; Math.Abs keeps the
            // value non-negative once TickCount wraps to negative values after about 24.9 days of
            // uptime.
            startTime = Math.Abs(System.Environment.TickCount);
            string connName = zebraPrinterConnection.SimpleConnectionName;
            // Captured before the loop because zebraPrinterConnection may be replaced below; the
            // cast requires the original connection to be a UsbConnection.
            string serialNumber = ((UsbConnection)zebraPrinterConnection).SerialNumber;
            int maxTimeoutForRead = zebraPrinterConnection.MaxTimeoutForRead;
            int timeToWaitForMoreData = zebraPrinterConnection.TimeToWaitForMoreData;

            // Each pass enumerates, picks a connection and tries to open it; the loop is left only
            // by returning a printer or through an exception, and exceptions other than
            // ConnectionException propagate at once.
            while (true)
            {
                try
                {
                    Dictionary<string, string> connectionMap = new Dictionary<string, string>();
                    List<string> printers = GetEnumeratedPrinters();
                    UsbConnection conn = null;
                    foreach (var printerName in printers)
                    {
                        conn = new UsbConnection(printerName, maxTimeoutForRead, timeToWaitForMoreData);
                        // The map comes from GetPrinterIdMap and is empty off Windows, so there
                        // only the exact-name test can match.
                        connectionMap = GetPrinterIdMap(printerName, conn);

                        // for serial number of null -- matched against exact name. For new devices -- This is the only method.
                        if (connName.Equals(printerName) || (serialNumber != null && connectionMap.TryGetValue("SERIAL_NUMBER", out string enumeratedSerialNumber) && serialNumber.Equals(enumeratedSerialNumber)))
                        {
                            // Leaving the loop here keeps conn pointing at the match; without a
                            // match conn ends null and the previous connection is reopened below.
                            break;
                        }
                        conn = null;
                    }

                    if (conn != null)
                    {
                        zebraPrinterConnection = conn;
                    }

                    zebraPrinterConnection.Open();

                    ZebraPrinterLinkOs zebraPrinterLinkOs =
                        ZebraPrinterFactory.CreateLinkOsPrinter(ZebraPrinterFactory.GetInstance(zebraPrinterConnection));
                    // A null printer is turned into a ConnectionException so it is retried like
                    // any other failed attempt.
                    if (zebraPrinterLinkOs == null)
                        throw new ConnectionException("Printer is not responding");

                    return zebraPrinterLinkOs;
                }
                catch (ConnectionException)
                {
                    try
                    {
                        // Closes the failed attempt before the next one; an error while closing is
                        // ignored so polling continues.
                        zebraPrinterConnection.Close();
                    }
                    catch (ConnectionException) { /* Ignore */ }
                }

                Sleeper.Sleep(2500);

                TimeoutCheck();
            }
        }

        private Dictionary<String, String> GetPrinterIdMap(string printerName, Connection connection)
        {
            Dictionary<String, String> connectionIdMap = new Dictionary<String, String>();

            try
            {
                // Device ID lookups run only on Windows; elsewhere, or when the lookup throws
                // ConnectionException, an empty map is returned.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    connectionIdMap = new UsbUtils().LoadDeviceIdMap(printerName, connection);
                }
            }
            catch (ConnectionException)
            {
            }

            return connectionIdMap;
        }

        private List<string> GetEnumeratedPrinters()
        {
            List<string> usbPrinters = new List<string>();

            // Off Windows the list stays empty, so every attempt reopens the original connection.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                usbPrinters = UsbDevice.EnumeratePrinters().ToList();
            }

            return usbPrinters;
        }
    }
}
