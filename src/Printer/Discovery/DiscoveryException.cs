/*
 * An Exception that carries a message and nothing more.
 */
using System;

namespace Zebra.Sdk.Printer.Discovery
{
    public class DiscoveryException : Exception
    {
        public DiscoveryException(string message) : base(message)
        {
        }
    }
}
