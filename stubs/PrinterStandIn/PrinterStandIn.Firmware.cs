// Stand-in for a label printer, for runs and tests: firmware downloads.
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace PrinterStandIn
{
    public partial class PrinterStandIn
    {
        private static readonly byte[] FirmwareEnd = Encoding.ASCII.GetBytes("\n! END FIRMWARE");

        /// <summary>
        /// A firmware file: a line "! FIRMWARE version", the firmware's bytes, a line "! END FIRMWARE".
        /// Once it has all come, the printer takes the version as its appl.name and restarts, pausing
        /// for the milliseconds of the setting standin.restart_pause_ms.
        /// </summary>
        [Command("! FIRMWARE ")]
        private int Firmware(Client client, byte[] buffer, int start, int count)
        {
            int end = IndexOfFirmwareEnd(buffer, start, count);
            if (end < 0)
            {
                return NeedMore;
            }
            int used = end + FirmwareEnd.Length - start;
            while (used < count && (buffer[start + used] == '\r' || buffer[start + used] == '\n'))
            {
                used++;
            }
            string firstLine = Encoding.ASCII.GetString(buffer, start, Array.IndexOf(buffer, (byte)'\n', start, count) - start);
            string version = Regex.Match(firstLine, @"^! FIRMWARE +(\S*)", RegexOptions.IgnoreCase).Groups[1].Value;
            if (version != "")
            {
                Settings["appl.name"] = version;
            }
            Note(client, $"firmware {version} received ({used} bytes), restarting");
            Restart(RestartPause);
            return used;
        }

        /// <summary>The index where the end line of a firmware file starts in buffer[start..start+count), or -1.</summary>
        private static int IndexOfFirmwareEnd(byte[] buffer, int start, int count)
        {
            for (int i = start; i <= start + count - FirmwareEnd.Length; i++)
            {
                int j = 0;
                while (j < FirmwareEnd.Length && buffer[i + j] == FirmwareEnd[j])
                {
                    j++;
                }
                if (j == FirmwareEnd.Length)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
