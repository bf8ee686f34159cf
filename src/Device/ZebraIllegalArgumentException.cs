using System;

namespace Zebra.Sdk.Device
{
    /// <summary>
    /// An argument given to an operation cannot be used.
    /// </summary>
    public class ZebraIllegalArgumentException : Exception
    {
        public ZebraIllegalArgumentException(string message) : base(message)
        {
        }
    }
}
