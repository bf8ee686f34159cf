using System.Collections.Generic;
using System.IO;
using System.Text;
using Zebra.Sdk.Printer.Internal;

namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// Prints CSV data with a template: each line is one label, whose values fill ^FN1, ^FN2, ... in
    /// order. A value may be quoted ("a, b"; "" is a quote in it). Blank lines are passed over.
    /// </summary>
    public static class CsvPrinter
    {
        /// <summary>
        /// Fills the template with each line of the source, sends the labels to the printer on conn and
        /// writes them to the output; quantity (null: none) is the number of each label.
        /// </summary>
        public static void Print(string conn, Stream source, string templateFile, string quantity, Stream output, bool verbose)
        {
            TemplateFiller.VerbosePrint(verbose, string.Format("Reading the template {0}", templateFile));
            string template = TemplateFiller.ReadTemplate(templateFile);
            List<string> labels = new List<string>();
            using (StreamReader reader = new StreamReader(source, Encoding.UTF8, true, 4096, true))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim().Length == 0)
                    {
                        continue;
                    }
                    Dictionary<string, string> values = new Dictionary<string, string>();
                    List<string> fields = SplitLine(line);
                    for (int i = 0; i < fields.Count; i++)
                    {
                        values[(i + 1).ToString()] = fields[i];
                    }
                    labels.Add(TemplateFiller.Fill(template, values, quantity));
                }
            }
            TemplateFiller.VerbosePrint(verbose, string.Format("Filled {0} labels", labels.Count));
            TemplateFiller.Print(conn, labels, output, verbose);
        }

        /// <summary>
        /// Fills the template with each line of the source and writes the labels to the output.
        /// </summary>
        public static void Print(Stream source, string templateFile, string quantity, Stream output)
        {
            Print(null, source, templateFile, quantity, output, false);
        }

        private static List<string> SplitLine(string line)
        {
            List<string> fields = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted && c == '"' && i + 1 < line.Length && line[i + 1] == '"')
                {
                    field.Append(c);
                    i++;
                }
                else if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (c == ',' && !quoted)
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else
                {
                    field.Append(c);
                }
            }
            fields.Add(field.ToString());
            return fields;
        }
    }
}
