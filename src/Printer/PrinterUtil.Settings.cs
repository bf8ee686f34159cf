using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// The printer's status, clock, resets, factory defaults and configuration labels.
    /// </summary>
    public static partial class PrinterUtil
    {
        /// <summary>
        /// The forms a clock value may take: date and time, date only, time only.
        /// </summary>
        private static readonly string[] CLOCK_FORMATS = { "MM-dd-yyyy HH:mm:ss", "MM-dd-yyyy", "HH:mm:ss" };

        /// <summary>
        /// The odometer settings and the names their lines are printed with.
        /// </summary>
        private static readonly string[,] ODOMETER = {
            { "odometer.total_label_count", "Total label count" },
            { "odometer.media_marker_count1", "Media marker count 1" },
            { "odometer.media_marker_count2", "Media marker count 2" },
            { "odometer.headclean", "Since head clean" },
            { "odometer.headnew", "Since head new" },
        };

        /// <summary>
        /// "Ready to Print", or "Cannot print: " and what keeps the printer from printing, from the
        /// ZPL host status.
        /// </summary>
        public static string QuickStatus(string conn)
        {
            string[] problems = HostStatusFlags(WithConnection(conn, GetHostStatus)).Where(f => f.Value).Select(f => f.Key.ToLowerInvariant()).ToArray();
            return problems.Length == 0 ? "Ready to Print" : "Cannot print: " + string.Join(", ", problems);
        }

        /// <summary>
        /// The fields of the ZPL host status, one "name: value" line each.
        /// </summary>
        public static string[] GetPrinterStatus(string conn)
        {
            string[][] status = WithConnection(conn, GetHostStatus);
            KeyValuePair<string, bool>[] flags = HostStatusFlags(status);
            List<string> lines = new List<string> { "Ready to print: " + YesNo(!flags.Any(f => f.Value)) };
            lines.AddRange(flags.Select(f => f.Key + ": " + YesNo(f.Value)));
            lines.Add("Receive buffer full: " + YesNo(status[0][5] == "1"));
            lines.Add("Partial format in progress: " + YesNo(status[0][7] == "1"));
            lines.Add("Labels remaining in batch: " + int.Parse(status[1][8]));
            lines.Add("Formats in receive buffer: " + int.Parse(status[0][4]));
            lines.Add("Label length in dots: " + int.Parse(status[0][3]));
            return lines.ToArray();
        }

        /// <summary>
        /// The odometer settings, one "name: value" line each.
        /// </summary>
        public static string[] GetOdometerStatus(string conn)
        {
            string[] names = Enumerable.Range(0, ODOMETER.GetLength(0)).Select(i => ODOMETER[i, 0]).ToArray();
            string[] values = WithConnection(conn, c => SGD.GET(names, c));
            return names.Select((name, i) => $"{ODOMETER[i, 1]}: {values[i]}").ToArray();
        }

        /// <summary>
        /// The printer's open TCP ports, from the SGD ip.port_status: one "port,name,remote address,remote
        /// port,state" line each.
        /// </summary>
        public static List<TcpPortStatus> GetPortStatus(string conn)
        {
            string answer = WithConnection(conn, c => SGD.GET("ip.port_status", c));
            return answer.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Split(','))
                .Where(f => f.Length == 5)
                .Select(f => new TcpPortStatus(f[0], f[1], f[2], f[3], f[4]))
                .ToList();
        }

        /// <summary>
        /// Sets rtc.date and/or rtc.time from a value in one of the forms "MM-dd-yyyy HH:mm:ss",
        /// "MM-dd-yyyy" or "HH:mm:ss"; any other value is refused before connecting.
        /// </summary>
        public static void SetClock(string conn, string dateTime)
        {
            string format = CLOCK_FORMATS.FirstOrDefault(f => DateTime.TryParseExact(dateTime, f, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime _));
            if (format == null)
            {
                throw new ArgumentException($"Invalid date and time \"{dateTime}\": use \"MM-dd-yyyy HH:mm:ss\", \"MM-dd-yyyy\" or \"HH:mm:ss\"");
            }
            DateTime value = DateTime.ParseExact(dateTime, format, CultureInfo.InvariantCulture);
            WithConnection(conn, c =>
            {
                if (format.Contains("yyyy"))
                {
                    SGD.SET("rtc.date", value.ToString("MM-dd-yyyy", CultureInfo.InvariantCulture), c);
                }
                if (format.Contains("HH"))
                {
                    SGD.SET("rtc.time", value.ToString("HH:mm:ss", CultureInfo.InvariantCulture), c);
                }
            });
        }

        /// <summary>
        /// Restarts the printer (SGD do device.reset); it closes its connections.
        /// </summary>
        public static void ResetPrinter(string conn)
        {
            WithConnection(conn, c => ResetPrinter(c));
        }

        internal static void ResetPrinter(Connection c)
        {
            SGD.DO("device.reset", "", c);
        }

        /// <summary>
        /// Restarts the printer's network (SGD do ip.restart).
        /// </summary>
        public static void ResetNetwork(string conn)
        {
            WithConnection(conn, c => SGD.DO("ip.restart", "", c));
        }

        /// <summary>
        /// Restores the printer's settings (not the network ones) to their factory values (SGD do
        /// device.restore_defaults "printer").
        /// </summary>
        public static void RestorePrinterDefaults(string conn)
        {
            WithConnection(conn, c => SGD.DO("device.restore_defaults", "printer", c));
        }

        /// <summary>
        /// Restores the network settings to their factory values (SGD do device.restore_defaults "network").
        /// </summary>
        public static void RestoreNetworkDefaults(string conn)
        {
            WithConnection(conn, c => SGD.DO("device.restore_defaults", "network", c));
        }

        /// <summary>
        /// Prints the configuration label (ZPL ~WC).
        /// </summary>
        public static void PrintConfigLabel(string conn)
        {
            SendContents(conn, "~WC", "US-ASCII");
        }

        /// <summary>
        /// Prints the network configuration label (ZPL ~WL).
        /// </summary>
        public static void PrintNetworkConfigLabel(string conn)
        {
            SendContents(conn, "~WL", "US-ASCII");
        }

        /// <summary>
        /// Prints the directory label of all the printer's files (ZPL ^WD).
        /// </summary>
        public static void PrintDirectoryLabel(string conn)
        {
            SendContents(conn, "^XA^WD*:*.*^XZ", "US-ASCII");
        }

        /// <summary>
        /// The three strings of the ZPL host status (~HS), each split into its comma-separated fields.
        /// </summary>
        private static string[][] GetHostStatus(Connection c)
        {
            string answer = Encoding.ASCII.GetString(c.SendAndWaitForResponse(Encoding.ASCII.GetBytes("~HS")) ?? new byte[0]);
            string[][] status = Regex.Matches(answer, "\u0002([^\u0003]*)\u0003").Cast<Match>().Select(m => m.Groups[1].Value.Split(',')).ToArray();
            if (status.Length < 3 || status[0].Length < 12 || status[1].Length < 9)
            {
                throw new ConnectionException("The printer did not answer the host status");
            }
            return status;
        }

        /// <summary>
        /// What the host status says keeps the printer from printing, each with whether it holds.
        /// </summary>
        private static KeyValuePair<string, bool>[] HostStatusFlags(string[][] status)
        {
            return new[]
            {
                new KeyValuePair<string, bool>("Paper out", status[0][1] == "1"),
                new KeyValuePair<string, bool>("Head open", status[1][2] == "1"),
                new KeyValuePair<string, bool>("Paused", status[0][2] == "1"),
                new KeyValuePair<string, bool>("Ribbon out", status[1][3] == "1"),
                new KeyValuePair<string, bool>("Head too hot", status[0][11] == "1"),
                new KeyValuePair<string, bool>("Head too cold", status[0][10] == "1"),
            };
        }

        private static string YesNo(bool value)
        {
            return value ? "yes" : "no";
        }
    }
}
