/*
 * Points a printer at a weblink server URL. Run reads the printer and the URL from the two
 * positional arguments and builds a Connection through the overridable CreateConnection. It then
 * picks a WeblinkAddressStrategy from the force options and hands all of this to
 * WeblinkConfigurator.Configure. The configurator reports back through a nested
 * WeblinkStateUpdater, whose two delegates Run replaces with lambdas that print state messages
 * from the messages table and pass progress text through. The remaining members supply the command
 * name, usage text, argument range and examples.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Util.Internal;
using Zebra.Sdk.Weblink;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    internal class ConfigureWeblinkCommand : Command
    {
        /// <summary>
        /// The printer comes first and the URL second, matching the usage text in HelpMessage.
        /// </summary>
        private static int CONNECTION_ARG_INDEX = 0;
        private static int WEBLINK_ADDRESS_INDEX = 1;

        /// <summary>
        /// The short names "1" and "2" are typed as -1 and -2, as one of the examples shows.
        /// </summary>
        private static Option FORCE_CONNECTION_1_OPTION =
            new Option("1", "force_location_1", "Force configuration of weblink location 1");
        private static Option FORCE_CONNECTION_2_OPTION =
            new Option("2", "force_location_2", "Force configuration of weblink location 2");

        /// <summary>
        /// Maps each configurator state to the line printed when that state is entered; Connect and
        /// ConnectAfterRestart share the same text. Run looks states up with the indexer, so a
        /// state with no entry here would throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<WeblinkConfigurationState, string> messages
             = new Dictionary<WeblinkConfigurationState, string>()
            {
                { WeblinkConfigurationState.Connect, "Connecting to printer" },
                { WeblinkConfigurationState.RetrieveSettings, "Retrieving settings" },
                { WeblinkConfigurationState.ConfigureSettings, "Configuring weblink settings" },
                { WeblinkConfigurationState.Restart,  "Restarting printer" },
                { WeblinkConfigurationState.ConnectAfterRestart, "Connecting to printer" },
                { WeblinkConfigurationState.VerifyConnection, "Verifying connection to Zebra Weblink server" }
            };

        /// <summary>
        /// Set in Run from CreateConnection and protected, so derived classes can reach the
        /// connection.
        /// </summary>
        protected Connection conn;

        public ConfigureWeblinkCommand()
        {
            options.Add(FORCE_CONNECTION_1_OPTION);
            options.Add(FORCE_CONNECTION_2_OPTION);
            options.Add(ZebraCommandConstants.DRIVER_OPTION);
            options.Add(ZebraCommandConstants.USB_OPTION);
            options.Add(ZebraCommandConstants.TCP_OPTION);
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);

            // Unlike the config command, no option group is registered for the two force options.
            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

        public override string CommandName
        {
            get { return "weblink"; }
        }

        public override string Description
        {
            get { return "Configures the weblink address."; }
        }

        public override void Run(ParsedArguments opts)
        {
            string weblinkAddress = opts.GetArg(WEBLINK_ADDRESS_INDEX);
            string connectionString = GetConnectionFromArgs(opts, opts.GetArg(CONNECTION_ARG_INDEX));
            // Going through the virtual CreateConnection lets a subclass supply its own Connection
            // for the configurator.
            conn = CreateConnection(connectionString);

            WeblinkConfigurator configurator = new WeblinkConfigurator(conn);
            // Either is used when neither force option is given. If both are given, the location 2
            // check runs last, so location 2 wins.
            WeblinkAddressStrategy strategy = WeblinkAddressStrategy.Either;
            if (opts.ContainsOption(FORCE_CONNECTION_1_OPTION))
            {
                strategy = WeblinkAddressStrategy.Location1;
            }
            if (opts.ContainsOption(FORCE_CONNECTION_2_OPTION))
            {
                strategy = WeblinkAddressStrategy.Location2;
            }
            try
            {
                // Captured by the updateState lambda so that repeated callbacks for the same state
                // print its message only once.
                WeblinkConfigurationState? lastState = null;
                configurator.Configure(weblinkAddress, strategy, new WeblinkStateUpdater
                {
                    updateState = (newState) =>
                    {
                        // Status is read at callback time, so the same callback prints step
                        // messages while configuration is in progress and the success lines once
                        // it has succeeded. Any other status prints nothing.
                        if (configurator.Status == ConfigurationStatus.InProgress)
                        {
                            // Example: callbacks Connect, Connect, RetrieveSettings print
                            // "Connecting to printer" and then "Retrieving settings".
                            if (!lastState.HasValue || lastState != newState)
                            {
                                lastState = newState;
                                VerbosePrint(messages[newState]);
                            }
                        }
                        else if (configurator.Status == ConfigurationStatus.Succeeded)
                        {
                            // A blank line separates the step messages from the final success
                            // message.
                            VerbosePrint("");
                            VerbosePrint("Printer was successfully configured");
                        }
                    },
                    progressUpdate = (message) =>
                    {
                        // Progress text is printed as received, with no deduplication.
                        VerbosePrint(message);
                    }
                });
            }
            catch (ZebraWeblinkException)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds the connection from the resolved string with ConnectionBuilder; overriding this
        /// method changes how the connection is created.
        /// </summary>
        protected virtual Connection CreateConnection(string connectionDetails)
        {
            return ConnectionBuilder.Build(connectionDetails);
        }

        protected override Range ExpectedArgRange
        {
            get { return ZebraCommandConstants.TWO_ARG_RANGE; }
        }

        public override string HelpMessage
        {
            get
            {
                return GetDefaultHelpWithCustomUsage(String.Format("usage: {0} {1} <printer> <URL> [<options>]\n", ZebraCommandConstants.CMD_PREFIX, CommandName));
            }
        }

        /// <summary>
        /// Follows the same pattern as the config command's examples. The Driverless USB example
        /// passes no connection-type flag, and the last line has no trailing newline.
        /// </summary>
        public override string GetExamples()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Configure weblink via ZDesigner Driver\n");
            sb.Append(String.Format("\t{0} {1} \"ZDesigner QLn320\" https://myserver/zebra/weblink/ --{2}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, ZebraCommandConstants.DRIVER_OPTION.LongName));
            sb.Append("Configure weblink via network\n");
            sb.Append(String.Format("\t{0} {1} 1.2.3.4 https://myserver/zebra/weblink/ --{2}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, ZebraCommandConstants.TCP_OPTION.LongName));
            sb.Append("Configure weblink via network, forcing location 1, with verbose logging\n");
            sb.Append(String.Format("\t{0} {1} 1.2.3.4 https://myserver/zebra/weblink/ --{2} -1 --{3}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, ZebraCommandConstants.TCP_OPTION.LongName, ZebraCommandConstants.VERBOSE_OPTION.LongName));
            sb.Append("Configure weblink via Driverless USB\n");
            sb.Append(String.Format("\t{0} {1} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" https://myserver/zebra/weblink/ \n", ZebraCommandConstants.CMD_PREFIX, CommandName));
            sb.Append("Configure weblink via Bluetooth\n");
            sb.Append(String.Format("\t{0} {1} 11:22:33:44:55:66 https://myserver/zebra/weblink/ --{2}", ZebraCommandConstants.CMD_PREFIX, CommandName, ZebraCommandConstants.BLUETOOTH_OPTION.LongName));
            return sb.ToString();
        }
        /// <summary>
        /// Adapter that turns the abstract updater's two override methods into assignable
        /// delegates, so Run can supply behavior through an object initializer.
        /// </summary>
        internal class WeblinkStateUpdater : WeblinkConfigurationStateUpdater
        {
            internal Action<WeblinkConfigurationState> updateState;
            internal Action<string> progressUpdate;

            internal WeblinkStateUpdater()
            {
                // Run's object initializer assigns both fields after this constructor runs,
                // replacing these defaults before Configure receives the updater.
                updateState = (WeblinkConfigurationState newState) => UpdateState(newState);
                progressUpdate = (string message) => ProgressUpdate(message);
            }

            /// <summary>
            /// Forwards to whatever delegate updateState currently holds.
            /// </summary>
            public override void UpdateState(WeblinkConfigurationState newState)
            {
                updateState(newState);
            }

            /// <summary>
            /// Forwards to whatever delegate progressUpdate currently holds.
            /// </summary>
            public override void ProgressUpdate(string message)
            {
                progressUpdate(message);
            }
        }
    }
}
