namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// The Link-OS version of a printer, as appl.link_os_version gives it ("major.minor").
    /// </summary>
    public class LinkOsInformation
    {
        public int Major { get; }

        public int Minor { get; }

        public LinkOsInformation(int major, int minor)
        {
            Major = major;
            Minor = minor;
        }
    }
}
