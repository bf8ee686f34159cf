// Stand-in for a label printer, for runs and tests: the ZPL download of a graphic (~DG).
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace PrinterStandIn
{
    public partial class PrinterStandIn
    {
        private static readonly Regex DownloadGraphicHeader = new Regex(@"^~DG([^,]+),(\d+),(\d+),", RegexOptions.IgnoreCase);

        /// <summary>
        /// ~DGd:name.GRF,total,rowBytes,hex: stores the total bytes, given as hex digits, in the file store
        /// under the name.
        /// </summary>
        [Command("~DG")]
        private int DownloadGraphic(Client client, byte[] buffer, int start, int count)
        {
            string text = Encoding.ASCII.GetString(buffer, start, count);
            Match match = DownloadGraphicHeader.Match(text);
            if (!match.Success)
            {
                return text.Split(',').Length > 3 ? NotMine : NeedMore;
            }
            string name = match.Groups[1].Value.ToUpperInvariant();
            int total = int.Parse(match.Groups[2].Value);
            int digits = 0;
            // This stub reads the data only as hex digits, two per byte. A ZPL printer also
            // accepts ~DG data in compressed forms, which this stub reports as not done.
            while (digits < 2 * total && match.Length + digits < count && Uri.IsHexDigit(text[match.Length + digits]))
            {
                digits++;
            }
            if (digits < 2 * total)
            {
                if (match.Length + digits == count)
                {
                    return NeedMore;
                }
                Note(client, $"not done: the data of {name} is not {total} bytes of hex");
                return match.Length + digits;
            }
            byte[] data = new byte[total];
            for (int i = 0; i < total; i++)
            {
                data[i] = Convert.ToByte(text.Substring(match.Length + 2 * i, 2), 16);
            }
            StoreFile(name, data);
            Note(client, $"stored {name}, {total} bytes, {match.Groups[3].Value} a row");
            return match.Length + 2 * total;
        }
    }
}
