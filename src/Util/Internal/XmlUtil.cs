/*
 * Turns an XML node into indented text.
 */
using System.IO;
using System.Xml;

namespace Zebra.Sdk.Util.Internal
{
    public static class XmlUtil
    {
        /// <summary>
        /// The node as indented XML text, without an XML declaration.
        /// </summary>
        public static string XmlToString(XmlNode node)
        {
            StringWriter text = new StringWriter();
            // Fragment conformance lets the writer accept a node that is not a whole document,
            // such as a single element.
            XmlWriterSettings settings = new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment };
            // The writer is disposed before the text is read, so its buffered output has reached
            // the StringWriter.
            using (XmlWriter writer = XmlWriter.Create(text, settings))
            {
                node.WriteTo(writer);
            }
            return text.ToString();
        }
    }
}
