namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// Thrown by a connection type's constructor when the description string is not one it takes.
    /// </summary>
    public class NotMyConnectionDataException : ConnectionException
    {
        public NotMyConnectionDataException(string message) : base(message)
        {
        }
    }
}
