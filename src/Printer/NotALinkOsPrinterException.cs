using System;

namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// Thrown when a job needs a Link-OS printer and the printer is not one.
    /// </summary>
    public class NotALinkOsPrinterException : Exception
    {
        public NotALinkOsPrinterException() : base("The printer is not a Link-OS printer")
        {
        }
    }
}
