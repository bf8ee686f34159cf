using System;

namespace Zebra.Sdk.Certificate
{
    /// <summary>
    /// A certificate file could not be read or converted.
    /// </summary>
    public class ZebraCertificateException : Exception
    {
        public ZebraCertificateException(string message) : base(message)
        {
        }

        public ZebraCertificateException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
