/*
 * Sends JSON text to a Link-OS printer and prints the printer's reply unless the silent option is
 * given. Run requires a printer argument, opens a connection built from it and obtains a
 * ZebraPrinterLinkOs over that connection. The JSON is then taken from an existing file, from the
 * argument text itself, or from the whole of console input. Every path wraps the text in a
 * SendJsonOperation and passes it to ExecuteAndCheckResponse, which executes it and writes the
 * answer. The connection is closed in a finally block, so it is released even when a step fails.
 */
using System;
using System.IO;
using System.Text;

using Zebra.Sdk.Comm;
using Zebra.Sdk.Util.Internal;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Printer.Operations.Internal;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
  /// <summary>
  /// Command that sends JSON data to the printer.
  /// </summary>
  class SendJSONCommand : Command
  {
    /// <summary>
    /// The encoding name given here is handed to Encoding.GetEncoding, which throws
    /// ArgumentException for a name it does not know.
    /// </summary>
    static Option ENCODING_OPTION = new Option("e", "encoding", "Sets the transfer encoding, defaults to UTF-8.").AddArg("type", true);

    private static String DEFAULT_ENCODING = "UTF-8";

    private static int CONNECTION_ARG_INDEX = 0;
    private static int DATA_ARG_INDEX = 1;

    /// <summary>
    /// Constructs a new <see cref="SendJSONCommand"/> object.
    /// </summary>
    public SendJSONCommand() : base()
    {
      // Unlike the other options, SILENT_OPTION is read by ExecuteAndCheckResponse to suppress
      // printing the reply.
      options.Add(ENCODING_OPTION);
      options.Add(ZebraCommandConstants.TCP_OPTION);
      options.Add(ZebraCommandConstants.DRIVER_OPTION);
      options.Add(ZebraCommandConstants.USB_OPTION);
      options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);
      options.Add(ZebraCommandConstants.SILENT_OPTION);

      // This is placed in its own group to avoid conflicts with: -t, -d, -u
      groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
    }

    /// <summary>
    /// The name of this command as passed on the command line.
    /// </summary>
    public override string CommandName
    {
      get {  return "sendJSON"; }
    }

    /// <summary>
    /// A description of this command.
    /// </summary>
    public override string Description
    {
      get { return "Sends JSON data to the printer."; }
    }

    /// <summary>
    /// Runs this command, sending JSON data to the printer given on the command line.
    /// </summary>
    /// <param name="opts">The parsed arguments.</param>
    public override void Run(ParsedArguments opts)
    {
      // This is null when only the printer was given, and that selects the console branch below.
      String data = opts.GetArg(DATA_ARG_INDEX);
      String connectionString = opts.GetArg(CONNECTION_ARG_INDEX);
      // Rejects a call with no arguments at all before any connection is attempted.
      if(opts.ArgSize == 0)
      {
        throw new ArgumentException("No arguments specified.");
      }
      if(connectionString != null)
      {
        // GetConnectionFromArgs yields a connection string, which ConnectionBuilder.Build turns
        // into a Connection object.
        Connection connection = ConnectionBuilder.Build(GetConnectionFromArgs(opts, connectionString));
        try
        {
          // The connection is opened here and closed in the finally block; the printer object
          // below is created over this same connection.
          connection.Open();
          ZebraPrinterLinkOs printer = ZebraPrinterFactory.GetLinkOsPrinter(connection);

          if(data != null)
          {
            // Because IsValidFile swallows path errors, text such as {"ip.port":null} that names
            // no existing file is sent as JSON instead.
            if (IsValidFile(data))
            {
              VerbosePrint(string.Format("Sending JSON data from file {0}", data));
              // The whole file is read as one string in the chosen encoding; for example, -e ASCII
              // reads it as ASCII.
              string json = File.ReadAllText(data, Encoding.GetEncoding(GetEncoding(opts)));
              SendJsonOperation sendJSONOperation = new SendJsonOperation(printer.Connection, printer.PrinterControlLanguage, json);
              this.ExecuteAndCheckResponse(opts, sendJSONOperation);
            }
            else
            {
              VerbosePrint("Sending JSON data");
              SendJsonOperation op = new SendJsonOperation(printer.Connection, printer.PrinterControlLanguage, data);
              ExecuteAndCheckResponse(opts, op);
            }
          }
          else //READ from console
          {
            VerbosePrint("Reading from Console in");
            // The whole console input is read, so JSON spread over several lines is sent whole, and
            // an empty input is sent as empty text.
            byte[] bytes = Encoding.UTF8.GetBytes(Console.In.ReadToEnd());
            // The console text is encoded to UTF-8 bytes and then decoded with the chosen
            // encoding. With the UTF-8 default, the text comes back unchanged. With -e ISO-8859-1,
            // an input "é" becomes the bytes C3 A9 and is sent as the two characters "Ã©".
            SendJsonOperation op = new SendJsonOperation(printer.Connection, printer.PrinterControlLanguage, Encoding.GetEncoding(GetEncoding(opts)).GetString(bytes));
            ExecuteAndCheckResponse(opts, op);
          }
        }
        finally
        {
          // Runs on every path, including exceptions from Open, from the printer factory or from
          // the send.
          connection.Close();
        }
      }
      else
      {
        throw new ConnectionException("Invalid connection");
      }
    }

    /// <summary>
    /// Returns true only when the path names an existing file. Any exception raised while building
    /// the FileInfo or checking Exists yields false, so Run treats the argument as JSON text.
    /// </summary>
    private static bool IsValidFile(string filePath)
    {
      bool isValid = false;

      try
      {
        FileInfo fileInfo  = new FileInfo(filePath);
        isValid  = fileInfo.Exists;
      }
      catch(Exception)
      {
        //IGNORE THIS EXCEPTION
      }

      return isValid;
    }

    /// <summary>
    /// Execute returns the printer's answer, which is written to the console only when the silent
    /// option is absent.
    /// </summary>
    private void ExecuteAndCheckResponse(ParsedArguments opts, SendJsonOperation send)
    {
      string answer = send.Execute();
      if (!opts.ContainsOption(ZebraCommandConstants.SILENT_OPTION))
      {
        Console.WriteLine(answer);
      }
    }

    /// <summary>
    /// Returns the -e value when present, otherwise "UTF-8"; both the file and console paths use
    /// it.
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
      get { return ZebraCommandConstants.TWO_ARG_RANGE; }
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
    /// The doubled braces are String.Format escapes and the \\\" sequences become \", so the first
    /// example prints as {}{\"ip.port\":\"9100\"}.
    /// </summary>
    public override String GetExamples()
    {
      StringBuilder builder = new StringBuilder();
      builder.Append("Set a setting on the printer\n");
      builder.Append(String.Format("\t{0} {1} 1.2.3.4 {{}}{{\\\"ip.port\\\":\\\"9100\\\"}}\n",
          ZebraCommandConstants.CMD_PREFIX, CommandName));

      builder.Append("Retrieve a setting from the printer\n");
      builder.Append(String.Format("\t{0} {1} 1.2.3.4 {{}}{{\\\"ip.port\\\":null}}\n",
          ZebraCommandConstants.CMD_PREFIX, CommandName));

      builder.Append("Set/Retrieve a setting to a printer from a file and suppress response.\n");
      builder.Append(String.Format("\t{0} {1} 1.2.3.4 /path/to/my/file.txt -{2}\n",
        ZebraCommandConstants.CMD_PREFIX, CommandName, ZebraCommandConstants.SILENT_OPTION.Name));

      builder.Append("Set/Retrieve a setting to a printer via ZDesigner Driver.\n");
      builder.Append(String.Format("\t{0} {1} \"ZDesigner QLn320\" /path/to/my/file.txt --{2}\n",
        ZebraCommandConstants.CMD_PREFIX, CommandName, ZebraCommandConstants.DRIVER_OPTION.LongName));

      builder.Append("Set/Retrieve a setting to a printer via port 9100 using verbose mode\n");
      builder.Append(String.Format("\t{0} {1} 1.2.3.4 /path/to/my/file.txt --{2} --{3}\n",
          ZebraCommandConstants.CMD_PREFIX, CommandName, ZebraCommandConstants.TCP_OPTION.LongName, ZebraCommandConstants.VERBOSE_OPTION.LongName));

      builder.Append("Set/Retrieve a setting to a printer via Driverless USB\n");
      builder.Append(String.Format("\t{0} {1} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" /path/to/my/file.txt\n",
        ZebraCommandConstants.CMD_PREFIX, CommandName));

      builder.Append("Set/Retrieve a setting to a printer via Bluetooth\n");
      builder.Append(String.Format("\t{0} {1} BT:11:22:33:44:55:66 /path/to/my/file.txt",
          ZebraCommandConstants.CMD_PREFIX, CommandName));
      return builder.ToString();
    }
  }
}
