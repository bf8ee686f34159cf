// Stand-in for a label printer, for runs and tests: the request for all its settings.
using System;
using System.Linq;

namespace PrinterStandIn
{
    public partial class PrinterStandIn
    {
        /// <summary>
        /// SGD getvar "allconfig": all settings of its table, one "name : value" line each, sorted by name;
        /// not the stand-in's own (standin.*), which no printer has.
        /// </summary>
        [Command("! U1 getvar \"allconfig\"")]
        private int AllConfig(Client client, byte[] buffer, int start, int count)
        {
            int end = Array.IndexOf(buffer, (byte)'\n', start, count);
            if (end < 0)
            {
                return NeedMore;
            }
            string[] lines = Settings.Where(s => !s.Key.StartsWith("standin.", StringComparison.OrdinalIgnoreCase))
                .OrderBy(s => s.Key, StringComparer.Ordinal).Select(s => $"{s.Key} : {s.Value}").ToArray();
            client.Reply.Append('"').Append(string.Join("\r\n", lines)).Append('"');
            return end - start + 1;
        }
    }
}
