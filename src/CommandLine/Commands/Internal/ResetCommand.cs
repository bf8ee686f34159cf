/*
 * Implements the "reset" command, which resets either a whole printer or just its network. Run
 * builds the connection from the single positional argument. It then calls
 * PrinterUtil.ResetPrinter when --printer is present or PrinterUtil.ResetNetwork when --network
 * is. Otherwise it only prints a prompt asking for one of them.
 */
using System;
using System.Text;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    /// <summary>
    /// This command will reset the printer or the network based on the given command
    /// </summary>
    internal class ResetCommand : Command
    {
        /// <summary>
        /// The constructor puts the two reset flags into one OptionGroup; Run checks --printer
        /// first.
        /// </summary>
        static private Option PRINTER_OPTION = new Option("p", "printer", "Reset the printer");
        static private Option NETWORK_OPTION = new Option("n", "network", "Reset the network");
        /// <summary>
        /// The connection is the only positional argument.
        /// </summary>
        static private int CONNECTION_ARG_INDEX = 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResetCommand"/> class.
        /// </summary>
        public ResetCommand()
        {
        	options.Add(PRINTER_OPTION);
        	options.Add(NETWORK_OPTION);

			options.Add(ZebraCommandConstants.TCP_OPTION);
			options.Add(ZebraCommandConstants.DRIVER_OPTION);
            options.Add(ZebraCommandConstants.USB_OPTION);
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);

            groups.Add(new OptionGroup().CreateGroup(new Option[]{PRINTER_OPTION, NETWORK_OPTION}));
            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }



        
        /// <summary>
        /// Gets the command name.
        /// </summary>
        public override String CommandName
        {
            get
            {
                return "reset";
            }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        public override String Description
        {
            get
            {                
                return "Resets a printer.";
            }
        }

        /// <summary>
        /// Runs the command with the given arguments
        /// </summary>
        /// <param name="opts">The options to run these commands with.</param>
        public override void Run(ParsedArguments opts)
        {
            String connectionArgument = opts.GetArg(CONNECTION_ARG_INDEX);
            // GetConnectionFromArgs is called before the flags are inspected, so it runs even when
            // no reset flag was given and nothing is reset.
            var connectionString = GetConnectionFromArgs(opts, connectionArgument);
            // --printer takes precedence: if both flags arrived, only the printer reset runs.
            if (opts.ContainsOption(PRINTER_OPTION))
            {
                VerbosePrint(String.Format("Resetting printer {0}", connectionArgument));
                PrinterUtil.ResetPrinter(connectionString);
            }
            else if (opts.ContainsOption(NETWORK_OPTION))
            {
                VerbosePrint(String.Format("Resetting network on {0}", connectionArgument));
                PrinterUtil.ResetNetwork(connectionString);
            }
            else
            {
                // A missing flag is not treated as an error: the command prints a prompt and
                // returns normally instead of throwing.
                VerbosePrint("No option specified.");
                Console.WriteLine("Please specify printer or network reset.");
            }
        }

        protected override Range ExpectedArgRange
        {
            get
            {
                // The shared one-argument range matches the connection that Run reads.
                return ZebraCommandConstants.ONE_ARG_RANGE;
            }
        }

        public override string HelpMessage
        {
            get
            {
                // Only the usage line is custom; the rest of the help comes from
                // GetDefaultHelpWithCustomUsage.
                return GetDefaultHelpWithCustomUsage(String.Format("usage: {0} {1} <printer> [<options>]\n",
                        ZebraCommandConstants.CMD_PREFIX, CommandName));
            }
        }

        /// <summary>
        /// Examples pair each reset flag with a connection type; the last line has no trailing
        /// newline.
        /// </summary>
        public override String GetExamples()
        {
            StringBuilder examples = new StringBuilder();
            examples.Append("Reset a printer:\n");
            examples.Append(String.Format("\t{0} {1} 1.2.3.4 --{2}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, PRINTER_OPTION.LongName));

            examples.Append("Reset the network on a printer\n");
            examples.Append(String.Format("\t{0} {1} 1.2.3.4 --{2}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, NETWORK_OPTION.LongName));

            examples.Append("Reset a printer via ZDesigner Driver with verbose mode\n");
            examples.Append(String.Format("\t{0} {1} \"ZDesigner QLn320\" --{2} --{3} --{4}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, PRINTER_OPTION.LongName, ZebraCommandConstants.DRIVER_OPTION.LongName, ZebraCommandConstants.VERBOSE_OPTION.LongName));

            examples.Append("Reset a printer via Driverless USB\n");
            examples.Append(String.Format("\t{0} {1} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" --{2}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, PRINTER_OPTION.LongName));

            examples.Append("Reset a printer via Bluetooth\n");
            examples.Append(String.Format("\t{0} {1} BT:11:22:33:44:55:66 --{2}", ZebraCommandConstants.CMD_PREFIX, CommandName, PRINTER_OPTION.LongName));

            return examples.ToString();
        }
    }
}
