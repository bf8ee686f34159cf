namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// The base of the connections to a printer's status channel.
    /// </summary>
    public abstract class ConnectionStatusA : ConnectionA
    {
    }
}
