/*
 * Tests the weblink command against the fixture's printer, whose settings dictionary the tests set
 * and read directly. Each instance starts a loopback listener on a free port and builds the https
 * URL from it. It also shortens the printer's restart pause and resets WeblinkConfigurator's
 * static time limits to 3000, because the failure test lowers them and they would otherwise carry
 * into later tests. Dispose stops the listener and waits until every "restarting" log line has a
 * matching "restarted", so the next test never meets a printer still restarting.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using Zebra.Sdk.Weblink;

namespace PrinterCli.Tests
{
    public class WeblinkTests : IClassFixture<StandInFixture>, IDisposable
    {
        private readonly StandInFixture fixture;

        /// <summary>The weblink server of the test: a listener the stand-in connects to.</summary>
        private readonly TcpListener server = new TcpListener(IPAddress.Loopback, 0);

        private readonly string url;

        public WeblinkTests(StandInFixture fixture)
        {
            this.fixture = fixture;
            server.Start();
            url = $"https://127.0.0.1:{((IPEndPoint)server.LocalEndpoint).Port}/weblink/";
            // Keeps restarts short so tests finish quickly; the timeout test raises the pause to
            // 1000 to outlast its limit.
            fixture.Printer.Settings["standin.restart_pause_ms"] = "200";
            WeblinkConfigurator.RestartTimeLimit = 3000;
            WeblinkConfigurator.ConnectionTimeLimit = 3000;
        }

        /// <summary>Stops the server and waits until the printer is back from the restarts it began (three seconds at most).</summary>
        public void Dispose()
        {
            server.Stop();
            // Waits at most 150 times 20 ms.
            for (int i = 0; i < 150 && fixture.Printer.Log.Count(l => l == "restarting") > fixture.Printer.Log.Count(l => l == "restarted"); i++)
            {
                Thread.Sleep(20);
            }
        }

        private void SetLocations(string location1, string location2)
        {
            fixture.Printer.Settings["weblink.ip.conn1.location"] = location1;
            fixture.Printer.Settings["weblink.ip.conn2.location"] = location2;
        }

        [Fact]
        public void WeblinkJobPointsThePrinterAtTheServerAndVerifiesItsConnection()
        {
            SetLocations("", "");
            // -v makes the command report each step; only the first ten output lines are compared,
            // in order.
            ConsoleCapture run = ConsoleCapture.Run("weblink", fixture.Address, url, "-v");
            Assert.Equal(0, run.ExitCode);
            Assert.Equal(new[]
            {
                "Connecting to printer", "Retrieving settings", "Configuring weblink settings",
                "Setting weblink.ip.conn1.location to " + url, "Restarting printer", "Connecting to printer",
                "Verifying connection to Zebra Weblink server", "The printer holds 1 connection(s) to the weblink server",
                "", "Printer was successfully configured",
            }, run.Out.Split(new[] { Environment.NewLine }, StringSplitOptions.None).Take(10));
            Assert.Equal(url, fixture.Printer.Settings["weblink.ip.conn1.location"]);
            Assert.Equal("1", fixture.Printer.Settings["weblink.ip.conn1.num_connections"]);
            // Pending is true only when a connection is waiting to be accepted, so it shows the
            // printer really reached the listener.
            Assert.True(server.Pending());
        }

        /// <summary>URL in a starting location stands for the test's URL.</summary>
        [Theory]
        [InlineData(null, "", "", 1)]
        [InlineData(null, "http://127.0.0.1:1/other", "", 2)]
        [InlineData(null, "http://127.0.0.1:1/other", "URL", 2)]
        [InlineData(null, "http://127.0.0.1:1/other", "http://127.0.0.1:1/other", 1)]
        [InlineData("-1", "", "URL", 1)]
        [InlineData("-2", "", "", 2)]
        public void TheLocationIsTheForcedOneElseTheOneWithTheUrlElseTheFirstEmptyElseOne(string option, string location1, string location2, int expected)
        {
            SetLocations(location1.Replace("URL", url), location2.Replace("URL", url));
            string[] args = { "weblink", fixture.Address, url };
            // The option is appended only when given; -1 and -2 force the slot, even when the URL
            // already sits in the other one.
            ConsoleCapture run = ConsoleCapture.Run(option == null ? args : args.Concat(new[] { option }).ToArray());
            Assert.Equal(0, run.ExitCode);
            // Without -v a successful run prints nothing.
            Assert.Equal("", run.Out);
            Assert.Equal(url, fixture.Printer.Settings[$"weblink.ip.conn{expected}.location"]);
            Assert.Equal("1", fixture.Printer.Settings[$"weblink.ip.conn{expected}.num_connections"]);
            string other = expected == 1 ? location2 : location1;
            // The slot not chosen must keep its starting location; for example, the URL forced
            // into slot 1 leaves slot 2 still holding the URL.
            Assert.Equal(other.Replace("URL", url), fixture.Printer.Settings[$"weblink.ip.conn{3 - expected}.location"]);
        }

        [Theory]
        [InlineData(true, "The printer did not come back within")]
        [InlineData(false, "The printer did not connect to the weblink server http://127.0.0.1:1/weblink/ within")]
        public void APrinterThatIsNotBackOrNotConnectedInTimeFailsTheJob(bool restartTooSlow, string message)
        {
            SetLocations("", "");
            if (restartTooSlow)
            {
                // A 1000 ms pause against a restart limit of 1 cannot finish in time.
                fixture.Printer.Settings["standin.restart_pause_ms"] = "1000";
                WeblinkConfigurator.RestartTimeLimit = 1;
            }
            else
            {
                WeblinkConfigurator.ConnectionTimeLimit = 1;
            }
            // The expected message names this URL's server, which is not this test's listener.
            ConsoleCapture run = ConsoleCapture.Run("weblink", fixture.Address, "http://127.0.0.1:1/weblink/");
            Assert.Equal(1, run.ExitCode);
            // StartsWith allows the message to go on after "within".
            Assert.StartsWith(message, run.Error);
        }
    }
}
