namespace Zebra.Sdk.Comm.Internal
{
    /// <summary>
    /// Opens the socket of a connection.
    /// </summary>
    public interface ZebraConnector
    {
        ZebraSocket Open();
    }
}
