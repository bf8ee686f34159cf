/*
 * Callbacks told when a discovered printer's connection is established or removed.
 */
using Zebra.Sdk.Printer.Discovery;

namespace Zebra.Sdk.Remote.Discovery
{
    public interface ConnectionHandlerI
    {
        void ConnectionEstablished(DiscoveredPrinter printer);
        void ConnectionRemoved(DiscoveredPrinter printer);
        void RemoveConnectionHandler();
    }
}
