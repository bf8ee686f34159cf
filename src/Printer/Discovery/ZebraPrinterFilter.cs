using Zebra.Sdk.Printer.Discovery.Internal;

namespace Zebra.Sdk.Printer.Discovery
{
    /// <summary>
    /// A <see cref="DiscoveredPrinterFilter"/> implementation used to filter for Zebra printers.
    /// </summary>
    public class ZebraPrinterFilter : DiscoveredPrinterFilter
    {
        /// <summary>
        /// Determines if a Zebra printer should be returned from the printer discovery methods. Card printers are not returned
        /// since this API does not support communication with card printers.
        /// </summary>
        /// <param name="discoveredPrinter">the printer that was discovered.</param>
        /// <returns>true if a Zebra printer was discovered; false otherwise.</returns>
        public bool ShouldAddPrinter(DiscoveredPrinter discoveredPrinter) => !DiscoveryUtilities.IsCardPrinter(discoveredPrinter);
    }
}
