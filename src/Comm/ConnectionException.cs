using System;

namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// A connection to a printer could not be built, opened, read or written.
    /// </summary>
    public class ConnectionException : Exception
    {
        public ConnectionException(string message) : base(message)
        {
        }

        public ConnectionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
