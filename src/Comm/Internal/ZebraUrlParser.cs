using System;
using System.Collections.Generic;

namespace Zebra.Sdk.Comm.Internal
{
    /// <summary>
    /// Reads the query variables of a URL.
    /// </summary>
    public class ZebraUrlParser
    {
        /// <summary>
        /// The name=value pairs after the '?' of the url (up to any '#'), unescaped; a name without '='
        /// has an empty value, and a later pair of the same name wins.
        /// </summary>
        public Dictionary<string, string> GetVariables(string url)
        {
            Dictionary<string, string> variables = new Dictionary<string, string>();
            int query = url.IndexOf('?');
            if (query < 0)
            {
                return variables;
            }
            string text = url.Substring(query + 1);
            int fragment = text.IndexOf('#');
            if (fragment >= 0)
            {
                text = text.Substring(0, fragment);
            }
            foreach (string pair in text.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                string name = equals < 0 ? pair : pair.Substring(0, equals);
                string value = equals < 0 ? "" : pair.Substring(equals + 1);
                variables[Unescape(name)] = Unescape(value);
            }
            return variables;
        }

        private static string Unescape(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }
    }
}
