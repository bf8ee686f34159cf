/*
 * String helpers for Bluetooth. They normalize a MAC string to colon-separated upper case, parse
 * one into a 64-bit integer, judge from the OS description whether the host is Windows 10 or
 * later, and detect Bluetooth connection-string prefixes.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Zebra.Sdk.Comm.Internal
{
    class BluetoothHelper
    {
        private static readonly int WINDOWS_10_MAJOR_VERSION = 10;

        public String FormatMacAddress(String initialMacAddress)
        {
            if (initialMacAddress == null)
            {
                return null;
            }

            initialMacAddress = initialMacAddress.Trim();
            StringBuilder buffer = new StringBuilder();
            // Only a trimmed 12-character input is split into pairs, so "a1b2c3d4e5f6" becomes
            // "A1:B2:C3:D4:E5:F6". Any other length is only upper-cased.
            if (initialMacAddress.Length == 12)
            {
                // Transform pattern 'AABBCCDDEEFF' to 'AA:BB:CC:DD:EE:FF'
                buffer.Append(initialMacAddress.Substring(0, 2));
                buffer.Append(":");
                buffer.Append(initialMacAddress.Substring(2, 2));
                buffer.Append(":");
                buffer.Append(initialMacAddress.Substring(4, 2));
                buffer.Append(":");
                buffer.Append(initialMacAddress.Substring(6, 2));
                buffer.Append(":");
                buffer.Append(initialMacAddress.Substring(8, 2));
                buffer.Append(":");
                buffer.Append(initialMacAddress.Substring(10, 2));
            }
            else
            {
                buffer.Append(initialMacAddress);
            }
            return buffer.ToString().ToUpper();
        }

        public UInt64 ConvertMacAddressToUlong(String macAddress)
        {
            String macAddressWithoutColons = macAddress.Replace(":", "");
            // Parsed as hex, so "00:11:22:33:44:55" gives 0x001122334455. Null input throws at
            // Replace, and non-hex text throws FormatException.
            return Convert.ToUInt64(macAddressWithoutColons, 16);
        }

        public Boolean IsWindows10()
        {
            Boolean windows10 = false;

            // See if this is a known Win10 OS description.
            Regex majorVersionFromDescriptionRegex = new Regex(@"(\d+)");
            MatchCollection matches = majorVersionFromDescriptionRegex.Matches(RuntimeInformation.OSDescription);
            if (matches.Count > 0)
            {
                // Uses the first run of digits anywhere in the description, so "Microsoft Windows
                // 10.0.1" gives 10 and true. A description with no digits gives false, and a digit
                // run too large for Int32 throws OverflowException.
                windows10 = Convert.ToInt32(matches[0].Value) >= WINDOWS_10_MAJOR_VERSION;
            }

            return windows10;
        }

        public Boolean IsBluetoothConnectionString(String descriptionString)
        {
            // Matches anywhere in the string and ignores case, so "bt:..." counts, as does text
            // with "BT_STATUS:" in the middle.
            return Regex.IsMatch(descriptionString, "(BT_MULTI:|BT:|BT_STATUS:)", RegexOptions.IgnoreCase);
        }
    }
}
