using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Printer.Internal
{
    /// <summary>
    /// Fills a template, a ZPL format whose fields are ^FN fields, with the values of each label, and
    /// writes the filled labels to a stream and, when a connection string is given, to the printer.
    /// </summary>
    internal static class TemplateFiller
    {
        /// <summary>
        /// A field: ^FNn, its optional "name", and its own ^FD data (a default) up to the ^FS.
        /// </summary>
        private static readonly Regex FIELD = new Regex(@"\^FN(\d+)(?:""([^""]*)"")?(?:\^FD(.*?)(?=\^FS))?", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// The ^DF command that would store the format on the printer instead of printing it.
        /// </summary>
        private static readonly Regex STORE_FORMAT = new Regex(@"\^DF[^\^~]*", RegexOptions.IgnoreCase);

        public static string ReadTemplate(string templateFile)
        {
            if (templateFile == null)
            {
                throw new ArgumentException("Must specify a template file.");
            }
            return File.ReadAllText(templateFile);
        }

        /// <summary>
        /// One label: each field takes the value named by its number or its name, else keeps its own
        /// data (empty when it has none); a quantity, when known, goes in a ^PQ before the last ^XZ.
        /// </summary>
        public static string Fill(string template, IDictionary<string, string> values, string quantity)
        {
            string label = FIELD.Replace(STORE_FORMAT.Replace(template, ""), m =>
            {
                string value;
                if (!values.TryGetValue(m.Groups[1].Value, out value) && !(m.Groups[2].Success && values.TryGetValue(m.Groups[2].Value, out value)))
                {
                    value = m.Groups[3].Value;
                }
                return "^FD" + value;
            });
            int end = label.LastIndexOf("^XZ", StringComparison.OrdinalIgnoreCase);
            if (quantity != null && end >= 0)
            {
                label = label.Insert(end, "^PQ" + ParseQuantity(quantity));
            }
            return label;
        }

        private static int ParseQuantity(string quantity)
        {
            int n;
            if (!int.TryParse(quantity, out n) || n < 1)
            {
                throw new ArgumentException(string.Format("Quantity must be a positive number, not '{0}'.", quantity));
            }
            return n;
        }

        /// <summary>
        /// Sends the labels to the printer (when conn is not null), then writes them to the output.
        /// </summary>
        public static void Print(string conn, List<string> labels, Stream output, bool verbose)
        {
            if (conn != null)
            {
                VerbosePrint(verbose, string.Format("Connecting to {0}", conn));
                PrinterUtil.WithConnection(conn, (Connection c) =>
                {
                    for (int i = 0; i < labels.Count; i++)
                    {
                        VerbosePrint(verbose, string.Format("Sending label {0} of {1}", i + 1, labels.Count));
                        c.Write(Encoding.UTF8.GetBytes(labels[i]));
                    }
                    VerbosePrint(verbose, "Closing the connection");
                });
            }
            byte[] data = Encoding.UTF8.GetBytes(string.Concat(labels));
            output.Write(data, 0, data.Length);
            output.Flush();
        }

        public static void VerbosePrint(bool verbose, string message)
        {
            if (verbose)
            {
                Console.WriteLine(message);
            }
        }
    }
}
