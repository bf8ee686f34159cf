/*
 * Backs up a printer to a local file. Run takes the printer address and the target file path from
 * two positional arguments, in that order. It turns the address and the connection options into a
 * connection string with GetConnectionFromArgs and passes both to PrinterUtil.CreateBackup. In
 * verbose mode it reports the printer before the backup and the file after it.
 */
using System;
using System.Text;

using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    internal class CreateBackupCommand : Command
    {
        /// <summary>
        /// Positional order matches the usage text: printer first, then the file path.
        /// </summary>
        private static int CONNECTION_ARG_INDEX = 0;
        private static int BACKUP_FILE_INDEX = 1;

        public CreateBackupCommand()
        {
            // These connection options are read by GetConnectionFromArgs when the address is
            // turned into a connection string.
            options.Add(ZebraCommandConstants.TCP_OPTION);
            options.Add(ZebraCommandConstants.DRIVER_OPTION);
            options.Add(ZebraCommandConstants.USB_OPTION);
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);

            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

        public override string CommandName
        {
            get { return "backup"; }
        }

        public override string Description
        {
            get { return "Creates a backup of the printer and stores it to the local file."; }
        }

        public override void Run(ParsedArguments opts)
        {
            // Both positional arguments are read before any connection is made.
            String printerAddress = opts.GetArg(CONNECTION_ARG_INDEX);
            String backupFile = opts.GetArg(BACKUP_FILE_INDEX);

            VerboseFormatPrint("Creating backup of {0}\n", printerAddress);
            // The connection string is built inline and used only for this call.
            PrinterUtil.CreateBackup(GetConnectionFromArgs(opts, printerAddress), backupFile);
            // This line is reached only if CreateBackup returns without throwing, so "Saved" is
            // printed only after it returns.
            VerboseFormatPrint("Saved to file {0}\n", backupFile);
        }

        protected override Range ExpectedArgRange
        {
            // Requires exactly the two positional arguments read in Run.
            get { return ZebraCommandConstants.TWO_ARG_RANGE; }
        }

        public override string HelpMessage
        {
            get { return GetDefaultHelpWithCustomUsage(String.Format("usage: {0} {1} <printer> <filePath> [<options>]\n", ZebraCommandConstants.CMD_PREFIX, CommandName)); }
        }

        public override String GetExamples()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Create backup of a printer and save to a local file\n");
            sb.AppendFormat("\t{0} {1} 1.2.3.4 profile.zprofile\n", ZebraCommandConstants.CMD_PREFIX, CommandName);
            sb.Append("Create a backup and save it to a local file. Connect via port 6101 and use verbose mode\n");
            sb.AppendFormat("\t{0} {1} 1.2.3.4:6101 profile.zprofile --{2}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, ZebraCommandConstants.VERBOSE_OPTION.LongName);
            sb.Append("Create a backup and save it to a local file via ZDesigner Driver\n");
            sb.AppendFormat("\t{0} {1} \"ZDesigner QLn320\" profile.zprofile --{2}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, ZebraCommandConstants.DRIVER_OPTION.LongName);
            sb.Append("Create a backup and save it to a local file via Driverless USB\n");
            // The Driverless USB example passes a USB_DIRECT device path as the printer argument,
            // with no connection option.
            sb.AppendFormat("\t{0} {1} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" profile.zprofile\n", ZebraCommandConstants.CMD_PREFIX, CommandName);
            sb.Append("Create a backup and save it to a local file via Bluetooth\n");
            sb.AppendFormat("\t{0} {1} 11:22:33:44:55:66 profile.zprofile", ZebraCommandConstants.CMD_PREFIX, CommandName);
            return sb.ToString();
        }
    }
}
