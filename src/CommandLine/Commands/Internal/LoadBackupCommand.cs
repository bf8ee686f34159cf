/*
 * Implements the "loadbackup" command, which pushes a local backup file onto a printer. Run reads
 * the connection argument and the backup path and logs both in verbose mode. It then passes the
 * connection built by GetConnectionFromArgs, the path and the verbose flag to
 * PrinterUtil.LoadBackup. The description warns that existing printer files are deleted.
 */
using System;
using System.Text;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
	/// <summary>
	/// This command loads a backup onto a remote printer
	/// input parameters:
	/// &lt;conn&gt; &lt;backupFile&gt;
	/// </summary>
	internal class LoadBackupCommand : Command
	{
		/// <summary>
		/// Only connection-type options are registered; no option changes how the backup is
		/// applied.
		/// </summary>
		public LoadBackupCommand()
		{
			options.Add(ZebraCommandConstants.TCP_OPTION);
			options.Add(ZebraCommandConstants.DRIVER_OPTION);
			options.Add(ZebraCommandConstants.USB_OPTION);
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);

            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
		}

		/// <summary>
		/// Positional order is fixed: the printer connection comes first and the backup file path
		/// second.
		/// </summary>
		static private int CONNECTION_ARG_INDEX = 0;
		static private int BACKUP_FILE_INDEX = 1;


		/// <summary>
		/// Gets the command name.
		/// </summary>
		public override String CommandName
		{
			get
			{
				return "loadbackup";
			}
		}

		/// <summary>
		/// Gets the description.
		/// </summary>
		public override String Description
		{
			get
			{
				return "Loads backup onto printer. Will delete existing printer files.";
			}
		}

		/// <summary>
		/// Runs the command with the given arguments.
		/// Exceptions may be thrown, and are handled by Run(args) method
		/// </summary>
		/// <param name="opts">The options to run these commands with.</param>
		public override void Run(ParsedArguments opts)
		{
			// The path is not checked here; it goes to PrinterUtil.LoadBackup exactly as given.
			String backupPath = opts.GetArg(BACKUP_FILE_INDEX);
			VerbosePrint(String.Format("Reading backup file {0}", backupPath));

			String connectionArgument = opts.GetArg(CONNECTION_ARG_INDEX);
			VerbosePrint(String.Format("Loading backup onto printer at {0}", connectionArgument));

			// isVerbose is forwarded so the load itself can follow the verbose setting. The
			// closing message prints only if LoadBackup returns without throwing.
			PrinterUtil.LoadBackup(GetConnectionFromArgs(opts, connectionArgument), backupPath, isVerbose);
			VerbosePrint("Finished loading backup");
		}

		protected override Range ExpectedArgRange
		{
			get
			{
				// Uses the shared two-argument range, matching the connection and backup path that
				// Run reads.
				return ZebraCommandConstants.TWO_ARG_RANGE;
			}
		}

		public override string HelpMessage
		{
			get
			{
				return GetDefaultHelpWithCustomUsage(String.Format("usage: {0} {1} <backupFile> [<options>]\n",
						ZebraCommandConstants.CMD_PREFIX, CommandName));
			}
		}

		public override String GetExamples()
		{
			StringBuilder examples = new StringBuilder();
			examples.Append("Load backup on printer\n");
			examples.Append(String.Format("\t{0} {1} 1.2.3.4 profile.zprofile\n", ZebraCommandConstants.CMD_PREFIX, CommandName));

			examples.Append("Load backup on printer via port 6101 using verbose mode\n");
			examples.Append(String.Format("\t{0} {1} 1.2.3.4:6101 profile.zprofile --{2}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, ZebraCommandConstants.VERBOSE_OPTION.LongName));

			examples.Append("Load backup on printer via ZDesigner Driver\n");
			examples.Append(String.Format("\t{0} {1} \"ZDesigner QLn320\" profile.zprofile --{2}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, ZebraCommandConstants.DRIVER_OPTION.LongName));

			examples.Append("Load backup on printer via Driverless USB\n");
			examples.Append(String.Format("\t{0} {1} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" profile.zprofile\n", ZebraCommandConstants.CMD_PREFIX, CommandName));

			examples.Append("Load backup on printer via Bluetooth using verbose mode\n");
			examples.Append(String.Format("\t{0} {1} BT:11:22:33:44:55:66 profile.zprofile --{2}", ZebraCommandConstants.CMD_PREFIX, CommandName, ZebraCommandConstants.VERBOSE_OPTION.LongName));

			return examples.ToString();
		}
	}
}
