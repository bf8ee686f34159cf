namespace Zebra.Sdk.Util.Internal
{
    public static class StringUtilities
    {
        public static string CRLF = "\r\n";

        /// <summary>
        /// Removes one pair of double quotes around the text, if it has them.
        /// </summary>
        public static string StripQuotes(string s)
        {
            if (s != null && s.Length >= 2 && s.StartsWith("\"") && s.EndsWith("\""))
            {
                return s.Substring(1, s.Length - 2);
            }
            return s;
        }
    }
}
