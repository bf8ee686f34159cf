/*
 * Deletes one or more files on a printer, named by the second positional argument, which the
 * examples show can be a wildcard pattern such as E:*.*. Run builds the connection string from the
 * first argument with GetConnectionFromArgs. In verbose mode it calls
 * PrinterUtil.DeleteFileReportDeleted and lists the names that call returns. Otherwise it calls
 * PrinterUtil.DeleteFile and reports nothing.
 */
using System;
using System.Text;

using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    internal class DeleteFileCommand : Command
    {
        /// <summary>
        /// Positional order matches the usage text: the printer, then the file or pattern to
        /// delete.
        /// </summary>
        private static int CONNECTION_ARG_INDEX = 0;
        private static int FILE_ARG_INDEX = 1;

        public DeleteFileCommand()
        {
            options.Add(ZebraCommandConstants.DRIVER_OPTION);
            options.Add(ZebraCommandConstants.USB_OPTION);
            options.Add(ZebraCommandConstants.TCP_OPTION);
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);
            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

        public override string CommandName
        {
            get { return "delete"; }
        }

        public override string Description
        {
            get { return "Deletes a file on the printer's file system."; }
        }

        public override void Run(ParsedArguments opts)
        {
            // If we are getting verbose messages about what files were deleted.
            if(isVerbose)
            {
                // Only the verbose path uses the reporting delete, because the list it returns is
                // used only for verbose output.
                String[] filesDeleted = PrinterUtil.DeleteFileReportDeleted(GetConnectionFromArgs(opts, opts.GetArg(CONNECTION_ARG_INDEX)), opts.GetArg(FILE_ARG_INDEX));
                // A null result and an empty array are treated the same way, and both end the
                // method before any names are listed.
                if(filesDeleted == null || filesDeleted.Length == 0)
                {
                    VerbosePrint("No files deleted");
                    return;
                }
                // Chooses between singular and plural wording. For example, three matches print
                // "Deleted 3 files:" followed by three tab-indented names.
                if(filesDeleted.Length == 1)
                {
                    VerbosePrint("Deleted 1 file:");
                }
                else
                {
                    VerbosePrint("Deleted " + filesDeleted.Length + " files:");
                }

                // Each returned name is printed on its own line.
                foreach(String file in filesDeleted)
                {
                    VerbosePrint("\t" + file);
                }
            }
            else
            {
                //Just delete the file
                PrinterUtil.DeleteFile(GetConnectionFromArgs(opts, opts.GetArg(CONNECTION_ARG_INDEX)), opts.GetArg(FILE_ARG_INDEX));
            }
        }

        protected override Range ExpectedArgRange
        {
            // Exactly the two positional arguments read in Run.
            get { return ZebraCommandConstants.TWO_ARG_RANGE; }
        }

        public override string HelpMessage
        {
            get { return GetDefaultHelpWithCustomUsage(String.Format("usage: {0} {1} <printer> <fileToDelete> [<options>]\n", ZebraCommandConstants.CMD_PREFIX, CommandName)); }
        }

        public override String GetExamples()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Delete a file on a ZDesigner Driver printer\n");
            sb.AppendFormat("\t{0} {1} \"ZDesigner QLn320\" FILE.TXT --{2}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, ZebraCommandConstants.DRIVER_OPTION.LongName);
            sb.Append("Delete all files on the E drive\n");
            sb.AppendFormat("\t{0} {1} 1.2.3.4 E:*.*\n", ZebraCommandConstants.CMD_PREFIX, CommandName);
            sb.Append("Delete all ZPL files on the printer\n");
            // The pattern is quoted so that the shell passes it through without expanding it.
            sb.AppendFormat("\t{0} {1} 1.2.3.4 \"*.ZPL\"\n", ZebraCommandConstants.CMD_PREFIX, CommandName);
            sb.Append("Delete all ZPL files on a Driverless USB printer\n");
            sb.AppendFormat("\t{0} {1} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" \"*.ZPL\"\n", ZebraCommandConstants.CMD_PREFIX, CommandName);
            sb.Append("Delete all ZPL files on a Bluetooth printer\n");
            // The last example has no trailing newline.
            sb.AppendFormat("\t{0} {1} 11:22:33:44:55:66 \"*.ZPL\"", ZebraCommandConstants.CMD_PREFIX, CommandName);
            return sb.ToString();
        }
    }
}
