namespace Zebra.Sdk.Comm.Usb
{
    /// <summary>
    /// Marks a connection to a printer over direct USB.
    /// </summary>
    public interface ConnectionI
    {
    }
}
