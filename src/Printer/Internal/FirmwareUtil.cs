using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Printer.Internal
{
    /// <summary>
    /// Firmware versions: the printer's, the one a firmware file carries, and whether they match.
    /// </summary>
    /// <remarks>
    /// A firmware file starts with the line "! FIRMWARE version", then holds the firmware's bytes,
    /// and ends with the line "! END FIRMWARE".
    /// </remarks>
    public static class FirmwareUtil
    {
        /// <summary>
        /// How much of the file's start is read to find its first line.
        /// </summary>
        private const int HEADER_LENGTH = 256;

        public static string GetFWVersionFromPrinterConnection(Connection c)
        {
            return SGD.GET("appl.name", c);
        }

        /// <summary>
        /// The version that the file's first line names, or an empty string when it names none.
        /// </summary>
        public static string ExtractFirmwareVersion(Stream firmwareFile)
        {
            byte[] header = new byte[HEADER_LENGTH];
            int count = firmwareFile.Read(header, 0, header.Length);
            string firstLine = Encoding.ASCII.GetString(header, 0, count).Split('\n')[0];
            Match version = Regex.Match(firstLine, @"^! FIRMWARE +(\S+)");
            return version.Success ? version.Groups[1].Value : string.Empty;
        }

        /// <summary>
        /// True when both name the same version (case and surrounding blanks aside); a version that
        /// is empty matches nothing.
        /// </summary>
        public static bool FirmwareVersionsMatch(string current, string candidate)
        {
            return !string.IsNullOrWhiteSpace(current) && !string.IsNullOrWhiteSpace(candidate)
                && string.Equals(current.Trim(), candidate.Trim(), System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
