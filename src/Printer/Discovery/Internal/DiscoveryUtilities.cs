using System;
using System.Collections.Generic;
using System.Linq;

namespace Zebra.Sdk.Printer.Discovery.Internal
{
    /// <summary>
    /// Utility class that holds helper methods used in printer discovery.
    /// </summary>
    class DiscoveryUtilities
    {
        /// <summary>
        /// Values are lower-case because the CMD value is lower-cased before an exact match.
        /// </summary>
        private static readonly List<string> cardCmdIdValues = new List<string>() { 
            "zmotif"   // zxp1, zxp3
            };

        /// <summary>
        /// Prefix matching is broad. Any lower-cased model that starts with one of these counts as
        /// a card printer.
        /// </summary>
        private static readonly List<string> cardModelPrefixes = new List<string>() {
            "zxp",     // ZXP Series 1, 3, 7, and 8  => e.g. ZXP3, ZXP1, ZXP3 MOTif and ZXP Series 8
            "zc"       // ZC Series  => e.g. ZC100 and ZC300
        };

        /// <summary>
        /// Determines if the discovered printer is a card printer.
        /// </summary>
        /// <param name="printer">the DiscoveredPrinter to check.</param>
        /// <returns>true if the given printer object is a card printer, otherwise false.</returns>
        public static bool IsCardPrinter(DiscoveredPrinter printer)
        {
            bool isCardPrinter = false;

            // Without a non-empty MODEL, the printer is never treated as a card printer, even when
            // CMD would match.
            printer.DiscoveryDataMap.TryGetValue("MODEL", out string model);

            if(!string.IsNullOrEmpty(model))
            {
                // Lower-cased so that "ZC300" matches the prefix "zc".
                model = model.ToLower();

                if (HasCardPrinterModelPrefix(model) || IsCardPrinterCmdId(printer))
                {
                    isCardPrinter = true;
                }
            }

            return isCardPrinter;
        }

        /// <summary>
        /// Determines if the model of the discovered printer has a prefix of one of the card printer model prefixes.
        /// </summary>
        /// <param name="model">the DiscoveredPrinter model (case sensitive).</param>
        /// <returns>true if the model of the given printer object has a prefix of a card model prefix.</returns>
        private static bool HasCardPrinterModelPrefix(String model)
        {
            foreach (var cardPrinterModelPrefix in cardModelPrefixes)
            {
                if (model.StartsWith(cardPrinterModelPrefix))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines if the CMD command id of the discovered printer is a card command id.
        /// </summary>
        /// <param name="printer">the DiscoveredPrinter to check.</param>
        /// <returns>true if the CMD of the given printer object is a card printer.</returns>
        private static bool IsCardPrinterCmdId(DiscoveredPrinter printer)
        {
            bool isCardPrinterCmdId = false;

            printer.DiscoveryDataMap.TryGetValue("CMD", out string cmd);

            if(!string.IsNullOrEmpty(cmd))
            {
                // Requires an exact match after lower-casing. A CMD that merely contains a card
                // value does not match.
                isCardPrinterCmdId = cardCmdIdValues.Contains(cmd.ToLower());
            }

            return isCardPrinterCmdId;
        }

        public DiscoveryUtilities() { }
    }
}
