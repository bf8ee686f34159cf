using System;

namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// An operation that needs a Link-OS printer was asked of a printer that is not one.
    /// </summary>
    public class NotALinkOsPrinterException : Exception
    {
        public NotALinkOsPrinterException() : base("The printer is not a Link-OS printer")
        {
        }
    }
}
