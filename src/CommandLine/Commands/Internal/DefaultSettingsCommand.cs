/*
 * Restores printer defaults, network defaults or both on the printer named by the single
 * positional argument. Run builds one connection string from the address and the connection
 * options, then picks a branch from the printer, network or all flags. The private helpers each
 * log a verbose message and call the matching PrinterUtil restore method. The all flag calls both
 * helpers, printer settings first.
 */
using System;
using System.Text;

using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    internal class DefaultSettingsCommand : Command
    {
        /// <summary>
        /// The three flags take no argument; only their presence matters.
        /// </summary>
        private static Option PRINTER_OPTION = new Option("p", "printer", "Default printer");
        private static Option NETWORK_OPTION = new Option("n", "network", "Default network");
        private static Option ALL_OPTION = new Option("a", "all", "Default all");

        private static int CONNECTION_ARG_INDEX = 0;

        public DefaultSettingsCommand()
        {
            options.Add(PRINTER_OPTION);
            options.Add(NETWORK_OPTION);
            options.Add(ALL_OPTION);
            options.Add(ZebraCommandConstants.DRIVER_OPTION);
            options.Add(ZebraCommandConstants.USB_OPTION);
            options.Add(ZebraCommandConstants.TCP_OPTION);
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);

            // Groups the three flags together. If several are still present, Run checks printer,
            // then network, then all, and only the first found is acted on.
            groups.Add(new OptionGroup().CreateGroup(new Option[] { PRINTER_OPTION, NETWORK_OPTION, ALL_OPTION }));
            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

        public override string CommandName
        {
            get { return "default"; }
        }

        public override string Description
        {
            get { return "Restore printer defaults."; }
        }

        public override void Run(ParsedArguments opts)
        {
            String printerAddress = opts.GetArg(CONNECTION_ARG_INDEX);
            // The connection string is built before any flag is checked, so it is built even when
            // no flag is given.
            String connectionString = GetConnectionFromArgs(opts, printerAddress);

            // if you want to reset the printer
            if(opts.ContainsOption(PRINTER_OPTION))
            {
                // The printer flag comes first. For example, --printer --network restores only the
                // printer settings here.
                RestoreDefaults(printerAddress, connectionString);
            }
            // if you want to reset the Ethernet settings
            else if (opts.ContainsOption(NETWORK_OPTION))
            {
                RestoreNetworkDefaults(printerAddress, connectionString);
            }
            // if you want to both
            else if (opts.ContainsOption(ALL_OPTION))
            {
                // Printer defaults run before network defaults, on the same connection string. If
                // the first call throws, the second is never made.
                RestoreDefaults(printerAddress, connectionString);
                RestoreNetworkDefaults(printerAddress, connectionString);
            }
            // if you didn't specify any of the flags
            else
            {
                // Written to the console whether or not verbose mode is on. No exception is
                // thrown, so the command returns normally.
                Console.WriteLine("Must specify printer, network, or all option.");
            }
        }

        /// <summary>
        /// The address is used only in the verbose message; the restore itself uses the connection
        /// string.
        /// </summary>
        private void RestoreNetworkDefaults(String address, String connectionString)
        {
            // default network settings.
            VerboseFormatPrint("Restoring network defaults on {0}\n", address);
            PrinterUtil.RestoreNetworkDefaults(connectionString);
        }

        /// <summary>
        /// Same shape as RestoreNetworkDefaults, but calls PrinterUtil.RestorePrinterDefaults.
        /// </summary>
        private void RestoreDefaults(String address, String connectionString)
        {
            // default printer settings.
            VerboseFormatPrint("Restoring print defaults on {0}\n", address);
            PrinterUtil.RestorePrinterDefaults(connectionString);
        }

        public override string HelpMessage
        {
            get { return GetDefaultHelpWithCustomUsage(String.Format("usage:{0} {1} <printer> [<options>]\n", ZebraCommandConstants.CMD_PREFIX, CommandName)); }
        }

        protected override Range ExpectedArgRange
        {
            // Exactly one positional argument, the printer, read at CONNECTION_ARG_INDEX.
            get { return ZebraCommandConstants.ONE_ARG_RANGE; }
        }

        public override string GetExamples()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Default the printer\n");
            sb.AppendFormat("\t{0} {1} 192.168.1.2 --{2}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, PRINTER_OPTION.LongName);
            sb.Append("Default the network\n");
            sb.AppendFormat("\t{0} {1} 192.168.1.2 --{2}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, NETWORK_OPTION.LongName);
            sb.Append("Default the printer and network\n");
            sb.AppendFormat("\t{0} {1} 192.168.1.2 --{2}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, ALL_OPTION.LongName);
            sb.Append("Default the printer via ZDesigner Driver using verbose mode\n");
            // The driver example also passes the verbose option so that the helpers' messages are
            // shown.
            sb.AppendFormat("\t{0} {1} \"ZDesigner QLn320\" --{2} --{3} --{4}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, PRINTER_OPTION.LongName, ZebraCommandConstants.DRIVER_OPTION.LongName,ZebraCommandConstants.VERBOSE_OPTION.LongName);
            sb.Append("Default the printer via Driverless USB using verbose mode\n");
            sb.AppendFormat("\t{0} {1} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" --{2} --{3}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, PRINTER_OPTION.LongName, ZebraCommandConstants.VERBOSE_OPTION.LongName);
            sb.Append("Default the printer via Bluetooth using verbose mode\n");
            sb.AppendFormat("\t{0} {1} 11:22:33:44:55:66 --{2} --{3}", ZebraCommandConstants.CMD_PREFIX, CommandName, PRINTER_OPTION.LongName, ZebraCommandConstants.VERBOSE_OPTION.LongName);
            return sb.ToString();
        }
    }
}
