using System;

namespace Zebra.Sdk.Weblink
{
    /// <summary>
    /// A weblink configuration failed; the message names the step.
    /// </summary>
    public class ZebraWeblinkException : Exception
    {
        public ZebraWeblinkException(string message) : base(message)
        {
        }

        public ZebraWeblinkException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
