/*
 * Copies a local file onto a printer. Run first checks that the local file exists and throws
 * ArgumentException if it does not, before any connection string is built. It then reads the
 * optional remote name and passes the connection string, the local path and that name to
 * PrinterUtil.StoreFile. Naming and placement on the printer when no name is given are left to
 * StoreFile.
 */
using System;
using System.IO;
using System.Text;

using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Util.Internal;

using Zebra.Sdk.Printer;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
  /// <summary>
  /// Command that stores a file on the printer.
  /// </summary>
  class StoreFileCommand : Command
  {
    /// <summary>
    /// The printer is the first positional argument and the local file path the second.
    /// </summary>
    private static int CONNECTION_ARG_INDEX = 0;
    private static int FILE_ARG_INDEX = 1;

    /// <summary>
    /// The option takes one argument, the name to store under, which is passed unchanged to
    /// PrinterUtil.StoreFile.
    /// </summary>
    static Option REMOTE_NAME_OPTION = new Option("n", "name", "Store file with name. Will use truncated version of local file otherwise.").AddArg("fileName", true);

    /// <summary>
    /// Constructs a new <see cref="StoreFileCommand"/> object.
    /// </summary>
    public StoreFileCommand() : base()
    {
      options.Add(REMOTE_NAME_OPTION);
      options.Add(ZebraCommandConstants.TCP_OPTION);
      options.Add(ZebraCommandConstants.DRIVER_OPTION);
      options.Add(ZebraCommandConstants.USB_OPTION);
      options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);

      // This is placed in its own group to avoid conflicts with: -t, -d, -u
      groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
    }

    /// <summary>
    /// The name of this command as passed on the command line.
    /// </summary>
    public override string CommandName
    {
      get { return "store"; }
    }

    /// <summary>
    /// A description of this command.
    /// </summary>
    public override string Description
    {
      get { return "Stores a local file onto a printer."; }
    }

    /// <summary>
    /// A supplement to the description of this command.
    /// </summary>
    public override string DescriptionSupplement
    {
      get { return "If the rename option is not specified, the file name will be the first 16 letters of the local file's name, " +
                   "the first 3 letters of the extension, and stored on the E drive on ZPL printers."; }
    }

    /// <summary>
    /// Runs this command, storing the specified file on the printer.
    /// </summary>
    /// <param name="opts">The parsed arguments.</param>
    public override void Run(ParsedArguments opts)
    {
      String filePath = opts.GetArg(FILE_ARG_INDEX);
      // The existence check runs before any connection work, so a mistyped path fails without
      // contacting the printer.
      FileInfo file = new FileInfo(filePath);
      if (!file.Exists)
      {
        throw new ArgumentException("File does not exist.");
      }
      String connectionString = GetConnectionFromArgs(opts, opts.GetArg(CONNECTION_ARG_INDEX));
      // Null when -n was not given; it is passed on as null.
      String fileName = opts.GetOptionArgument(REMOTE_NAME_OPTION);
      VerbosePrint("Storing file");
      // The local path is passed as given, not the FileInfo, and StoreFile reads the file itself.
      PrinterUtil.StoreFile(connectionString, filePath, fileName);
    }

    protected override Range ExpectedArgRange
    {
      get { return ZebraCommandConstants.TWO_ARG_RANGE; }
    }

    public override String HelpMessage
    {
      get
      {
        return GetDefaultHelpWithCustomUsage(String.Format(
                  "usage: {0} {1} <printer> <filePath> [<options>]\n", ZebraCommandConstants.CMD_PREFIX, CommandName));
      }
    }

    public override String GetExamples()
    {
      StringBuilder builder = new StringBuilder();
      builder.Append("Store local file onto printer\n");
      builder.Append(String.Format("\t{0} {1} 1.2.3.4 /path/to/local.zpl\n",
          ZebraCommandConstants.CMD_PREFIX, CommandName));

      builder.Append("Store a local file onto a printer via ZDesigner Driver and rename\n");
      // This example shows a remote name that includes a drive prefix, as in E:REMOTE.ZPL.
      builder.Append(String.Format("\t{0} {1} \"ZDesigner QLn320\" /path/to/local.zpl --{2} E:REMOTE.ZPL --{3}\n",
          ZebraCommandConstants.CMD_PREFIX, CommandName, REMOTE_NAME_OPTION.LongName, ZebraCommandConstants.DRIVER_OPTION.LongName));

      builder.Append("Store a local file onto a printer using port 9100\n");
      builder.Append(String.Format("\t{0} {1} 1.2.3.4 /path/to/local.zpl --{2}\n",
          ZebraCommandConstants.CMD_PREFIX, CommandName, ZebraCommandConstants.TCP_OPTION.LongName));

      builder.Append("Store a local file onto a printer via Driverless USB\n");
      builder.Append(String.Format("\t{0} {1} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" /path/to/local.zpl\n",
        ZebraCommandConstants.CMD_PREFIX, CommandName));

      builder.Append("Store a local file onto a printer via Bluetooth\n");
      builder.Append(String.Format("\t{0} {1} BT:11:22:33:44:55:66 /path/to/local.zpl",
          ZebraCommandConstants.CMD_PREFIX, CommandName));
      return builder.ToString();
    }
  }
}
