/*
 * Reports printer status in one of four forms: port status, printer status, odometer status, or by
 * default a quick status. Run tests the port, printer and odometer options in that fixed order, so
 * if more than one were present only the first in that order would act. Each form fetches its data
 * through PrinterUtil with a connection string from GetConnectionFromArgs and writes the result to
 * the console, one item per line.
 */
using System;
using System.Text;

using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Util.Internal;

using Zebra.Sdk.Printer;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
  /// <summary>
  /// Command that prints the status of the printer.
  /// </summary>
  class StatusCommand : Command
  {
    /// <summary>
    /// These three are flags with no argument, and Run only checks whether each is present.
    /// </summary>
    static Option PORT_OPTION = new Option("r", "portstatus", "Port Status");
    static Option PRINTER_OPTION = new Option("p", "printer", "Printer Status");
    static Option ODOMETER_OPTION = new Option("o", "odometer", "Odometer status");

    private static int CONNECTION_ARG_INDEX = 0;

    /// <summary>
    /// Constructs a new <see cref="StatusCommand"/> object.
    /// </summary>
    public StatusCommand() : base()
    {
      options.Add(PRINTER_OPTION);
      options.Add(PORT_OPTION);
      options.Add(ODOMETER_OPTION);
      options.Add(ZebraCommandConstants.TCP_OPTION);
      options.Add(ZebraCommandConstants.DRIVER_OPTION);
      options.Add(ZebraCommandConstants.USB_OPTION);
      options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);

      // Can't have port and printer
      groups.Add(new OptionGroup().CreateGroup(PORT_OPTION, PRINTER_OPTION, ODOMETER_OPTION));

      // This is placed in its own group to avoid conflicts with: -t, -d, -u
      groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
    }

    /// <summary>
    /// The name of this command as passed on the command line.
    /// </summary>
    public override string CommandName
    {
      get { return "status"; }
    }

    /// <summary>
    /// A description of this command.
    /// </summary>
    public override string Description
    {
      get { return "Retrieve the status of the printer."; }
    }

    /// <summary>
    /// Runs this command, retrieving and displaying the status of the given printer.
    /// </summary>
    /// <param name="opts">The parsed arguments.</param>
    public override void Run(ParsedArguments opts)
    {
      // The single positional argument identifies the printer, and each branch turns it into a
      // connection string with GetConnectionFromArgs.
      String address = opts.GetArg(CONNECTION_ARG_INDEX);

      if (opts.ContainsOption(PORT_OPTION))
      {
        VerbosePrint("Retrieving port status");
        // Each TcpPortStatus is written with Console.WriteLine, which prints its ToString text.
        foreach (TcpPortStatus status in PrinterUtil.GetPortStatus(GetConnectionFromArgs(opts, address)))
        {
          Console.WriteLine(status);
        }
      }
      else if (opts.ContainsOption(PRINTER_OPTION))
      {
        VerbosePrint("Retrieving printer status");
        // Each returned string is printed on its own line; an empty array prints nothing.
        String[] status = PrinterUtil.GetPrinterStatus(GetConnectionFromArgs(opts, address));
        for (int i = 0; i < status.Length; i++)
        {
          Console.WriteLine(status[i]);
        }
      }
      else if (opts.ContainsOption(ODOMETER_OPTION))
      {
        VerbosePrint("Retrieving odometer status");
        String[] status = PrinterUtil.GetOdometerStatus(GetConnectionFromArgs(opts, address));
        for (int i = 0; i < status.Length; i++)
        {
          Console.WriteLine(status[i]);
        }
      }
      else
      {
        VerbosePrint("Retrieving quick status");
        // Used only when none of the three status options is present.
        Console.WriteLine(PrinterUtil.QuickStatus(GetConnectionFromArgs(opts, address)));
      }
    }

    protected override Range ExpectedArgRange
    {
      get { return ZebraCommandConstants.ONE_ARG_RANGE; }
    }

    public override String HelpMessage
    {
      get
      {
        return GetDefaultHelpWithCustomUsage(String.Format(
                    "usage: {0} {1} <printer> [<options>]\n", ZebraCommandConstants.CMD_PREFIX, CommandName));
      }
    }

    /// <summary>
    /// The examples show addressing a printer by IP address, by name, by driver, by driverless USB
    /// and by Bluetooth.
    /// </summary>
    public override String GetExamples()
    {
      StringBuilder builder = new StringBuilder();
      builder.Append("Get the status for a printer at 10.3.4.5\n");
      builder.Append(String.Format("\t{0} {1} 10.3.4.5\n",
          ZebraCommandConstants.CMD_PREFIX, CommandName));

      builder.Append("Get the port status for a printer at XXB1234\n");
      builder.Append(String.Format("\t{0} {1} XXB1234 --{2}\n",
          ZebraCommandConstants.CMD_PREFIX, CommandName, PORT_OPTION.LongName));
      
      builder.Append("Get the status for a printer via ZDesigner Driver\n");
      builder.Append(String.Format("\t{0} {1} \"ZDesigner QLn320\" --{2}\n",
          ZebraCommandConstants.CMD_PREFIX, CommandName, ZebraCommandConstants.DRIVER_OPTION.LongName));

      builder.Append("Get the status for a printer via Driverless USB\n");
      builder.Append(String.Format("\t{0} {1} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\"\n",
        ZebraCommandConstants.CMD_PREFIX, CommandName));

      builder.Append("Get the status for a printer via Bluetooth\n");
      builder.Append(String.Format("\t{0} {1} BT:11:22:33:44:55:66",
          ZebraCommandConstants.CMD_PREFIX, CommandName));
      return builder.ToString();
    }
  }
}
