// Stand-in for a label printer, for runs and tests: its ports, connections, command dispatcher and log.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;

namespace PrinterStandIn
{
    /// <summary>
    /// A plain stand-in for a label printer: a raw port and a status port on TCP, a settings table loaded
    /// from the factory settings file, a file store folder and a log. Commands are answered from its state.
    /// </summary>
    /// <remarks>
    /// Each command area is a partial class file whose handlers carry <see cref="CommandAttribute"/>
    /// (and <see cref="DoActionAttribute"/> for SGD do-actions); the constructor finds them.
    /// </remarks>
    public partial class PrinterStandIn : IDisposable
    {
        /// <summary>A handler's result: the input here is not its command after all (it is data).</summary>
        private const int NotMine = -1;

        /// <summary>A handler's result: its command is not complete yet; call again when more bytes come.</summary>
        private const int NeedMore = 0;

        /// <summary>
        /// Handles the command at buffer[start], whose prefix has matched; count bytes are there.
        /// Returns the number of bytes the command takes, or NeedMore, or NotMine.
        /// </summary>
        private delegate int Handler(Client client, byte[] buffer, int start, int count);

        private readonly List<KeyValuePair<byte[], Handler>> handlers = new List<KeyValuePair<byte[], Handler>>();
        private readonly Dictionary<string, Action<Client, string>> doActions = new Dictionary<string, Action<Client, string>>(StringComparer.OrdinalIgnoreCase);
        private readonly IPAddress listenAddress;
        private readonly int rawPortWanted, statusPortWanted;
        private readonly TextWriter writer;
        private readonly List<string> logLines = new List<string>();
        private readonly MemoryStream received = new MemoryStream();
        private readonly List<Client> clients = new List<Client>();
        private TcpListener rawListener, statusListener;
        private int clientCount;

        /// <summary>
        /// A stand-in that will listen on address, on the raw and status ports (0: any free port). The settings
        /// come from settingsFile (default: factory.settings beside this assembly); the file store is storeFolder
        /// (default: a new temporary folder); the log goes to log (default: the console) and to <see cref="Log"/>.
        /// </summary>
        public PrinterStandIn(string address = "127.0.0.1", int rawPort = 9100, int statusPort = 9200,
            string settingsFile = null, string storeFolder = null, TextWriter log = null)
        {
            listenAddress = IPAddress.Parse(address);
            rawPortWanted = rawPort;
            statusPortWanted = statusPort;
            writer = log ?? Console.Out;
            settingsFile = settingsFile ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "factory.settings");
            foreach (string line in File.ReadAllLines(settingsFile))
            {
                string text = line.Trim();
                int equals = text.IndexOf('=');
                if (text.Length > 0 && text[0] != '#' && equals > 0)
                {
                    Settings[text.Substring(0, equals).Trim()] = text.Substring(equals + 1).Trim();
                }
            }
            factorySettings = new Dictionary<string, string>(Settings, StringComparer.OrdinalIgnoreCase);
            StoreFolder = storeFolder ?? Path.Combine(Path.GetTempPath(), "PrinterStandIn-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(StoreFolder);

            foreach (MethodInfo method in typeof(PrinterStandIn).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                foreach (CommandAttribute command in method.GetCustomAttributes<CommandAttribute>())
                {
                    handlers.Add(new KeyValuePair<byte[], Handler>(Encoding.ASCII.GetBytes(command.Prefix.ToUpperInvariant()),
                        (Handler)Delegate.CreateDelegate(typeof(Handler), this, method)));
                }
                DoActionAttribute action = method.GetCustomAttribute<DoActionAttribute>();
                if (action != null)
                {
                    doActions[action.Name] = (Action<Client, string>)Delegate.CreateDelegate(typeof(Action<Client, string>), this, method);
                }
            }
            handlers.Sort((a, b) => b.Key.Length.CompareTo(a.Key.Length));
            Restarted += ConnectWeblink;
        }

        /// <summary>The raw port it listens on (known after Start).</summary>
        public int RawPort { get; private set; }

        /// <summary>The status port it listens on (known after Start).</summary>
        public int StatusPort { get; private set; }

        /// <summary>The live settings table, name to value (names ignore case).</summary>
        public ConcurrentDictionary<string, string> Settings { get; } = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The folder of the printer's file store.</summary>
        public string StoreFolder { get; }

        /// <summary>A copy of the log lines so far.</summary>
        public IReadOnlyList<string> Log
        {
            get { lock (logLines) { return logLines.ToArray(); } }
        }

        /// <summary>A copy of all bytes received on the raw port so far, in order.</summary>
        public byte[] Received
        {
            get { lock (received) { return received.ToArray(); } }
        }

        /// <summary>Begins listening on both ports.</summary>
        public void Start()
        {
            rawListener = Listen(rawPortWanted, true);
            statusListener = Listen(statusPortWanted, false);
            RawPort = ((IPEndPoint)rawListener.LocalEndpoint).Port;
            StatusPort = ((IPEndPoint)statusListener.LocalEndpoint).Port;
            WriteLog($"listening on {listenAddress}, raw port {RawPort}, status port {StatusPort}, file store {StoreFolder}");
            StartDiscovery();
        }

        /// <summary>Stops listening and closes every connection.</summary>
        public void Stop()
        {
            rawListener?.Stop();
            statusListener?.Stop();
            lock (clients)
            {
                foreach (Client client in clients.ToArray())
                {
                    client.Tcp.Close();
                }
            }
        }

        public void Dispose()
        {
            Stop();
            StopDiscovery();
            StopFtp();
        }

        /// <summary>
        /// What a restart of the printer looks like from outside: it closes every connection, stops
        /// listening for the pause, then listens again on the same ports. The restart runs on its own
        /// thread, so a command handler may call it; Restarted is raised once it listens again.
        /// </summary>
        public void Restart(int pauseMilliseconds)
        {
            WriteLog("restarting");
            Stop();
            new Thread(() =>
            {
                Thread.Sleep(pauseMilliseconds);
                rawListener = Listen(RawPort, true);
                statusListener = Listen(StatusPort, false);
                WriteLog("restarted");
                Restarted?.Invoke();
            }) { IsBackground = true }.Start();
        }

        /// <summary>Raised when the printer listens again after a restart.</summary>
        public event Action Restarted;

        /// <summary>Adds a line to the log and writes it out.</summary>
        private void WriteLog(string line)
        {
            lock (logLines)
            {
                logLines.Add(line);
                writer.WriteLine(line);
                writer.Flush();
            }
        }

        /// <summary>A remark on the command being handled, logged after the command.</summary>
        private static void Note(Client client, string text)
        {
            client.Notes.Add(text);
        }

        private TcpListener Listen(int port, bool raw)
        {
            TcpListener listener = new TcpListener(listenAddress, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            new Thread(() => Accept(listener, raw)) { IsBackground = true }.Start();
            return listener;
        }

        private void Accept(TcpListener listener, bool raw)
        {
            try
            {
                while (true)
                {
                    TcpClient tcp = listener.AcceptTcpClient();
                    Client client = new Client { Tcp = tcp, Stream = tcp.GetStream(), Raw = raw };
                    client.Name = (raw ? "raw#" : "status#") + Interlocked.Increment(ref clientCount);
                    lock (clients)
                    {
                        clients.Add(client);
                    }
                    WriteLog($"{client.Name} connected from {tcp.Client.RemoteEndPoint}");
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            catch (InvalidOperationException) { }
        }

        private void Serve(Client client)
        {
            try
            {
                byte[] chunk = new byte[8192];
                int n;
                while ((n = client.Stream.Read(chunk, 0, chunk.Length)) > 0)
                {
                    if (client.Raw)
                    {
                        lock (received) { received.Write(chunk, 0, n); }
                    }
                    if (client.Count + n > client.Buffer.Length)
                    {
                        Array.Resize(ref client.Buffer, Math.Max(client.Buffer.Length * 2, client.Count + n));
                    }
                    Buffer.BlockCopy(chunk, 0, client.Buffer, client.Count, n);
                    client.Count += n;
                    Dispatch(client, false);
                }
                Dispatch(client, true);
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                client.Tcp.Close();
                lock (clients)
                {
                    clients.Remove(client);
                }
                WriteLog($"{client.Name} closed");
            }
        }

        /// <summary>
        /// Runs the commands at the start of the client's buffered input. Bytes that start no command are data
        /// to print, up to where a command starts. When closing, what waits for more bytes is data too.
        /// </summary>
        private void Dispatch(Client client, bool closing)
        {
            int start = 0;
            while (start < client.Count)
            {
                Handler handler = Find(client, start, out bool partial);
                int used = handler != null ? handler(client, client.Buffer, start, client.Count - start) : NotMine;
                if (!closing && (used == NeedMore || (handler == null && partial)))
                {
                    break;
                }
                if (used > 0)
                {
                    int shown = used;
                    while (shown > 0 && (client.Buffer[start + shown - 1] == '\n' || client.Buffer[start + shown - 1] == '\r'))
                    {
                        shown--;
                    }
                    WriteLog($"{client.Name} command: {Show(client.Buffer, start, shown)}");
                }
                else
                {
                    used = 1;
                    while (start + used < client.Count && Find(client, start + used, out partial) == null && (closing || !partial))
                    {
                        used++;
                    }
                    WriteLog($"{client.Name} received {used} bytes: {Show(client.Buffer, start, used)}");
                }
                start += used;
                foreach (string note in client.Notes)
                {
                    WriteLog($"{client.Name} {note}");
                }
                client.Notes.Clear();
                if (client.Reply.Length > 0)
                {
                    string reply = client.Reply.ToString();
                    client.Reply.Clear();
                    WriteLog($"{client.Name} answered: {reply}");
                    byte[] bytes = Encoding.UTF8.GetBytes(reply);
                    client.Stream.Write(bytes, 0, bytes.Length);
                }
            }
            Buffer.BlockCopy(client.Buffer, start, client.Buffer, 0, client.Count - start);
            client.Count -= start;
        }

        /// <summary>
        /// The handler whose prefix the input at start begins with (ASCII case ignored), or null; partial tells
        /// whether the input there is the beginning of some prefix, cut short by the end of what came.
        /// </summary>
        private Handler Find(Client client, int start, out bool partial)
        {
            partial = false;
            foreach (KeyValuePair<byte[], Handler> entry in handlers)
            {
                byte[] prefix = entry.Key;
                int n = Math.Min(prefix.Length, client.Count - start), i = 0;
                while (i < n && Upper(client.Buffer[start + i]) == prefix[i])
                {
                    i++;
                }
                if (i == prefix.Length)
                {
                    return entry.Value;
                }
                partial |= i == n;
            }
            return null;
        }

        private static int Upper(byte b)
        {
            return b >= 'a' && b <= 'z' ? b - 32 : b;
        }

        /// <summary>Bytes as log text: printable ASCII as is, others escaped; long input cut.</summary>
        private static string Show(byte[] buffer, int start, int count)
        {
            StringBuilder text = new StringBuilder();
            for (int i = start; i < start + count; i++)
            {
                byte b = buffer[i];
                if (text.Length >= 2000)
                {
                    return text.Append("...").ToString();
                }
                text.Append(b == '\r' ? "\\r" : b == '\n' ? "\\n" : b < 32 || b > 126 ? $"\\x{b:X2}" : ((char)b).ToString());
            }
            return text.ToString();
        }

        /// <summary>One connection, on either port.</summary>
        private sealed class Client
        {
            public string Name;
            public TcpClient Tcp;
            public NetworkStream Stream;
            public bool Raw;
            public byte[] Buffer = new byte[8192];
            public int Count;

            /// <summary>Remarks of the handlers, logged after the command.</summary>
            public readonly List<string> Notes = new List<string>();

            /// <summary>What the handlers answer; sent after the command is logged.</summary>
            public readonly StringBuilder Reply = new StringBuilder();
        }
    }

    /// <summary>Marks a method of PrinterStandIn as the handler of the commands that begin with Prefix.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    internal sealed class CommandAttribute : Attribute
    {
        public CommandAttribute(string prefix)
        {
            Prefix = prefix;
        }

        public string Prefix { get; }
    }

    /// <summary>Marks a method (Client client, string value) of PrinterStandIn as the SGD do-action Name.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class DoActionAttribute : Attribute
    {
        public DoActionAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
