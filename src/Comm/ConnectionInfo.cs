namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// The description string handed to a connection type's constructor by ConnectionBuilder.
    /// </summary>
    public class ConnectionInfo
    {
        private readonly string myData;

        public ConnectionInfo(string myData)
        {
            this.myData = myData;
        }

        public string GetMyData()
        {
            return myData;
        }
    }
}
