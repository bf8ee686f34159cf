// Stand-in for a label printer, for runs and tests: labels (^XA ... ^XZ), printed once per ^PQ quantity.
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace PrinterStandIn
{
    public partial class PrinterStandIn
    {
        private static readonly Regex LabelQuantity = new Regex(@"\^PQ\s*(\d+)", RegexOptions.IgnoreCase);

        /// <summary>Downloads of a graphic or a font (other handlers' work) and ^DF, which stores a format instead of printing it.</summary>
        private static readonly Regex NotPrinted = new Regex(@"~D[GYTUSB]|\^DF", RegexOptions.IgnoreCase);

        /// <summary>
        /// A label format, ^XA ... ^XZ: logged as a printed label once per quantity (the last ^PQ, 1 when none).
        /// A format that holds a download or a ^DF prints nothing and is left to the other handlers.
        /// </summary>
        [Command("^XA")]
        private int Label(Client client, byte[] buffer, int start, int count)
        {
            string text = Encoding.GetEncoding("ISO-8859-1").GetString(buffer, start, count);
            int end = text.IndexOf("^XZ", StringComparison.OrdinalIgnoreCase);
            if (end < 0)
            {
                return NeedMore;
            }
            string format = text.Substring(0, end);
            if (NotPrinted.IsMatch(format))
            {
                return NotMine;
            }
            MatchCollection quantities = LabelQuantity.Matches(format);
            int quantity = 1;
            if (quantities.Count > 0 && int.TryParse(quantities[quantities.Count - 1].Groups[1].Value, out int given) && given > 1)
            {
                quantity = given;
            }
            for (int i = 1; i <= quantity; i++)
            {
                Note(client, $"printed label, copy {i} of {quantity}");
            }
            end += 3;
            while (end < count && (text[end] == '\r' || text[end] == '\n'))
            {
                end++;
            }
            return end;
        }
    }
}
