/*
 * Sends raw data to a printer over a connection chosen by command-line options. Run picks the
 * source of the data. If the second argument names an existing file, that file is streamed. If it
 * names nothing on disk, the argument text itself is sent. If there is no second argument,
 * standard input is read. In every branch the connection string comes from GetConnectionFromArgs
 * and the encoding name from GetEncoding, and the transfer itself is done by
 * PrinterUtil.SendContents.
 */
using System;
using System.IO;
using System.Text;

using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Util.Internal;
using Zebra.Sdk.Printer;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
  /// <summary>
  /// Command that sends data to the printer from
  /// stdin or a file.
  /// </summary>
  class SendDataCommand : Command
  {
    /// <summary>
    /// The value given with -e is passed unchanged through GetEncoding to PrinterUtil.SendContents;
    /// this class makes no check on the name.
    /// </summary>
    static Option ENCODING_OPTION = new Option("e", "encoding", "Sets the transfer encoding, defaults to UTF-8.").AddArg("type", true);

    /// <summary>
    /// Allows either the printer alone, in which case data comes from standard input, or the
    /// printer plus the data text or a file path.
    /// </summary>
    private static Range ARG_RANGE = new Range(1, 2);

    private static String DEFAULT_ENCODING = "UTF-8";

    /// <summary>
    /// Positional indexes into ParsedArguments: the printer comes first and the data or file path
    /// second, matching the usage line in HelpMessage.
    /// </summary>
    private static int CONNECTION_ARG_INDEX = 0;
    private static int DATA_ARG_INDEX = 1;

    /// <summary>
    /// Constructs a new <see cref="SendDataCommand"/> object.
    /// </summary>
    public SendDataCommand() : base()
    {
      // Registers the encoding option and the connection-type options; Run passes the parsed
      // options, together with the printer argument, to GetConnectionFromArgs.
      options.Add(ENCODING_OPTION);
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
      get { return "send"; }
    }

    /// <summary>
    /// A description of this command.
    /// </summary>
    public override string Description
    {
      get { return "Sends data to the raw port on the printer."; }
    }

    /// <summary>
    /// Runs this command, sending data to the printer given on the command line.
    /// </summary>
    /// <param name="opts">The parsed arguments.</param>
    public override void Run(ParsedArguments opts)
    {
      // When only the printer is given, this is checked for null below, and that null selects the
      // standard-input branch.
      String data = opts.GetArg(DATA_ARG_INDEX);
      String connectionString = opts.GetArg(CONNECTION_ARG_INDEX);
      if (data != null)
      {
        // The argument is first tried as a path. For example, "/path/to/my/file.txt" is streamed
        // from disk if it exists, while "~WC", for which no such file exists, falls to the else
        // branch and is sent as literal text.
        FileInfo dataFile = new FileInfo(data);
        if (dataFile.Exists)
        {
          VerbosePrint(String.Format("Sending data from file {0}", data));
          // The file is opened read-only and handed over as a stream.
          PrinterUtil.SendContents(GetConnectionFromArgs(opts, connectionString), new FileStream(data, FileMode.Open, FileAccess.Read), GetEncoding(opts));
        }
        else
        {
          // Assume it's data we need to send
          VerbosePrint("File not found, sending raw data");
          PrinterUtil.SendContents(GetConnectionFromArgs(opts, connectionString), data, GetEncoding(opts));
        }
      }
      else
      {
        VerbosePrint("Reading from system in");
        // Standard input is read as a stream, so content piped or redirected into the command can
        // be sent.
        PrinterUtil.SendContents(GetConnectionFromArgs(opts, connectionString), Console.OpenStandardInput(), GetEncoding(opts));
      }
    }

    /// <summary>
    /// Returns the -e value when the option is present, otherwise "UTF-8"; all three send paths in
    /// Run use it.
    /// </summary>
    private String GetEncoding(ParsedArguments opts)
    {
      if (!opts.ContainsOption(ENCODING_OPTION))
      {
        return DEFAULT_ENCODING;
      }
      else
      {
        return opts.GetOptionArgument(ENCODING_OPTION);
      }
    }

    protected override Range ExpectedArgRange
    {
      get { return ARG_RANGE; }
    }

    public override String HelpMessage
    {
      get
      {
        return GetDefaultHelpWithCustomUsage(String.Format(
                    "usage: {0} {1} <printer> <data/file> [<options>]\n", ZebraCommandConstants.CMD_PREFIX, CommandName));
      }
    }

    /// <summary>
    /// Each example is a description line followed by a tab-indented command line; every line
    /// except the last ends with a newline.
    /// </summary>
    public override String GetExamples()
    {
      StringBuilder builder = new StringBuilder();
      builder.Append("Send a ~WC to a printer\n");
      builder.Append(String.Format("\t{0} {1} 1.2.3.4 ~WC\n",
          ZebraCommandConstants.CMD_PREFIX, CommandName));

      builder.Append("Send data to a printer from a file as ASCII.\n");
      builder.Append(String.Format("\t{0} {1} 1.2.3.4 /path/to/my/file.txt -e ASCII\n",
          ZebraCommandConstants.CMD_PREFIX, CommandName));

      builder.Append("Send data to a printer via ZDesigner Driver\n");
      builder.Append(String.Format("\t{0} {1} \"ZDesigner QLn320\" /path/to/my/file.txt --{2}\n",
        ZebraCommandConstants.CMD_PREFIX, CommandName, ZebraCommandConstants.DRIVER_OPTION.LongName));

      builder.Append("Send data to a printer via port 9100 using verbose mode\n");
      builder.Append(String.Format("\t{0} {1} 1.2.3.4 /path/to/my/file.txt --{2} --{3}\n",
          ZebraCommandConstants.CMD_PREFIX, CommandName, ZebraCommandConstants.TCP_OPTION.LongName, ZebraCommandConstants.VERBOSE_OPTION.LongName));

      builder.Append("Send data to a printer via Driverless USB\n");
      builder.Append(String.Format("\t{0} {1} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" /path/to/my/file.txt\n",
        ZebraCommandConstants.CMD_PREFIX, CommandName));

      builder.Append("Send data to a printer via Bluetooth\n");
      builder.Append(String.Format("\t{0} {1} BT:11:22:33:44:55:66 /path/to/my/file.txt",
          ZebraCommandConstants.CMD_PREFIX, CommandName));

      return builder.ToString();
    }
  }
}
