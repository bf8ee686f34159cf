using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace PrinterCli.Tests
{
    public class SettingsTests : IClassFixture<StandInFixture>
    {
        private readonly StandInFixture fixture;

        public SettingsTests(StandInFixture fixture)
        {
            this.fixture = fixture;
        }

        private PrinterStandIn.PrinterStandIn Printer
        {
            get { return fixture.Printer; }
        }

        /// <summary>Runs the command on the stand-in with the options (empty ones left out).</summary>
        private ConsoleCapture Run(string command, params string[] options)
        {
            // Empty options are left out, so a "" in inline data means the command runs with no
            // option.
            return ConsoleCapture.Run(new[] { command, fixture.Address }.Concat(options.Where(o => o != "")).ToArray());
        }

        private static string[] Lines(ConsoleCapture run)
        {
            // Splits on the platform's newline and drops empty lines.
            return run.Out.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>Waits up to two seconds for what the program wrote to take effect in the stand-in.</summary>
        private static void Eventually(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(20);
            }
            // The condition is checked once more after the loop, so a wait that ran out fails
            // here.
            Assert.True(condition());
        }

        [Fact]
        public void StatusJobPrintsQuickPrinterOdometerAndPortStatus()
        {
            // With no option only the one-line summary is printed.
            Assert.Equal("Ready to Print", Run("status").Out.Trim());
            string[] printer = Lines(Run("status", "-p"));
            Assert.Equal("Ready to print: yes", printer[0]);
            Assert.Contains("Label length in dots: 1218", printer);

            Printer.Settings["odometer.headnew"] = "421";
            Assert.Contains("Since head new: 421", Lines(Run("status", "-o")));

            string[] ports = Lines(Run("status", "-r"));
            // The status port is listed as listening on any address.
            Assert.Contains($"{Printer.StatusPort} status 0.0.0.0:0 LISTEN", ports);
            // At least one raw-port connection from loopback is reported as established. Its local
            // port varies, so only the start and end of the line are fixed.
            Assert.Contains(ports, l => l.StartsWith($"{Printer.RawPort} raw 127.0.0.1:") && l.EndsWith(" ESTABLISHED"));
        }

        [Theory]
        [InlineData("media.status", "out", "paper out", "Paper out: yes")]
        [InlineData("head.latch", "open", "head open", "Head open: yes")]
        [InlineData("device.pause", "1", "paused", "Paused: yes")]
        [InlineData("ribbon.status", "out", "ribbon out", "Ribbon out: yes")]
        [InlineData("head.temperature", "hot", "head too hot", "Head too hot: yes")]
        [InlineData("head.temperature", "cold", "head too cold", "Head too cold: yes")]
        public void EachHostStatusFlagIsWhatKeepsThePrinterFromPrinting(string setting, string value, string reason, string line)
        {
            string factory = Printer.Settings[setting];
            // One flag at a time is set, so each summary names exactly one reason.
            Printer.Settings[setting] = value;
            try
            {
                Assert.Equal("Cannot print: " + reason, Run("status").Out.Trim());
                string[] lines = Lines(Run("status", "-p"));
                // Among the detailed lines, only the "Ready to print" line and the flag's own line
                // may match. Every other flag must report something other than ": yes".
                Assert.Equal(new[] { "Ready to print: no", line }, lines.Where(l => l.StartsWith("Ready") || l.EndsWith(": yes")));
            }
            finally
            {
                // Restores the value read before, so later tests see a printer that is ready.
                Printer.Settings[setting] = factory;
            }
        }

        [Theory]
        [InlineData(null)]
        [InlineData("th-TH")]
        public void ClockJobSetsTheLocalTimeWithoutAValue(string culture)
        {
            CultureInfo user = CultureInfo.CurrentCulture;
            Printer.Settings["rtc.time"] = "09:30:00";
            try
            {
                // th-TH uses a Buddhist calendar by default. The date sent must still be the
                // Gregorian MM-dd-yyyy, as compared below.
                CultureInfo.CurrentCulture = culture == null ? user : new CultureInfo(culture);
                Assert.Equal(0, Run("clock").ExitCode);
            }
            finally
            {
                CultureInfo.CurrentCulture = user;
            }
            // The time changing away from 09:30:00 shows the clock was set. The date must then
            // equal today's in the invariant culture.
            Eventually(() => Printer.Settings["rtc.time"] != "09:30:00");
            Assert.Equal(DateTime.Now.ToString("MM-dd-yyyy", CultureInfo.InvariantCulture), Printer.Settings["rtc.date"]);
        }

        [Theory]
        [InlineData("03-01-1990 12:12:12", "03-01-1990", "12:12:12")]
        [InlineData("03-01-1990", "03-01-1990", "09:30:00")]
        [InlineData("12:12:12", "01-15-2024", "12:12:12")]
        public void ClockSetsTheDateTheTimeOrBoth(string value, string date, string time)
        {
            Printer.Settings["rtc.date"] = "01-15-2024";
            Printer.Settings["rtc.time"] = "09:30:00";
            // "-t" accepts date and time together, date alone or time alone. A part that is left
            // out keeps the value set above, as the expected date and time show.
            Assert.Equal(0, Run("clock", "-t", value).ExitCode);
            Eventually(() => Printer.Settings["rtc.date"] == date && Printer.Settings["rtc.time"] == time);
        }

        [Fact]
        public void ClockRefusesAValueInNoneOfTheForms()
        {
            int before = Printer.Log.Count;
            ConsoleCapture run = Run("clock", "-t", "1990-03-01");
            Assert.Equal(1, run.ExitCode);
            Assert.Contains("Invalid date and time \"1990-03-01\": use \"MM-dd-yyyy HH:mm:ss\", \"MM-dd-yyyy\" or \"HH:mm:ss\"", run.Error);
            // No "rtc." setting appears in the log after the refused run, so nothing was sent to
            // the printer.
            Assert.DoesNotContain(Printer.Log.Skip(before), line => line.Contains("rtc."));
        }

        [Theory]
        [InlineData("-p", "printer reset")]
        [InlineData("-n", "network reset")]
        public void ResetJobRestartsThePrinterOrItsNetwork(string option, string note)
        {
            // A short simulated restart, so the test waits at most a fraction of its three-second
            // limit.
            Printer.Settings["standin.restart_pause_ms"] = "200";
            using (ManualResetEventSlim back = new ManualResetEventSlim())
            {
                Action restarted = () => back.Set();
                Printer.Restarted += restarted;
                try
                {
                    Assert.Equal(0, Run("reset", option).ExitCode);
                    Assert.True(back.Wait(3000));
                }
                finally
                {
                    Printer.Restarted -= restarted;
                }
            }
            Assert.Contains(Printer.Log, l => l.EndsWith(" " + note));
        }

        [Theory]
        [InlineData("reset", "Please specify printer or network reset.")]
        [InlineData("default", "Must specify printer, network, or all option.")]
        public void ResetAndDefaultWithNoOptionSaySo(string command, string message)
        {
            ConsoleCapture run = Run(command);
            // A missing option is not an error: the message goes to standard output and the exit
            // code is 0.
            Assert.Equal(0, run.ExitCode);
            Assert.Equal(message, run.Out.Trim());
        }

        [Theory]
        [InlineData("-p", true, false)]
        [InlineData("-n", false, true)]
        [InlineData("-a", true, true)]
        public void DefaultJobRestoresThePrinterTheNetworkOrBothGroups(string option, bool printer, bool network)
        {
            Dictionary<string, string> changed = new Dictionary<string, string>
            {
                ["print.tone"] = "15.0", ["device.friendly_name"] = "shelf",
                ["ip.addr"] = "10.1.2.3", ["wlan.ip.addr"] = "10.9.9.9",
                ["rtc.date"] = "02-02-2002", ["media.status"] = "out", ["odometer.headclean"] = "7",
            };
            // The current values are kept as the expected restored values. They are also put back
            // afterwards.
            Dictionary<string, string> factory = changed.Keys.ToDictionary(k => k, k => Printer.Settings[k]);
            // print.* and device.* belong to the printer group, and ip.* and wlan.* to the network
            // group. Anything else, such as rtc.date, media.status or odometer.headclean, must
            // keep the changed value whatever the option.
            Func<string, bool> restored = name => name.StartsWith("print.") || name.StartsWith("device.") ? printer
                : name.StartsWith("ip.") || name.StartsWith("wlan.") ? network : false;
            foreach (KeyValuePair<string, string> setting in changed)
            {
                Printer.Settings[setting.Key] = setting.Value;
            }
            try
            {
                Assert.Equal(0, Run("default", option).ExitCode);
                // Each changed setting must end up either back at its kept value or still changed,
                // as restored decides.
                Eventually(() => changed.Keys.All(k => Printer.Settings[k] == (restored(k) ? factory[k] : changed[k])));
            }
            finally
            {
                foreach (KeyValuePair<string, string> setting in factory)
                {
                    Printer.Settings[setting.Key] = setting.Value;
                }
            }
        }

        [Theory]
        [InlineData("", "configuration")]
        [InlineData("-n", "network configuration")]
        [InlineData("-f", "directory *:*.*")]
        [InlineData("-a", "configuration|directory *:*.*|network configuration")]
        public void ConfigJobPrintsTheChosenLabelsFromThePrintersState(string option, string labels)
        {
            // A known file on drive E:, so the directory label has something to list.
            Printer.StoreFile("E:LOGO.ZPL", new byte[] { 0x5E, 0x58, 0x5A });
            int before = Printer.Log.Count;
            Assert.Equal(0, Run("config", option).ExitCode);
            string[] expected = labels.Split('|');
            // Each label shows up as its own connection in the log, so the count of " closed"
            // lines since the run shows when all expected labels have been printed.
            Eventually(() => Printer.Log.Skip(before).Count(l => l.EndsWith(" closed")) == expected.Length);
            Dictionary<string, List<string>> printed = Printed(before);
            Assert.Equal(expected, printed.Keys.OrderBy(k => k));
            foreach (KeyValuePair<string, List<string>> label in printed)
            {
                // Only the configuration label shows print.tone. The 10.0 relies on the other
                // tests having restored it.
                Assert.Equal(label.Key == "configuration", label.Value.Contains("print.tone = 10.0"));
                // Both configuration labels show the address, while the directory label shows
                // none. Only the directory label lists the stored file.
                Assert.Equal(!label.Key.StartsWith("directory"), label.Value.Contains("ip.addr = 127.0.0.1"));
                Assert.Equal(label.Key.StartsWith("directory"), label.Value.Contains("E:LOGO.ZPL"));
            }
        }

        /// <summary>The labels the stand-in has logged as printed since the log's line before: name to lines.</summary>
        private Dictionary<string, List<string>> Printed(int before)
        {
            Dictionary<string, List<string>> byClient = new Dictionary<string, List<string>>();
            foreach (string entry in Printer.Log.Skip(before))
            {
                int space = entry.IndexOf(' ');
                // The client part keeps its trailing space. A line with no space gives an empty
                // client and the whole line as text.
                string client = entry.Substring(0, space + 1), text = entry.Substring(space + 1);
                if (text.StartsWith("printed label: "))
                {
                    // "printed label: " is 15 characters, so the label's name starts at index 15.
                    // A new label line starts a fresh list for that client.
                    byClient[client] = new List<string> { text.Substring(15) };
                }
                else if (text.StartsWith("  ") && byClient.ContainsKey(client))
                {
                    // Indented lines belong to the label most recently started on the same client.
                    // Lines before any label, or from other clients, are skipped.
                    byClient[client].Add(text.Trim());
                }
            }
            // Each list's first item is its label's name and the rest are its lines. Two clients
            // printing the same name would make ToDictionary throw.
            return byClient.Values.ToDictionary(l => l[0], l => l.Skip(1).ToList());
        }
    }
}
