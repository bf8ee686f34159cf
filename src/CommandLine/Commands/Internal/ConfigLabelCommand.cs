/*
 * Prints one or more configuration labels on the printer named by the first positional argument.
 * The constructor registers the label-choice options and the connection-type options. Run turns
 * the address and options into a connection string through GetConnectionFromArgs, then calls one
 * or more private helpers. Each helper writes a verbose message and hands the connection string to
 * a PrinterUtil call. HelpMessage, ExpectedArgRange and GetExamples supply the usage text, the
 * argument range and the examples the command framework shows.
 */
using System;
using System.Text;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    internal class ConfigLabelCommand : Command
    {

        /// <summary>
        /// The four label options below are registered together as one group in the constructor,
        /// and Run checks them in a fixed order rather than combining them.
        /// </summary>
        private static Option CONFIG_OPTION =
            new Option("c", "config", "Print the default configuration label");
        private static Option NETWORK_OPTION =
            new Option("n", "network", "Print the network configuration label");
        private static Option FILE_OPTION =
            new Option("f", "files", "Print the directory listing");
        private static Option ALL_OPTION =
            new Option("a", "all", "Print the default configuration, directory listing, and network configuration labels");

        /// <summary>
        /// Position of the printer address among the positional arguments, the one the usage text
        /// shows as &lt;printer&gt;.
        /// </summary>
        private static int PRINTER_INDEX = 0;

        public ConfigLabelCommand()
        {
            options.Add(CONFIG_OPTION);
            options.Add(NETWORK_OPTION);
            options.Add(FILE_OPTION);
            options.Add(ALL_OPTION);
            // Connection-type options come from shared ZebraCommandConstants, so the weblink
            // command accepts the same flags.
            options.Add(ZebraCommandConstants.DRIVER_OPTION);
            options.Add(ZebraCommandConstants.USB_OPTION);
            options.Add(ZebraCommandConstants.TCP_OPTION);
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);

            // The four label options form one OptionGroup, and the shared TCP_USB_GROUP is added
            // alongside it.
            groups.Add(new OptionGroup().CreateGroup(CONFIG_OPTION, NETWORK_OPTION, FILE_OPTION, ALL_OPTION));
            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

        public override string CommandName
        {
            get { return "config"; }
        }

        public override string Description
        {
            get { return "Prints the configuration label."; }
        }

        /// <summary>
        /// The connection string is resolved once and reused for every label printed in this call.
        /// </summary>
        public override void Run(ParsedArguments opts)
        {
            string printerAddress = opts.GetArg(PRINTER_INDEX);
            string connectionString = GetConnectionFromArgs(opts, printerAddress);

            // Options are checked in the order network, files, all. Passing both --network and
            // --files prints only the network label, and with none of the four the default
            // configuration label prints.
            if (opts.ContainsOption(NETWORK_OPTION))
            {
                PrintNetworkConfigLabel(printerAddress, connectionString);
            }
            else if (opts.ContainsOption(FILE_OPTION))
            {
                PrintDirectoryLabel(printerAddress, connectionString);
            }
            else if (opts.ContainsOption(ALL_OPTION))
            {
                // With --all, the labels print in the order default configuration, directory
                // listing, network configuration, each as a separate PrinterUtil call on the same
                // connection string.
                PrintDefaultConfigLabel(printerAddress, connectionString);
                PrintDirectoryLabel(printerAddress, connectionString);
                PrintNetworkConfigLabel(printerAddress, connectionString);
            }
            else
            {
                PrintDefaultConfigLabel(printerAddress, connectionString);
            }
        }

        /// <summary>
        /// The address is used only in the message text; the printer is reached through
        /// connectionString.
        /// </summary>
        private void PrintDefaultConfigLabel(String address, string connectionString)
        {
            VerboseFormatPrint("Printing default configuration label on {0}\n", address);
            PrinterUtil.PrintConfigLabel(connectionString);
        }

        private void PrintDirectoryLabel(String address, string connectionString)
        {
            VerboseFormatPrint("Printing directory listing on {0}\n", address);
            PrinterUtil.PrintDirectoryLabel(connectionString);
        }

        private void PrintNetworkConfigLabel(String address, string connectionString)
        {
            VerboseFormatPrint("Printing network configuration label on {0}\n", address);
            PrinterUtil.PrintNetworkConfigLabel(connectionString);
        }

        public override string HelpMessage
        {
            get
            {
                // Replaces the default usage line with one that shows the required <printer>
                // argument before the options.
                return GetDefaultHelpWithCustomUsage(
                    String.Format("usage: {0} {1} <printer> [<options>]\n",
                        ZebraCommandConstants.CMD_PREFIX, CommandName));
            }
        }

        protected override Range ExpectedArgRange
        {
            get
            {
                return ZebraCommandConstants.ONE_ARG_RANGE;
            }
        }

        /// <summary>
        /// Each example pairs a description line with a tab-indented command line built from
        /// CMD_PREFIX, CommandName and option long names, so a renamed option shows up here
        /// automatically. The last line has no trailing newline.
        /// </summary>
        public override string GetExamples()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Print a config label via ZDesigner Driver connected printer\n");
            sb.AppendFormat("\t{0} {1} \"ZDesigner QLn320\" --{2}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, ZebraCommandConstants.DRIVER_OPTION.LongName);
            sb.Append("Print a config label via Bluetooth connected printer\n");
            sb.AppendFormat("\t{0} {1} 11:22:33:44:55:66 --{2}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, ZebraCommandConstants.BLUETOOTH_OPTION.LongName);
            sb.Append("Print directory listing on a printer\n");
            sb.AppendFormat("\t{0} {1} 1.2.3.4 --{2}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, FILE_OPTION.LongName);
            sb.Append("Print network configuration via port 6101\n");
            sb.AppendFormat("\t{0} {1} 1.2.3.4:6101 --{2}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, NETWORK_OPTION.LongName);
            sb.Append("Print all labels on a printer with verbose mode\n");
            sb.AppendFormat("\t{0} {1} 1.2.3.4 --{2} --{3}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, ALL_OPTION.LongName, ZebraCommandConstants.VERBOSE_OPTION.LongName);
            sb.Append("Print all labels on a printer with verbose mode via Driverless USB\n");
            // The doubled backslashes in the C# literal print as single backslashes in the example
            // path.
            sb.AppendFormat("\t{0} {1} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" --{2} --{3}", ZebraCommandConstants.CMD_PREFIX, CommandName, ALL_OPTION.LongName, ZebraCommandConstants.VERBOSE_OPTION.LongName);
            return sb.ToString();
        }
    }
}
