/*
 * Enumerates attached USB printers, keeps those identified as Zebra devices, and builds attribute
 * maps for a device from its symbolic name and its key:value; device ID string. LoadDeviceIdMap
 * first fills SERIAL_NUMBER, ADDRESS, pid and vid from the symbolic name. It then sets MFG, MODEL,
 * CMD and SERIAL_NUMBER from the device ID read off the opened device, and for ZMotif printers
 * replaces the serial with a decoded form. The Connection overload can further replace the serial
 * with the printer's device.unique_id. EnumeratePrinters filters by vendor ID, product exclusion
 * list and manufacturer name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Zebra.Sdk.Comm.Usb.Direct;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Printer.Discovery;

namespace Zebra.Sdk.Comm.Internal
{
    class UsbUtils
    {
        /// <summary>
        /// Compared against the value parsed from the map's "vid" entry; devices carrying it skip
        /// the manufacturer-name check.
        /// </summary>
        private const int ZEBRA_USB_VID = 0x0a5f;
        
        // 0xF6, 0x5C, 0x50
        static private List<int> ZEBRA_PID_EXCLUSION_LIST = new List<int>() { 246, 92, 80};

        /// <summary>
        /// Lowercase CMD values that mark a card printer; IsCardPrinterCmdId lowercases before
        /// comparing.
        /// </summary>
        private static readonly List<String> cardCommandIdValues = new List<string>() { "zmotif" };
        public List<DiscoveredUsbPrinter> EnumeratePrinters()
        {
            // Passes null, which the overload replaces with a filter that accepts every printer
            // passing the Zebra checks.
            return EnumeratePrinters(null);
        }

        public List<DiscoveredUsbPrinter> EnumeratePrinters(DiscoveredPrinterFilter deviceFilter)
        {
            try
            {
                if (deviceFilter == null)
                {
                    // DeviceFilterImpl accepts every printer, so only the vendor, product and
                    // manufacturer checks apply.
                    deviceFilter = new DeviceFilterImpl();
                }

                List<DiscoveredUsbPrinter> discoveredPrinters = new List<DiscoveredUsbPrinter>();
                List<String> enumeratedPrinters = UsbDevice.EnumeratePrinters();

                if (enumeratedPrinters.Count > 0)
                {
                    foreach (String currDevice in enumeratedPrinters)
                    {
                        DiscoveredUsbPrinter discoveredPrinter = GetDiscoveredPrinter(currDevice);
                        // Each device is judged on its own, and a rejected device does not stop
                        // the rest; a parse exception from any device ends the whole enumeration.
                        LoadZebraPrintersIntoArray(ref discoveredPrinters, discoveredPrinter, deviceFilter);
                    }
                }

                return discoveredPrinters;
            }
            catch (ArgumentException ex)
            {
                // These four exception types, e.g. a FormatException from a non-hex vid or pid,
                // reach the caller as ConnectionException with the original as inner exception;
                // any other type propagates unchanged.
                throw new ConnectionException(ex.Message, ex);
            }
            catch (FormatException ex)
            {
                throw new ConnectionException(ex.Message, ex);
            }
            catch (OutOfMemoryException ex)
            {
                throw new ConnectionException(ex.Message, ex);
            }
            catch (TimeoutException ex)
            {
                throw new ConnectionException(ex.Message, ex);
            }
        }

        protected DiscoveredUsbPrinter GetDiscoveredPrinter(String symbolicName)
        {
            // Wraps the symbolic name; the attribute map used for filtering comes from
            // DiscoveredUsbPrinter.DiscoveryDataMap.
            return new DiscoveredUsbPrinter(symbolicName);
        }

        protected void LoadZebraPrintersIntoArray(
            ref List<DiscoveredUsbPrinter> discoPrinters,
            DiscoveredUsbPrinter discoPrinter,
            DiscoveredPrinterFilter deviceFilter)
        {
            Dictionary<String, String> map = discoPrinter.DiscoveryDataMap;
            // A device is accepted in two ways: by a Zebra vendor ID whose product ID is not on
            // the exclusion list, or, for any other vendor ID, by one of four manufacturer names.
            // A Zebra vendor ID with an excluded product ID is rejected outright, because the else
            // branch is then not reached.
            if (GetVendorId(map) == ZEBRA_USB_VID)
            {
                if (!ZEBRA_PID_EXCLUSION_LIST.Contains(GetProductId(map)))
                {
                    // The null check matters only for direct callers; EnumeratePrinters in this
                    // file always passes a filter.
                    if (deviceFilter != null && deviceFilter.ShouldAddPrinter(discoPrinter))
                    {
                        discoPrinters.Add(discoPrinter);
                    }
                }
            }
            else if (map.ContainsKey("MFG"))
            {
                // Trimmed and lowercased, so " Zebra " and "ZEBRA" both match "zebra", while other
                // names such as "Zebra Inc" do not.
                string manufacturer = map["MFG"].Trim().ToLower();
                if (manufacturer == "zebra" ||
                    manufacturer == "zebra technologies" ||
                    manufacturer == "zebra card printer" ||
                    manufacturer == "zebra digital card printer")
                {
                    if (deviceFilter != null && deviceFilter.ShouldAddPrinter(discoPrinter))
                    {
                        discoPrinters.Add(discoPrinter);
                    }
                }
            }
        }
        /// <summary>
        /// Reads the "vid" entry as hexadecimal, e.g. "0a5f" gives 0x0a5f; a missing or empty entry
        /// gives 0, and a non-hex value throws FormatException.
        /// </summary>
        private int GetVendorId(Dictionary<String, String> map)
        {
            int intValue = 0;
            if (map.ContainsKey("vid"))
            {
                String value = map["vid"];
                if (!String.IsNullOrEmpty(value))
                {
                    intValue = int.Parse(value, NumberStyles.HexNumber);
                }
            }

            return intValue;
        }

        /// <summary>
        /// Same as GetVendorId for the "pid" entry; gives 0 when the entry is absent or empty.
        /// </summary>
        private int GetProductId(Dictionary<String, String> map)
        {
            int intValue = 0;
            if (map.ContainsKey("pid"))
            {
                String value = map["pid"];
                if (!String.IsNullOrEmpty(value))
                {
                    intValue = int.Parse(value, NumberStyles.HexNumber);
                }
            }

            return intValue;
        }
        /// <summary>
        /// Builds an attribute map for one device: symbolic-name attributes first, then those
        /// parsed from the device ID string, which win on duplicate keys. When usbDevice is null, a
        /// temporary UsbDevice is opened and disposed here; a supplied device is opened and left
        /// for the caller to dispose.
        /// </summary>
        public Dictionary<String, String> LoadDeviceIdMap(String symbolicName, UsbDevice usbDevice = null)
        {
            Dictionary<String, String> connectionAttributes = new Dictionary<String, String>();
            // SERIAL_NUMBER is always present after this step, which the ZMotif decode below
            // depends on.
            AddSymbolicNameAttributesToMap(symbolicName, ref connectionAttributes);

            String usbDeviceIdString = string.Empty;
            try
            {
                if (usbDevice == null)
                {
                    using (UsbDevice deviceToDispose = new UsbDevice(symbolicName))
                    {
                        deviceToDispose.Open();
                        usbDeviceIdString = deviceToDispose.GetDeviceIdString();
                    }
                }
                else
                {
                    usbDevice.Open();
                    usbDeviceIdString = usbDevice.GetDeviceIdString();
                }
            }
            catch (Exception)
            {
            }

            // If opening or reading failed, the ID string is still empty and adds nothing, so the
            // map holds only symbolic-name attributes.
            AddDeviceIdAttributesToMap(usbDeviceIdString, ref connectionAttributes);

            if (IsZMotifPrinter(connectionAttributes))
            {
                // Replaces the serial with its decoded form; a value that cannot be decoded comes
                // back unchanged.
                connectionAttributes["SERIAL_NUMBER"] = DecodeZmotifSerialNumber(connectionAttributes["SERIAL_NUMBER"]);
            }

            return (connectionAttributes);
        }

        public Dictionary<String, String> LoadDeviceIdMap(String symbolicName, Connection connection)
        {
            // The cast picks the UsbDevice overload, which opens its own temporary device.
            Dictionary<String, String> connectionAttributes = LoadDeviceIdMap(symbolicName, (UsbDevice)null);
            // Card printers keep the serial from the device ID and symbolic name. For other
            // printers, a non-empty device.unique_id read over the connection replaces it, and a
            // ConnectionException from that read leaves the map unchanged.
            if (!IsCardPrinter(connectionAttributes))
            {
                try
                {
                    String connectionPrinterSerialNumber = SGD.GET("device.unique_id", connection);
                    if (!String.IsNullOrEmpty(connectionPrinterSerialNumber))
                    {
                        connectionAttributes["SERIAL_NUMBER"] = connectionPrinterSerialNumber;
                    }
                }
                catch (ConnectionException e)
                {
                }
            }

            return (connectionAttributes);
        }

        /// <summary>
        /// True only when MFG is present and either contains "card" in any case or CMD is a card
        /// command ID such as "zmotif". A CMD match without MFG does not count, and any exception
        /// gives false.
        /// </summary>
        public bool IsCardPrinter(Dictionary<String, String> connectionAttributes)
        {
            bool isCardPrinter = false;
            try
            {
                string cmd = "";
                if (connectionAttributes.ContainsKey("CMD"))
                {
                    cmd = connectionAttributes["CMD"];
                }

                if (connectionAttributes.ContainsKey("MFG"))
                {
                    if (connectionAttributes["MFG"].ToLower().Contains("card")
                        || IsCardPrinterCmdId(cmd))
                    {
                        isCardPrinter = true;
                    }
                }
            }
            catch { }

            return isCardPrinter;
        }

        private bool IsCardPrinterCmdId(string cmd)
        {
            bool isCardPrinterCmd = false;
            if (!String.IsNullOrEmpty(cmd) && cardCommandIdValues.Contains(cmd.ToLower()))
            {
                isCardPrinterCmd = true;
            }
            return isCardPrinterCmd;
        }

        /// <summary>
        /// Narrower than IsCardPrinter: MFG must be exactly "zebra digital card printer" after
        /// trimming and lowercasing, or CMD must equal "zmotif" ignoring case; MFG must be present
        /// either way.
        /// </summary>
        public bool IsZMotifPrinter(Dictionary<String, String> connectionAttributes)
        {
            bool ZMotifPrinter = false;
            string cmd = "";
            if (connectionAttributes.ContainsKey("CMD"))
            {
                cmd = connectionAttributes["CMD"];
            }

            if (connectionAttributes.ContainsKey("MFG"))
            {
                if (connectionAttributes["MFG"].ToLower().Trim().Equals("zebra digital card printer")
                    || cmd.Equals("zmotif", StringComparison.OrdinalIgnoreCase))
                {
                    ZMotifPrinter = true;
                }
            }

            return ZMotifPrinter;
        }

        /// <summary>
        /// Reads a numeric serial as bit fields of a 32-bit int: bits 31-25 part code, 24-19 year,
        /// 18-13 week, 12-0 sequence. The output is a three-character part prefix, a two-digit
        /// year, a two-digit week, a "0" and the sequence padded to four digits. E.g. 145285243 =
        /// (4&lt;&lt;25)|(21&lt;&lt;19)|(7&lt;&lt;13)|123 gives "10A"+"21"+"07"+"0"+"0123" =
        /// "10A21070123".
        /// </summary>
        public String DecodeZmotifSerialNumber(string serialNumber)
        {
            StringBuilder newSerialNumber = new StringBuilder();
            int serialNumberValue = 0;
            try
            {
                // A value that is not an int in invariant format, e.g. containing letters or above
                // 2147483647, is returned unchanged.
                serialNumberValue = int.Parse(serialNumber, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                return serialNumber;
            }
            StringBuilder bits = new StringBuilder();
            for (int i = 31; i >= 25; i--)  // Part number ID
            {
                // Each pass appends one bit, most significant first, so the string parsed as base
                // 2 below equals (value >> 25) & 0x7F.
                bits.Append(Convert.ToString((serialNumberValue >> i) & 1, 2));
            }
            int bitValue = Convert.ToInt32(bits.ToString(), 2);
            switch (bitValue)  // Part number ID
            {
                case 1:
                    newSerialNumber.Append("06A");
                    break;
                case 2:
                    newSerialNumber.Append("06C");
                    break;
                case 3:
                    newSerialNumber.Append("06J");
                    break;
                case 4:
                    newSerialNumber.Append("10A");
                    break;
                case 5:
                    newSerialNumber.Append("10C");
                    break;
                case 6:
                    newSerialNumber.Append("10J");
                    break;
                case 7:
                    newSerialNumber.Append("12A");
                    break;
                case 8:
                    newSerialNumber.Append("12C");
                    break;
                case 9:
                    newSerialNumber.Append("12J");
                    break;
                case 10:
                    newSerialNumber.Append("Z9J");
                    break;
                case 11:
                    newSerialNumber.Append("C1J");
                    break;
                case 12:
                    newSerialNumber.Append("C3J");
                    break;
                default:
                    // Codes 0 and 13-127 are unknown, so the original serial is returned without
                    // any decoding.
                    return serialNumber; // Part number not known
            }

            bits = new StringBuilder();
            for (int i = 24; i >= 19; i--)  // Year
            {
                bits.Append(Convert.ToString((serialNumberValue >> i) & 1, 2));
            }
            bitValue = Convert.ToInt32(bits.ToString(), 2);
            // Pads 0-9 to two digits; the 6-bit field reaches at most 63, which stays two digits.
            if (bitValue < 10)
            {
                newSerialNumber.Append("0");
            }
            newSerialNumber = newSerialNumber.Append(Convert.ToString(bitValue, System.Globalization.CultureInfo.CurrentCulture));

            bits = new StringBuilder();
            for (int i = 18; i >= 13; i--)  // Week
            {
                bits.Append(Convert.ToString((serialNumberValue >> i) & 1, 2));
            }
            bitValue = Convert.ToInt32(bits.ToString(), 2);
            if (bitValue < 10)
            {
                newSerialNumber.Append("0");
            }
            newSerialNumber = newSerialNumber.Append(Convert.ToString(bitValue, System.Globalization.CultureInfo.CurrentCulture));

            bits = new StringBuilder();
            for (int i = 12; i >= 0; i--) // Sequence
            {
                bits.Append(Convert.ToString((serialNumberValue >> i) & 1, 2));
            }
            bitValue = Convert.ToInt32(bits.ToString(), 2);
            // The sequence field is at most 8191, so padding to four digits after this fixed "0"
            // always yields five characters.
            newSerialNumber.Append("0");
            string serialSeq = Convert.ToString(bitValue, System.Globalization.CultureInfo.CurrentCulture);
            for (int i = serialSeq.Length; i < 4; i++)
            {
                newSerialNumber.Append("0");
            }
            newSerialNumber.Append(serialSeq);
            return newSerialNumber.ToString();
        }

        /// <summary>
        /// Uses Add, so it must run first on an empty map; a second call on the same map would
        /// throw on the duplicate key.
        /// </summary>
        private void AddSymbolicNameAttributesToMap(string symbolicName, ref Dictionary<String, String> map)
        {
            string serialNumber = GetSerialNumberFromSymbolicName(symbolicName);
            string productId = GetProductId(symbolicName);
            map.Add("SERIAL_NUMBER", serialNumber);
            map.Add("ADDRESS", symbolicName);
            map.Add("pid", productId);
            map.Add("vid", GetVendorId(symbolicName));
        }

        private String GetSerialNumberFromSymbolicName(String symbolicName)
        {
            String parsedSerialNumber = String.Empty;
            if (!String.IsNullOrEmpty(symbolicName) && symbolicName.Length > 8)
            {
                int startIndex = symbolicName.IndexOf("#", 8);
                int stopIndex = symbolicName.IndexOf("#", startIndex + 1);
                if (startIndex > -1 && stopIndex > 0)
                {
                    parsedSerialNumber = symbolicName.Substring(startIndex + 1, stopIndex - (startIndex + 1));
                }
            }

            return parsedSerialNumber;
        }

        private String GetProductId(String symbolicName)
        {
            String parsedProductId = String.Empty;
            if (!String.IsNullOrEmpty(symbolicName))
            {
                // Takes exactly four characters after the first lowercase "pid_", e.g. "pid_0100"
                // gives "0100"; with no "pid_" it returns an empty string.
                int startIndex = symbolicName.IndexOf("pid_");
                if (startIndex != -1)
                {
                    startIndex = startIndex + 4;
                    int stopIndex = startIndex + 4;
                    parsedProductId = symbolicName.Substring(startIndex, stopIndex - startIndex);
                }
            }

            return parsedProductId;
        }

        private String GetVendorId(String symbolicName)
        {
            String parsedVendorId = String.Empty;
            if (!String.IsNullOrEmpty(symbolicName))
            {
                // Same as GetProductId for "vid_", e.g. "vid_0a5f" gives "0a5f", which
                // GetVendorId(map) later parses as hex.
                int startIndex = symbolicName.IndexOf("vid_");
                if (startIndex != -1)
                {
                    startIndex = startIndex + 4;
                    int stopIndex = startIndex + 4;
                    parsedVendorId = symbolicName.Substring(startIndex, stopIndex - startIndex);
                }
            }

            return parsedVendorId;
        }
        /// <summary>
        /// Parses a device ID like "MFG:Zebra;CMD:ZPL;SN:XYZ;" by splitting entries on ';' and key
        /// from value on ':'. Long and short names share one map key: MANUFACTURER/MFG to MFG,
        /// MODEL/MDL to MODEL, COMMAND SET/CMD to CMD, SERIAL NUMBER/SN to SERIAL_NUMBER. A later
        /// entry overwrites an earlier one, and unknown keys are ignored.
        /// </summary>
        public void AddDeviceIdAttributesToMap(String deviceId, ref Dictionary<String, String> map)
        {
            String[] tokens = deviceId.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (String token in tokens)
            {
                String[] subTokens = token.Split(':');

                if (subTokens.Length > 1)
                {
                    // Keys are compared untrimmed and case-sensitively; only the value is trimmed,
                    // and any text after a second ':' is dropped.
                    String key = subTokens[0];

                    string value = subTokens[1].Trim();

                    switch (key)
                    {
                        case "MANUFACTURER":
                        case "MFG":
                            if (map.ContainsKey("MFG"))
                            {
                                map["MFG"] = value;
                            }
                            else
                            {
                                map.Add("MFG", value);
                            }
                            break;

                        case "MODEL":
                        case "MDL":
                            if (map.ContainsKey("MODEL"))
                            {
                                map["MODEL"] = value;
                            }
                            else
                            {
                                map.Add("MODEL", value);
                            }
                            break;

                        case "COMMAND SET":
                        case "CMD":
                            if (map.ContainsKey("CMD"))
                            {
                                map["CMD"] = value;
                            }
                            else
                            {
                                map.Add("CMD", value);
                            }
                            break;

                        case "SERIAL NUMBER":
                        case "SN":
                            if (map.ContainsKey("SERIAL_NUMBER"))
                            {
                                map["SERIAL_NUMBER"] = value;
                            }
                            else
                            {
                                map.Add("SERIAL_NUMBER", value);
                            }
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Accepts every printer; used when EnumeratePrinters gets a null filter.
        /// </summary>
        private class DeviceFilterImpl : DiscoveredPrinterFilter
        {
            public bool ShouldAddPrinter(DiscoveredPrinter discoveredPrinter)
            {
                return true;
            }
        }
    }
}
