// Stand-in for a label printer, for runs and tests: SGD lines and JSON SGD.
using System;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PrinterStandIn
{
    public partial class PrinterStandIn
    {
        private static readonly Regex SgdLine = new Regex(@"^! U1 (\S+)(?:\s+""([^""]*)"")?(?:\s+""([^""]*)"")?", RegexOptions.IgnoreCase);

        /// <summary>
        /// One SGD line: getvar answers "value" ("?" for an unknown name), setvar sets a known name,
        /// do performs a do-action (or sets a known name).
        /// </summary>
        [Command("! U1 ")]
        private int Sgd(Client client, byte[] buffer, int start, int count)
        {
            int end = Array.IndexOf(buffer, (byte)'\n', start, count);
            if (end < 0)
            {
                return NeedMore;
            }
            string line = Encoding.UTF8.GetString(buffer, start, end - start).TrimEnd('\r');
            Match match = SgdLine.Match(line);
            string verb = match.Groups[1].Value.ToLowerInvariant(), name = match.Groups[2].Value, value = match.Groups[3].Value;
            if (verb == "getvar")
            {
                client.Reply.Append('"').Append(Settings.TryGetValue(name, out string known) ? known : "?").Append('"');
            }
            else if (verb == "do" && doActions.TryGetValue(name, out Action<Client, string> action))
            {
                action(client, value);
            }
            else if ((verb == "setvar" || verb == "do") && Settings.ContainsKey(name))
            {
                Settings[name] = value;
            }
            else
            {
                Note(client, $"not done: unknown {verb} \"{name}\"");
            }
            return end - start + 1;
        }

        /// <summary>
        /// JSON SGD, {}{"name":null,...}: answers each name's value (null when unknown); a name given a value
        /// is set first when known. The object may come in several packets.
        /// </summary>
        [Command("{}")]
        private int JsonSgd(Client client, byte[] buffer, int start, int count)
        {
            int open = start + 2, end = start + count;
            while (open < end && char.IsWhiteSpace((char)buffer[open]))
            {
                open++;
            }
            if (open == end)
            {
                return NeedMore;
            }
            if (buffer[open] != '{')
            {
                return NotMine;
            }
            int close = JsonEnd(buffer, open, end);
            if (close < 0)
            {
                return NeedMore;
            }
            JObject request;
            try
            {
                request = JObject.Parse(Encoding.UTF8.GetString(buffer, open, close - open));
            }
            catch (JsonReaderException e)
            {
                Note(client, $"not done: bad JSON ({e.Message})");
                return close - start;
            }
            JObject answer = new JObject();
            foreach (JProperty property in request.Properties())
            {
                if (property.Value.Type != JTokenType.Null && Settings.ContainsKey(property.Name))
                {
                    Settings[property.Name] = property.Value.Type == JTokenType.String ? (string)property.Value : property.Value.ToString(Formatting.None);
                }
                answer[property.Name] = Settings.TryGetValue(property.Name, out string value) ? new JValue(value) : JValue.CreateNull();
            }
            client.Reply.Append(answer.ToString(Formatting.None));
            return close - start;
        }

        /// <summary>The index just past the JSON object that opens at buffer[open], or -1 when it has not all come.</summary>
        private static int JsonEnd(byte[] buffer, int open, int end)
        {
            int depth = 0;
            bool inString = false;
            for (int i = open; i < end; i++)
            {
                byte b = buffer[i];
                if (inString)
                {
                    if (b == '\\')
                    {
                        i++;
                    }
                    else if (b == '"')
                    {
                        inString = false;
                    }
                }
                else if (b == '"')
                {
                    inString = true;
                }
                else if (b == '{')
                {
                    depth++;
                }
                else if (b == '}' && --depth == 0)
                {
                    return i + 1;
                }
            }
            return -1;
        }
    }
}
