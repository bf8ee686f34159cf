using System.IO;
using System.Text;
using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// The printer jobs of the command line, each on a connection string.
    /// </summary>
    public static partial class PrinterUtil
    {
        /// <summary>
        /// Sends the text of the stream, encoded with the named encoding.
        /// </summary>
        public static void SendContents(string conn, Stream contents, string encodingName)
        {
            using (StreamReader reader = new StreamReader(contents))
            {
                SendContents(conn, reader.ReadToEnd(), encodingName);
            }
        }

        public static void SendContents(string conn, string contents, string encodingName)
        {
            byte[] data = Encoding.GetEncoding(encodingName).GetBytes(contents);
            WithConnection(conn, c => c.Write(data));
        }

        /// <summary>
        /// Builds and opens the connection, runs the job on it, and closes it.
        /// </summary>
        internal static T WithConnection<T>(string conn, System.Func<Connection, T> job)
        {
            Connection connection = ConnectionBuilder.Build(conn);
            try
            {
                connection.Open();
                return job(connection);
            }
            finally
            {
                connection.Close();
            }
        }

        internal static void WithConnection(string conn, System.Action<Connection> job)
        {
            WithConnection<object>(conn, c => { job(c); return null; });
        }
    }
}
