namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// The control language a printer speaks.
    /// </summary>
    public enum PrinterLanguage
    {
        ZPL,
        CPCL,
        LINE_PRINT
    }
}
