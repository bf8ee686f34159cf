using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Zebra.Sdk.Comm.Usb.Driver
{
    /// <summary>
    /// Printers installed in the Windows printing system, reached through the spooler (Windows only):
    /// raw jobs go in with WritePrinter, answers come back with ReadPrinter.
    /// </summary>
    class UsbDeviceDriver : IDisposable
    {
        private const int PRINTER_ENUM_LOCAL = 0x02;
        private const int PRINTER_ENUM_CONNECTIONS = 0x04;

        /// <summary>
        /// Driver name parts that mark a printer as this maker's.
        /// </summary>
        private static readonly string[] driverMarks = { "zdesigner", "zebra" };

        private readonly Dictionary<string, IntPtr> handles = new Dictionary<string, IntPtr>();

        public UsbDeviceDriver()
        {
        }

        /// <summary>
        /// One entry per installed printer whose driver is this maker's, in the form
        /// "&amp;&amp;&amp;DRIVERNAME:driver&amp;&amp;&amp;PORTNAMES:port[,port...]&amp;&amp;&amp;PRINTERNAME:name".
        /// </summary>
        public static List<string> GetZebraPrintersWithDriverAndPortNames()
        {
            List<string> printers = new List<string>();
            int flags = PRINTER_ENUM_LOCAL | PRINTER_ENUM_CONNECTIONS;
            EnumPrinters(flags, null, 2, IntPtr.Zero, 0, out int needed, out int returned);
            if (needed == 0)
            {
                return printers;
            }

            IntPtr buffer = Marshal.AllocHGlobal(needed);
            try
            {
                if (!EnumPrinters(flags, null, 2, buffer, needed, out needed, out returned))
                {
                    throw new ConnectionException(new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error()).Message);
                }

                int size = Marshal.SizeOf(typeof(PRINTER_INFO_2));
                for (int i = 0; i < returned; i++)
                {
                    PRINTER_INFO_2 info = (PRINTER_INFO_2)Marshal.PtrToStructure(IntPtr.Add(buffer, i * size), typeof(PRINTER_INFO_2));
                    string driver = (info.pDriverName ?? string.Empty).ToLower();
                    if (Array.Exists(driverMarks, mark => driver.Contains(mark)))
                    {
                        printers.Add(string.Format("&&&DRIVERNAME:{0}&&&PORTNAMES:{1}&&&PRINTERNAME:{2}", info.pDriverName, info.pPortName, info.pPrinterName));
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }

            return printers;
        }

        /// <summary>
        /// Opens the named printer; true when it is open (also when it already was).
        /// </summary>
        public bool OpenPrinter(string printerName)
        {
            if (handles.ContainsKey(printerName))
            {
                return true;
            }

            if (!OpenPrinter(printerName, out IntPtr handle, IntPtr.Zero))
            {
                return false;
            }

            handles[printerName] = handle;
            return true;
        }

        /// <summary>
        /// Closes the named printer; false when it was not open or Windows refuses.
        /// </summary>
        public bool ClosePrinter(string printerName)
        {
            if (!handles.TryGetValue(printerName, out IntPtr handle))
            {
                return false;
            }

            handles.Remove(printerName);
            return ClosePrinter(handle);
        }

        /// <summary>
        /// Sends the file's bytes as one raw job to the open printer; false when any step fails.
        /// </summary>
        public bool SendFileToPrinter(string printerName, string filePath)
        {
            if (!handles.TryGetValue(printerName, out IntPtr handle))
            {
                return false;
            }

            byte[] data = File.ReadAllBytes(filePath);
            DOC_INFO_1 docInfo = new DOC_INFO_1 { pDocName = Path.GetFileName(filePath), pDatatype = "RAW" };
            if (StartDocPrinter(handle, 1, docInfo) == 0)
            {
                return false;
            }

            bool written = false;
            if (StartPagePrinter(handle))
            {
                written = WritePrinter(handle, data, data.Length, out int count) && count == data.Length;
                written &= EndPagePrinter(handle);
            }

            return EndDocPrinter(handle) && written;
        }

        /// <summary>
        /// All the bytes the open printer has to give, read until nothing more comes; empty when there are none.
        /// </summary>
        public byte[] GetBinaryDataFromPrinter(string printerName)
        {
            using (MemoryStream received = new MemoryStream())
            {
                if (handles.TryGetValue(printerName, out IntPtr handle))
                {
                    byte[] buffer = new byte[4096];
                    while (ReadPrinter(handle, buffer, buffer.Length, out int count) && count > 0)
                    {
                        received.Write(buffer, 0, count);
                    }
                }

                return received.ToArray();
            }
        }

        public void Dispose()
        {
            foreach (IntPtr handle in handles.Values)
            {
                ClosePrinter(handle);
            }

            handles.Clear();
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct PRINTER_INFO_2
        {
            public string pServerName;
            public string pPrinterName;
            public string pShareName;
            public string pPortName;
            public string pDriverName;
            public string pComment;
            public string pLocation;
            public IntPtr pDevMode;
            public string pSepFile;
            public string pPrintProcessor;
            public string pDatatype;
            public string pParameters;
            public IntPtr pSecurityDescriptor;
            public uint Attributes;
            public uint Priority;
            public uint DefaultPriority;
            public uint StartTime;
            public uint UntilTime;
            public uint Status;
            public uint cJobs;
            public uint AveragePPM;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class DOC_INFO_1
        {
            public string pDocName;
            public string pOutputFile;
            public string pDatatype;
        }

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool EnumPrinters(int flags, string name, int level, IntPtr printerEnum, int bufferSize, out int needed, out int returned);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool OpenPrinter(string printerName, out IntPtr printer, IntPtr defaults);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr printer);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int StartDocPrinter(IntPtr printer, int level, [In] DOC_INFO_1 docInfo);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool StartPagePrinter(IntPtr printer);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool WritePrinter(IntPtr printer, byte[] buffer, int count, out int written);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndPagePrinter(IntPtr printer);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndDocPrinter(IntPtr printer);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool ReadPrinter(IntPtr printer, [Out] byte[] buffer, int count, out int read);
    }
}
