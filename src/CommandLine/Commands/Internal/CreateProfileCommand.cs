/*
 * Creates a profile from a printer and writes it to a local file. Run reads the printer address
 * and the output path from two positional arguments, in that order. It builds a connection string
 * with GetConnectionFromArgs and the driver, USB, TCP or Bluetooth options, then calls
 * PrinterUtil.CreateProfile. Verbose messages surround the call.
 */
using System;
using System.Text;

using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Printer.Profile;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    internal class CreateProfileCommand : Command
    {
        /// <summary>
        /// The indexes follow the usage text "&lt;printer&gt; &lt;filePath&gt;".
        /// </summary>
        private static int CONNECTION_ARG_INDEX = 0;
        private static int OUTPUT_FILE_INDEX = 1;

        public CreateProfileCommand()
        {
            // Connection options only; this command adds none of its own.
            options.Add(ZebraCommandConstants.DRIVER_OPTION);
            options.Add(ZebraCommandConstants.USB_OPTION);
            options.Add(ZebraCommandConstants.TCP_OPTION);
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);
            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

        public override string CommandName
        {
            get { return "profile"; }
        }

        public override string Description
        {
            get { return "Creates a profile based on the printer."; }
        }

        public override void Run(ParsedArguments opts)
        {
            // The printer argument can be an IP address with an optional port, a driver name, a
            // USB_DIRECT path or a Bluetooth address, as the examples show.
            String printerAddress = opts.GetArg(CONNECTION_ARG_INDEX);
            String outputFile = opts.GetArg(OUTPUT_FILE_INDEX);

            VerboseFormatPrint("Creating profile of {0}\n", printerAddress);
            // GetConnectionFromArgs combines the address with whichever connection option was
            // given.
            PrinterUtil.CreateProfile(GetConnectionFromArgs(opts, printerAddress), outputFile);
            // Printed only if CreateProfile returns without throwing.
            VerboseFormatPrint("Saved profile to file {0}\n", outputFile);
        }

        protected override Range ExpectedArgRange
        {
            // Requires exactly the two positional arguments read in Run.
            get { return ZebraCommandConstants.TWO_ARG_RANGE; }
        }

        public override string HelpMessage
        {
            get { return GetDefaultHelpWithCustomUsage(String.Format("usage: {0} {1} <printer> <filePath> [<options>]\n",ZebraCommandConstants.CMD_PREFIX, CommandName)); }
        }

        public override String GetExamples()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Create a profile and save it to a local file\n");
            sb.AppendFormat("\t{0} {1} 1.2.3.4 profile.zprofile\n", ZebraCommandConstants.CMD_PREFIX, CommandName);
            sb.Append("Create a profile and save it to a local file. Connect via port 6101 and use verbose mode\n");
            sb.AppendFormat("\t{0} {1} 1.2.3.4:6101 profile.zprofile --{2}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, ZebraCommandConstants.VERBOSE_OPTION.LongName);
            sb.Append("Create a profile and save it to a local file via ZDesigner Driver\n");
            sb.AppendFormat("\t{0} {1} \"ZDesigner QLn320\" profile.zprofile --{2}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, ZebraCommandConstants.DRIVER_OPTION.LongName);
            sb.Append("Create a profile and save it to a local file via Driverless USB\n");
            sb.AppendFormat("\t{0} {1} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" profile.zprofile\n", ZebraCommandConstants.CMD_PREFIX, CommandName);
            sb.Append("Create a profile and save it to a local file via Bluetooth\n");
            // The last example has no trailing newline.
            sb.AppendFormat("\t{0} {1} 11:22:33:44:55:66 profile.zprofile", ZebraCommandConstants.CMD_PREFIX, CommandName);
            return sb.ToString();
        }

    }
}
