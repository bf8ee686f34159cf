namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// Describes the channels that we can currently connect to in Bluetooth
    /// </summary>
    public enum ConnectionChannel
    {
        /// <summary>
        /// Status channel (SPP service channel 1)
        /// </summary>
        STATUS_CHANNEL = 0,

        /// <summary>
        /// Printing channel (SPP service channel 2)
        /// </summary>
        PRINTING_CHANNEL = 1
    }
}
