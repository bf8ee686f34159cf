/*
 * Implements the "loadprofile" command, which loads a profile file onto a printer over the
 * connection named by the first argument. Run maps the deletion flags to a FileDeletionOption:
 * --dAll is checked before --dClone, and anything else means keep all files. It then hands the
 * connection, the profile path, that option and the verbose flag to PrinterUtil.LoadProfile.
 */
namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    using System;
    using Zebra.Sdk.CommandLine.Internal;
    using Zebra.Sdk.Printer;
    using Zebra.Sdk.Util.Internal;
    using System.Text;

    /// <summary>
    /// This command will load a profile on the remote printer
    /// input parameters:
    /// &lt;conn&gt; &lt;profileFile&gt;
    /// </summary>
    internal class LoadProfileCommand : Command
    {

        /// <summary>
        /// The three deletion flags are put into one OptionGroup in the constructor, but Run
        /// decides between them by checking in a fixed order.
        /// </summary>
        static private Option DELETE_ALL_OPTION = new Option("a", "dAll", "Delete all files from printer before loading profile");
        static private Option DELETE_CLONABLE_OPTION = new Option("c", "dClone", "Delete clonable files form the printer before loading the profile");
        /// <summary>
        /// Run never tests this flag. It falls to the final else, which gives the same
        /// KEEP_ALL_FILES result as passing no deletion flag at all.
        /// </summary>
        static private Option DELETE_NONE_OPTION = new Option("n", "dNone", "Delete no files");

        /// <summary>
        /// The connection comes first and the profile file path second.
        /// </summary>
        static private int CONNECTION_ARG_INDEX = 0;
        static private int PROFILE_PATH_INDEX = 1;

        
        public LoadProfileCommand()
        {
        	options.Add(DELETE_ALL_OPTION);
        	options.Add(DELETE_CLONABLE_OPTION);
            options.Add(DELETE_NONE_OPTION);

            options.Add(ZebraCommandConstants.TCP_OPTION);
			options.Add(ZebraCommandConstants.DRIVER_OPTION);
            options.Add(ZebraCommandConstants.USB_OPTION);
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);

            groups.Add(new OptionGroup().CreateGroup(new Option[]{DELETE_ALL_OPTION, DELETE_CLONABLE_OPTION, DELETE_NONE_OPTION}));
            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

        /// <summary>
        /// Gets the command name.
        /// </summary>
        public override String CommandName
        {
            get
            {
                return "loadprofile";
            }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        public override String Description
        {
            get
            {
                return "Loads profile onto printer.";
            }
        }

        /// <summary>
        /// Runs the command with the given arguments.
        /// Exceptions may be thrown, and are handled by Run(args) method
        /// </summary>
        /// <param name="opts">The options to run these commands with.</param>
        public override void Run(ParsedArguments opts)
        {
        	FileDeletionOption option;
			// Precedence is all, then clonable, then keep. If both --dAll and --dClone reached
			// here, every file would be deleted; with no deletion flag the result is
			// KEEP_ALL_FILES.
			if (opts.ContainsOption(DELETE_ALL_OPTION))
			{
				VerbosePrint("Loading profile, deleting all current files");
				option = FileDeletionOption.DELETE_ALL_PRINTER_FILES;
			}
			else if (opts.ContainsOption(DELETE_CLONABLE_OPTION))
			{
				VerbosePrint("Loading profile, deleting clonable files");
				option = FileDeletionOption.DELETE_CLONABLE_PRINTER_FILES;
			}
			else
			{
				VerbosePrint("Loading profile, keeping all current files");
				option = FileDeletionOption.KEEP_ALL_FILES;
			}
			
			// The profile path is forwarded as given, and both verbose messages print before
			// GetConnectionFromArgs is called.
			String profilePath = opts.GetArg(PROFILE_PATH_INDEX);
			VerbosePrint(String.Format("Reading profile file {0}", profilePath));
			
			String connectionArgument = opts.GetArg(CONNECTION_ARG_INDEX);
			VerbosePrint(String.Format("Loading profile onto printer at {0}", connectionArgument));
			
			// The chosen deletion option and isVerbose pass straight through. The finishing
			// message prints only if LoadProfile returns normally.
			PrinterUtil.LoadProfile(GetConnectionFromArgs(opts, connectionArgument), profilePath, 
				option, isVerbose);
			VerbosePrint("Finished loading profile");
        }

        /// <summary>
        /// Uses the shared two-argument range, matching the connection and profile path that Run
        /// reads.
        /// </summary>
        protected override Range ExpectedArgRange
        {
            get
            {
                return ZebraCommandConstants.TWO_ARG_RANGE;
            }
        }

        public override string HelpMessage
        {
            get
            {
                return GetDefaultHelpWithCustomUsage(String.Format("usage: {0} {1} <printer> <profileFile> [<options>]",
                        ZebraCommandConstants.CMD_PREFIX, CommandName));
            }
        }

        /// <summary>
        /// Examples cover each deletion flag and each connection type; the last line has no
        /// trailing newline.
        /// </summary>
        public override String GetExamples()
        {
            StringBuilder examples = new StringBuilder();
            examples.Append("Load profile onto a printer, keeping all current files\n");
            examples.Append(String.Format("\t{0} {1} 1.2.3.4 profile.zprofile --{2}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, DELETE_NONE_OPTION.LongName));

            examples.Append("Load profile onto a printer over port 9100, deleting clonable files\n");
            examples.Append(String.Format("\t{0} {1} 1.2.3.4 profile.zprofile --{2}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, DELETE_CLONABLE_OPTION.LongName));

            examples.Append("Load profile onto a printer via ZDesigner Driver, deleting all files using verbose mode\n");
            examples.Append(String.Format("\t{0} {1} \"ZDesigner QLn320\" profile.zprofile --{2} --{3} --{4}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, DELETE_ALL_OPTION.LongName, ZebraCommandConstants.DRIVER_OPTION.LongName, ZebraCommandConstants.VERBOSE_OPTION.LongName));

            examples.Append("Load profile onto a printer via Driverless USB, deleting all files\n");
            examples.Append(String.Format("\t{0} {1} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" profile.zprofile --{2}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, DELETE_ALL_OPTION.LongName));

            examples.Append("Load profile onto a printer via Bluetooth, deleting all files\n");
            examples.Append(String.Format("\t{0} {1} BT:11:22:33:44:55:66 profile.zprofile --{2}", ZebraCommandConstants.CMD_PREFIX, CommandName, DELETE_ALL_OPTION.LongName));
            
            return examples.ToString();
        }
    }
}
