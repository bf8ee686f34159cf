namespace Zebra.Sdk.Printer.Discovery
{
    /// <summary>
    /// An interface that the user can implement in order to filter unwanted printers during discovery.
    /// </summary>
    public interface DiscoveredPrinterFilter
    {
        /// <summary>
        /// Indicates whether or not we should keep a given DiscoveredPrinter during discovery
        /// </summary>
        /// <param name="discoveredPrinter">The printer to check</param>
        /// <returns>true if we should add the printer, false if not</returns>
        bool ShouldAddPrinter(DiscoveredPrinter discoveredPrinter);
    }
}
