using System.Text;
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
            byte[] answer = c.SendAndWaitForResponse(Encoding.UTF8.GetBytes($"! U1 getvar \"{setting}\"{StringUtilities.CRLF}"));
            return StringUtilities.StripQuotes(Encoding.UTF8.GetString(answer ?? new byte[0]).Trim());
        }

        public static void SET(string setting, string value, Connection c)
        {
            c.Write(Encoding.UTF8.GetBytes($"! U1 setvar \"{setting}\" \"{value}\"{StringUtilities.CRLF}"));
        }
    }
}
