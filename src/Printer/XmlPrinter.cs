using System.Collections.Generic;
using System.IO;
using System.Xml;
using Zebra.Sdk.Printer.Internal;

namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// Prints XML label data with a template: &lt;labels _QUANTITY=".."&gt;&lt;label _QUANTITY=".."&gt;
    /// &lt;variable name=".."&gt;value&lt;/variable&gt;&lt;/label&gt;&lt;/labels&gt;, each variable naming its
    /// ^FN field by number or by the name the template gives it. A label's _QUANTITY comes first, then
    /// the one of &lt;labels&gt;, then the quantity given. _FORMAT is not read: the template is the file given.
    /// </summary>
    public static class XmlPrinter
    {
        /// <summary>
        /// Fills the template with each label of the source, sends the labels to the printer on conn and
        /// writes them to the output; quantity (null: none) is the default number of each label.
        /// </summary>
        public static void Print(string conn, Stream source, string templateFile, string quantity, Stream output, bool verbose)
        {
            TemplateFiller.VerbosePrint(verbose, string.Format("Reading the template {0}", templateFile));
            string template = TemplateFiller.ReadTemplate(templateFile);
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(source);
            }
            catch (XmlException e)
            {
                throw new XmlException("The XML data is not well formed: " + e.Message, e);
            }
            XmlElement root = doc.DocumentElement;
            if (root.Name != "labels")
            {
                throw new XmlException("The XML data has no <labels> element.");
            }
            quantity = QuantityOf(root, quantity);
            List<string> labels = new List<string>();
            foreach (XmlElement label in root.SelectNodes("label"))
            {
                Dictionary<string, string> values = new Dictionary<string, string>();
                foreach (XmlElement variable in label.SelectNodes("variable"))
                {
                    values[variable.GetAttribute("name")] = variable.InnerText;
                }
                labels.Add(TemplateFiller.Fill(template, values, QuantityOf(label, quantity)));
            }
            TemplateFiller.VerbosePrint(verbose, string.Format("Filled {0} labels", labels.Count));
            TemplateFiller.Print(conn, labels, output, verbose);
        }

        /// <summary>
        /// Fills the template with each label of the source and writes the labels to the output.
        /// </summary>
        public static void Print(Stream source, string templateFile, string quantity, Stream output)
        {
            Print(null, source, templateFile, quantity, output, false);
        }

        private static string QuantityOf(XmlElement e, string otherwise)
        {
            return e.HasAttribute("_QUANTITY") ? e.GetAttribute("_QUANTITY") : otherwise;
        }
    }
}
