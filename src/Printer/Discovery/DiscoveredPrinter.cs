/*
 * Describes a printer found by discovery: it holds the printer's address and the key-value data it
 * reported, and each subclass builds the connection to it.
 */
using System.Collections.Generic;
using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Printer.Discovery
{
    /// <summary>
    /// A printer found by discovery, with what it said of itself.
    /// </summary>
    public abstract class DiscoveredPrinter
    {
        protected string address;
        protected Dictionary<string, string> discoSettings = new Dictionary<string, string>();

        protected DiscoveredPrinter(string address)
        {
            this.address = address;
        }

        public string Address
        {
            get { return address; }
        }

        public Dictionary<string, string> DiscoveryDataMap
        {
            // Returns the dictionary itself, so changes made through it are seen by every caller.
            get { return discoSettings; }
        }

        public abstract Connection GetConnection();
    }
}
