using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using Zebra.Sdk.Printer.Discovery;

namespace Zebra.Sdk.CommandLine.Internal
{
    /// <summary>
    /// Prints the printers a discovery finds: each on a line as it is found, or all in one XML or JSON
    /// document when the discovery finishes.
    /// </summary>
    public class CommandLineDiscoHandler : DiscoveryHandler
    {
        private readonly bool outputXml;
        private readonly bool outputJson;
        private readonly List<DiscoveredPrinter> printers = new List<DiscoveredPrinter>();
        private volatile bool discoveryComplete;

        public CommandLineDiscoHandler(bool outputXml, bool outputJson)
        {
            this.outputXml = outputXml;
            this.outputJson = outputJson;
        }

        /// <summary>
        /// True once the discovery has finished or failed.
        /// </summary>
        public bool DiscoveryComplete
        {
            get { return discoveryComplete; }
        }

        /// <summary>
        /// Prints the printer's discovery data as one line of KEY=value pairs, or keeps it for the document.
        /// </summary>
        public void FoundPrinter(DiscoveredPrinter printer)
        {
            if (outputXml || outputJson)
            {
                printers.Add(printer);
            }
            else
            {
                Console.WriteLine(string.Join(", ", printer.DiscoveryDataMap.Select(e => $"{e.Key}={e.Value}")));
            }
        }

        /// <summary>
        /// Prints the document, &lt;printers&gt; with a &lt;printer&gt; of KEY elements each, or a JSON
        /// array of objects.
        /// </summary>
        public void DiscoveryFinished()
        {
            if (outputXml)
            {
                Console.WriteLine(new XElement("printers", printers.Select(p => new XElement("printer",
                    p.DiscoveryDataMap.Select(e => new XElement(XmlConvert.EncodeLocalName(e.Key), e.Value))))));
            }
            else if (outputJson)
            {
                Console.WriteLine(JsonConvert.SerializeObject(printers.Select(p => p.DiscoveryDataMap), Newtonsoft.Json.Formatting.Indented));
            }
            discoveryComplete = true;
        }

        public void DiscoveryError(string message)
        {
            Console.Error.WriteLine(message);
            discoveryComplete = true;
        }
    }
}
