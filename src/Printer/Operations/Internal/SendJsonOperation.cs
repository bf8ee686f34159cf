using System.Text;
using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Printer.Operations.Internal
{
    /// <summary>
    /// Sends JSON to the printer and returns the printer's JSON answer.
    /// </summary>
    public class SendJsonOperation
    {
        private readonly Connection connection;
        private readonly string json;

        public SendJsonOperation(Connection c, PrinterLanguage language, string json)
        {
            this.connection = c;
            this.json = json;
        }

        public string Execute()
        {
            return Encoding.UTF8.GetString(connection.SendAndWaitForResponse(Encoding.UTF8.GetBytes(json)));
        }
    }
}
