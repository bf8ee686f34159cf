// Stand-in for a label printer, for runs and tests: host status, port status, resets, factory defaults, configuration labels.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace PrinterStandIn
{
    public partial class PrinterStandIn
    {
        /// <summary>The network settings: restored by device.restore_defaults "network", listed on the network label.</summary>
        private static readonly string[] NetworkGroup = { "ip.", "wlan.", "interface.network." };

        /// <summary>The printer settings restored by device.restore_defaults "printer".</summary>
        private static readonly string[] PrinterGroup = { "print.", "media.type", "zpl.", "device.languages", "device.friendly_name" };

        /// <summary>The settings as the factory settings file gave them at start.</summary>
        private readonly Dictionary<string, string> factorySettings;

        /// <summary>How long a restart keeps the printer away: the setting standin.restart_pause_ms, in milliseconds.</summary>
        private int RestartPause
        {
            get { return Settings.TryGetValue("standin.restart_pause_ms", out string pause) ? int.Parse(pause) : 0; }
        }

        /// <summary>
        /// ZPL ~HS: the three host status strings, each between STX and ETX. The flags come from the settings
        /// (media.status, device.pause, head.temperature, head.latch, ribbon.status); nothing waits in its buffer.
        /// </summary>
        [Command("~HS")]
        private int HostStatus(Client client, byte[] buffer, int start, int count)
        {
            string length = (Settings.TryGetValue("zpl.label_length", out string value) ? value : "0").PadLeft(4, '0');
            string first = $"030,{Flag("media.status", "out")},{Flag("device.pause", "1")},{length},000,0,0,0,000,0,"
                + $"{Flag("head.temperature", "cold")},{Flag("head.temperature", "hot")}";
            string second = $"001,0,{Flag("head.latch", "open")},{Flag("ribbon.status", "out")},0,2,6,0,00000000,1,000";
            client.Reply.Append($"\u0002{first}\u0003\r\n\u0002{second}\u0003\r\n\u00021234,0\u0003\r\n");
            return 3;
        }

        /// <summary>"1" when the setting has the value, else "0".</summary>
        private string Flag(string name, string value)
        {
            return Settings.TryGetValue(name, out string known) && string.Equals(known, value, StringComparison.OrdinalIgnoreCase) ? "1" : "0";
        }

        /// <summary>
        /// SGD getvar "ip.port_status": its open sockets, one "port,name,remote address,remote port,state" line
        /// each: the two listeners, then the connections.
        /// </summary>
        [Command("! U1 getvar \"ip.port_status\"")]
        private int PortStatus(Client client, byte[] buffer, int start, int count)
        {
            int end = Array.IndexOf(buffer, (byte)'\n', start, count);
            if (end < 0)
            {
                return NeedMore;
            }
            List<string> lines = new List<string> { $"{RawPort},raw,0.0.0.0,0,LISTEN", $"{StatusPort},status,0.0.0.0,0,LISTEN" };
            lock (clients)
            {
                foreach (Client open in clients)
                {
                    Socket socket = open.Tcp.Client;
                    if (socket != null && socket.Connected)
                    {
                        IPEndPoint local = (IPEndPoint)socket.LocalEndPoint, remote = (IPEndPoint)socket.RemoteEndPoint;
                        lines.Add($"{local.Port},{(open.Raw ? "raw" : "status")},{remote.Address},{remote.Port},ESTABLISHED");
                    }
                }
            }
            client.Reply.Append('"').Append(string.Join("\r\n", lines)).Append('"');
            return end - start + 1;
        }

        /// <summary>SGD do "device.reset": the printer restarts.</summary>
        [DoAction("device.reset")]
        private void ResetPrinter(Client client, string value)
        {
            Note(client, "printer reset");
            Restart(RestartPause);
        }

        /// <summary>SGD do "ip.restart": the network restarts, which closes the connections as a restart does.</summary>
        [DoAction("ip.restart")]
        private void ResetNetwork(Client client, string value)
        {
            Note(client, "network reset");
            Restart(RestartPause);
        }

        /// <summary>SGD do "device.restore_defaults" "printer" | "network": the group's settings get their factory values.</summary>
        [DoAction("device.restore_defaults")]
        private void RestoreDefaults(Client client, string value)
        {
            string[] group = value == "printer" ? PrinterGroup : value == "network" ? NetworkGroup : null;
            if (group == null)
            {
                Note(client, $"not done: unknown group \"{value}\"");
                return;
            }
            foreach (KeyValuePair<string, string> factory in factorySettings.Where(s => InGroup(s.Key, group)))
            {
                Settings[factory.Key] = factory.Value;
            }
            Note(client, $"restored the {value} settings to their factory values");
        }

        private static bool InGroup(string name, string[] group)
        {
            return group.Any(prefix => name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>ZPL ~WC: prints the configuration label, which lists all settings.</summary>
        [Command("~WC")]
        private int ConfigurationLabel(Client client, byte[] buffer, int start, int count)
        {
            PrintLabel(client, "configuration", Settings.Select(s => $"{s.Key} = {s.Value}"));
            return 3;
        }

        /// <summary>ZPL ~WL: prints the network configuration label, which lists the network settings.</summary>
        [Command("~WL")]
        private int NetworkLabel(Client client, byte[] buffer, int start, int count)
        {
            PrintLabel(client, "network configuration", Settings.Where(s => InGroup(s.Key, NetworkGroup)).Select(s => $"{s.Key} = {s.Value}"));
            return 3;
        }

        /// <summary>ZPL ^XA^WD...^XZ: prints the directory label, which lists the files of its file store.</summary>
        [Command("^XA^WD")]
        private int DirectoryLabel(Client client, byte[] buffer, int start, int count)
        {
            string pattern = ZplParameter(buffer, start, count, 6, out int end);
            if (end < 0)
            {
                return NeedMore;
            }
            PrintLabel(client, "directory " + pattern, FileNames());
            return end;
        }

        /// <summary>Logs a printed label, its lines sorted.</summary>
        private static void PrintLabel(Client client, string name, IEnumerable<string> lines)
        {
            Note(client, $"printed label: {name}");
            foreach (string line in lines.OrderBy(l => l, StringComparer.OrdinalIgnoreCase))
            {
                Note(client, "  " + line);
            }
        }
    }
}
