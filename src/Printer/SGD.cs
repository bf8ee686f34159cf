using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// Gets and sets printer settings with SGD commands over an open connection.
    /// </summary>
    public static class SGD
    {
        /// <summary>
        /// Returns the setting's value without its quotes, or an empty string when the printer does
        /// not answer.
        /// </summary>
        public static string GET(string setting, Connection c)
        {
            byte[] answer = c.SendAndWaitForResponse(Encoding.UTF8.GetBytes(Line("getvar", setting)));
            return StringUtilities.StripQuotes(Encoding.UTF8.GetString(answer ?? new byte[0]).Trim());
        }

        /// <summary>
        /// The values of the settings, asked for in one write of getvar lines.
        /// </summary>
        internal static string[] GET(string[] settings, Connection c)
        {
            string request = string.Concat(settings.Select(s => Line("getvar", s)));
            string answer = Encoding.UTF8.GetString(c.SendAndWaitForResponse(Encoding.UTF8.GetBytes(request)) ?? new byte[0]);
            string[] values = Regex.Matches(answer, "\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
            if (values.Length != settings.Length)
            {
                throw new ConnectionException($"The printer answered {values.Length} of {settings.Length} settings");
            }
            return values;
        }

        public static void SET(string setting, string value, Connection c)
        {
            c.Write(Encoding.UTF8.GetBytes(Line("setvar", setting, value)));
        }

        /// <summary>
        /// Has the printer do the action the setting names, with the value; waits for no answer.
        /// </summary>
        internal static void DO(string setting, string value, Connection c)
        {
            c.Write(Encoding.UTF8.GetBytes(Line("do", setting, value)));
        }

        /// <summary>
        /// The SGD command line: ! U1 verb "setting" ["value"], ending in CRLF.
        /// </summary>
        internal static string Line(string verb, string setting, string value = null)
        {
            return $"! U1 {verb} \"{setting}\"" + (value != null ? $" \"{value}\"" : "") + StringUtilities.CRLF;
        }
    }
}
