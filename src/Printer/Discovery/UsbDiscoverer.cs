using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Comm.Internal;
using Zebra.Sdk.Comm.Usb.Driver;

namespace Zebra.Sdk.Printer.Discovery
{
    /// <summary>
    /// A tool used to discover printers locally attached on the USB port(s).
    /// </summary>
    public class UsbDiscoverer
    {
        /// <summary>
        /// Markers that split each driver result string. They must appear in the order driver,
        /// ports, printer name.
        /// </summary>
        private static string DRIVER_NAME_TAG = "&&&DRIVERNAME:";
        private static string PORT_NAME_TAG = "&&&PORTNAMES:";
        private static string PRINTER_NAME_TAG = "&&&PRINTERNAME:";

        public UsbDiscoverer()
        {
        }

        /// <summary>
        /// Returns a list of Zebra printers currently installed using the Windows driver.
        /// Each printer's communication port name is returned in each DiscoveredPrinterDriver
        /// as part of the object's getDiscoveryDataMap.
        /// </summary>
        /// <returns>the List of DiscoveredPrinterDriver printers.</returns>
        public static List<DiscoveredPrinterDriver> GetZebraDriverPrinters()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                try
                {
                    // Each entry is expected to be in the form
                    // "&&&DRIVERNAME:<driver>&&&PORTNAMES:<ports>&&&PRINTERNAME:<name>".
                    List<string> printers = UsbDeviceDriver.GetZebraPrintersWithDriverAndPortNames();
                    List<DiscoveredPrinterDriver> discoveredPrinterList = new List<DiscoveredPrinterDriver>();

                    DiscoveredPrinterDriver discoveredPrinter;

                    foreach (string result in printers)
                    {
                        discoveredPrinter = CreateDiscoveredPrinterDriver(result);

                        // Zebra printer may be using "ZDesigner Bluetooth Printer", so filter out non USB printers
                        if (PrinterIsOnUsbPort(discoveredPrinter))
                        {
                            discoveredPrinterList.Add(discoveredPrinter);
                        }
                    }

                    return discoveredPrinterList;
                }
                catch (Exception exception)
                {
                    // Any failure, including a malformed entry in parsing, is rethrown as
                    // ConnectionException with the original exception kept as its inner exception.
                    throw new ConnectionException(exception.Message, exception);
                }
            }
            else
            {
                throw new ConnectionException("Invalid OS");
            }
        }

        /// <summary>
        /// Discover printer based using USB
        /// </summary>
        public static List<DiscoveredUsbPrinter> GetZebraUsbPrinters()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return new UsbUtils().EnumeratePrinters();
            }
            else
            {
                throw new ConnectionException($"Unsupported OS '{RuntimeInformation.OSDescription}'");
            }
        }

        /// <summary>
        /// Gets Zebra USB printers that pass the given filter.
        /// </summary>
        /// <param name="discoveredPrinterFilter">the discovered printer filter with which to filter.</param>
        /// <returns>a List of filtered, discovered USB printers.</returns>
        public static List<DiscoveredUsbPrinter> GetZebraUsbPrinters(DiscoveredPrinterFilter discoveredPrinterFilter)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return new UsbUtils().EnumeratePrinters(discoveredPrinterFilter);
            }
            else
            {
                throw new ConnectionException($"Unsupported OS '{RuntimeInformation.OSDescription}'");
            }
        }

        private static bool PrinterIsOnUsbPort(DiscoveredPrinterDriver discoPrinter)
        {
            // Only the first port is checked, case-insensitively. An empty port list throws here.
            return discoPrinter.PortNames[0].ToLower().Contains("usb");
        }

        private static DiscoveredPrinterDriver CreateDiscoveredPrinterDriver(string printer)
        {
            // For "&&&DRIVERNAME:D&&&PORTNAMES:USB001&&&PRINTERNAME:P", the driver starts at 14
            // and the port tag at 15, giving "D". Ports run from 28 to 34 ("USB001"), and the name
            // is "P".
            int driverNameIndex = printer.IndexOf(DRIVER_NAME_TAG) + DRIVER_NAME_TAG.Length;
            int portNameIndex = printer.IndexOf(PORT_NAME_TAG);
            int portNameIndexAdvanced = portNameIndex + PORT_NAME_TAG.Length;
            int printerNameIndex = printer.IndexOf(PRINTER_NAME_TAG);
            int printerNameIndexAdvanced = printerNameIndex + PRINTER_NAME_TAG.Length;

            string driverNameResult = printer.Substring(driverNameIndex, portNameIndex - driverNameIndex);
            string portNameResult = printer.Substring(portNameIndexAdvanced, printerNameIndex - portNameIndexAdvanced);
            string printerNameResult = printer.Substring(printerNameIndexAdvanced);

            // RemoveEmptyEntries drops blanks, so trailing or doubled commas do not produce empty
            // port names.
            List<string> portNames = portNameResult.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();

            return new DiscoveredPrinterDriver(printerNameResult, driverNameResult, portNames);
        }
    }
}
