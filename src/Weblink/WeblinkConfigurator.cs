using System;
using System.Diagnostics;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.Weblink
{
    /// <summary>
    /// Points a printer at a weblink server: sets the address into weblink location 1 or 2 (SGD
    /// weblink.ip.connN.location), restarts the printer and waits until it holds a connection to the
    /// server (weblink.ip.connN.num_connections).
    /// </summary>
    public class WeblinkConfigurator
    {
        /// <summary>
        /// How long to wait between two looks at the printer.
        /// </summary>
        private const int POLL_INTERVAL = 250;

        private readonly Connection connection;

        public WeblinkConfigurator(Connection c)
        {
            connection = c;
        }

        /// <summary>
        /// How long the printer may take to come back after its restart, in milliseconds.
        /// </summary>
        public static int RestartTimeLimit { get; set; } = 120000;

        /// <summary>
        /// How long the printer, once back, may take to connect to the server, in milliseconds.
        /// </summary>
        public static int ConnectionTimeLimit { get; set; } = 60000;

        public ConfigurationStatus Status { get; private set; }

        /// <summary>
        /// Runs every step, reporting each to the updater, and closes the connection. A step that fails
        /// throws ZebraWeblinkException naming it.
        /// </summary>
        public void Configure(string weblinkAddress, WeblinkAddressStrategy strategy, WeblinkConfigurationStateUpdater updater)
        {
            Status = ConfigurationStatus.InProgress;
            try
            {
                updater.UpdateState(WeblinkConfigurationState.Connect);
                Step("Could not connect to the printer", () => connection.Open());

                updater.UpdateState(WeblinkConfigurationState.RetrieveSettings);
                string[] locations = null;
                Step("Could not retrieve the weblink settings", () => locations = SGD.GET(new[] { Location(1), Location(2) }, connection));
                int slot = ChooseLocation(weblinkAddress, strategy, locations);

                updater.UpdateState(WeblinkConfigurationState.ConfigureSettings);
                updater.ProgressUpdate($"Setting {Location(slot)} to {weblinkAddress}");
                Step("Could not configure the weblink settings", () => SGD.SET(Location(slot), weblinkAddress, connection));

                updater.UpdateState(WeblinkConfigurationState.Restart);
                Step("Could not restart the printer", () => PrinterUtil.ResetPrinter(connection));
                connection.Close();

                updater.UpdateState(WeblinkConfigurationState.ConnectAfterRestart);
                WaitFor(RestartTimeLimit, $"The printer did not come back within {RestartTimeLimit / 1000.0} seconds of its restart", () =>
                {
                    try
                    {
                        connection.Open();
                        return true;
                    }
                    catch (ConnectionException)
                    {
                        return false;
                    }
                });

                updater.UpdateState(WeblinkConfigurationState.VerifyConnection);
                string count = null;
                WaitFor(ConnectionTimeLimit, $"The printer did not connect to the weblink server {weblinkAddress} within {ConnectionTimeLimit / 1000.0} seconds", () =>
                {
                    Step("Could not verify the connection to the weblink server", () => count = SGD.GET(Connections(slot), connection));
                    return int.TryParse(count, out int n) && n > 0;
                });
                updater.ProgressUpdate($"The printer holds {count} connection(s) to the weblink server");

                Status = ConfigurationStatus.Succeeded;
                updater.UpdateState(WeblinkConfigurationState.VerifyConnection);
            }
            catch
            {
                Status = ConfigurationStatus.Failed;
                throw;
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// The location forced by the strategy; with Either, the one that holds the address already, else
        /// the first empty one, else location 1.
        /// </summary>
        private static int ChooseLocation(string weblinkAddress, WeblinkAddressStrategy strategy, string[] locations)
        {
            if (strategy != WeblinkAddressStrategy.Either)
            {
                return strategy == WeblinkAddressStrategy.Location1 ? 1 : 2;
            }
            int index = Array.IndexOf(locations, weblinkAddress);
            if (index < 0)
            {
                index = Array.IndexOf(locations, "");
            }
            return index < 0 ? 1 : index + 1;
        }

        private static string Location(int slot)
        {
            return $"weblink.ip.conn{slot}.location";
        }

        private static string Connections(int slot)
        {
            return $"weblink.ip.conn{slot}.num_connections";
        }

        /// <summary>
        /// Runs the step, turning a connection failure into a ZebraWeblinkException that starts with the message.
        /// </summary>
        private static void Step(string message, Action step)
        {
            try
            {
                step();
            }
            catch (ConnectionException e)
            {
                throw new ZebraWeblinkException($"{message}: {e.Message}", e);
            }
        }

        /// <summary>
        /// Looks, every poll interval, until done says so; past the time limit throws ZebraWeblinkException
        /// with the message.
        /// </summary>
        private static void WaitFor(int timeLimit, string message, Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            do
            {
                Sleeper.Sleep(POLL_INTERVAL);
                if (done())
                {
                    return;
                }
            }
            while (watch.ElapsedMilliseconds < timeLimit);
            throw new ZebraWeblinkException(message);
        }
    }
}
