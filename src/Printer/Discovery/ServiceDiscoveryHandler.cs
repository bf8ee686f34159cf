using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Printer.Discovery
{
    /// <summary>
    /// Interface class for a service discovery handler. This will be used in discoverPrinters
    /// when performing a service discovery asynchronously.
    /// </summary>
    public interface ServiceDiscoveryHandler
    {
        /// <summary>
        /// This method is called when a service is found using service discovery.
        /// </summary>
        /// <param name="channel">The channel that was found.</param>
        void FoundService(ConnectionChannel channel);

        /// <summary>
        /// Called when the service discover has ended.
        /// </summary>
        void DiscoveryFinished();
    }
}
