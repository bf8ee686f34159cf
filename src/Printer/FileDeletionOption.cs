namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// Which of the printer's files a profile load deletes before it stores the profile's files.
    /// </summary>
    public enum FileDeletionOption
    {
        DELETE_ALL_PRINTER_FILES,
        DELETE_CLONABLE_PRINTER_FILES,
        KEEP_ALL_FILES
    }
}
