namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// A connection over two channels: raw for printing, settings for the status channel.
    /// </summary>
    public abstract class MultichannelConnection : Connection
    {
        protected Connection raw;
        protected Connection settings;

        public virtual void Open()
        {
            OpenPrintingChannel();
            OpenStatusChannel();
        }

        public virtual void Close()
        {
            settings.Close();
            raw.Close();
        }

        protected void OpenPrintingChannel()
        {
            raw.Open();
        }

        protected void OpenStatusChannel()
        {
            settings.Open();
        }

        public bool Connected
        {
            get { return raw.Connected || settings.Connected; }
        }

        public virtual string SimpleConnectionName
        {
            get { return raw.SimpleConnectionName; }
        }

        public int MaxTimeoutForRead
        {
            get { return raw.MaxTimeoutForRead; }
        }

        public int TimeToWaitForMoreData
        {
            get { return raw.TimeToWaitForMoreData; }
        }

        public void Write(byte[] data)
        {
            raw.Write(data);
        }

        public byte[] Read()
        {
            return raw.Read();
        }

        /// <summary>
        /// Settings and status go over the status channel when it is open.
        /// </summary>
        public byte[] SendAndWaitForResponse(byte[] dataToSend)
        {
            return (settings.Connected ? settings : raw).SendAndWaitForResponse(dataToSend);
        }

        public ConnectionReestablisher GetConnectionReestablisher(long thresholdTime)
        {
            return raw.GetConnectionReestablisher(thresholdTime);
        }
    }
}
