namespace Zebra.Sdk.Printer.Discovery
{
    /// <summary>
    /// Told of each printer a discovery finds, and of its end.
    /// </summary>
    public interface DiscoveryHandler
    {
        void FoundPrinter(DiscoveredPrinter printer);

        void DiscoveryFinished();

        void DiscoveryError(string message);
    }
}
