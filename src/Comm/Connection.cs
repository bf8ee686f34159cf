namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// A connection to a printer.
    /// </summary>
    public interface Connection
    {
        void Open();

        void Close();

        bool Connected { get; }

        string SimpleConnectionName { get; }

        int MaxTimeoutForRead { get; }

        int TimeToWaitForMoreData { get; }

        void Write(byte[] data);

        byte[] Read();

        /// <summary>
        /// Writes the data and returns what the printer answers, reading until no more data
        /// arrives within the connection's wait times.
        /// </summary>
        byte[] SendAndWaitForResponse(byte[] dataToSend);

        ConnectionReestablisher GetConnectionReestablisher(long thresholdTime);
    }
}
