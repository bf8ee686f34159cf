/*
 * Sets a printer's real-time clock. The time is the text given with -t/--time, or the local system
 * clock if that option is absent. Run builds the connection string from the printer argument and
 * the connection-type options and passes it, with the time text, to PrinterUtil.SetClock, which
 * does the actual setting. Verbose output reports which time was used.
 */
using System;
using System.Text;

using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Util.Internal;

using Zebra.Sdk.Printer;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
  /// <summary>
  /// Command that sets the real time clock
  /// </summary>
  class SetClockCommand : Command
  {
    /// <summary>
    /// The time text is not parsed or checked in this class; it is passed unchanged to
    /// PrinterUtil.SetClock.
    /// </summary>
    static Option SET_OPTION = new Option("t", "time", "Time to set the clock to. Format \"MM-dd-yyyy HH:mm:ss\"|\"MM-dd-yyyy\"|\"HH:mm:ss\"").AddArg("time", false);

    /// <summary>
    /// The printer is the only positional argument, as ONE_ARG_RANGE and the usage line show.
    /// </summary>
    private static int CONNECTION_ARG_INDEX = 0;

    public SetClockCommand() : base()
    {
      // Registers the time option and the connection-type options; Run passes the parsed options
      // to GetConnectionFromArgs.
      options.Add(SET_OPTION);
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
      get { return "clock"; }
    }

    /// <summary>
    /// A description of this command.
    /// </summary>
    public override string Description
    {
      get { return "Set the Real-Time Clock."; }
    }

    /// <summary>
    /// Runs this command, setting the real time clock on the printer.
    /// </summary>
    /// <param name="opts">The parsed arguments.</param>
    public override void Run(ParsedArguments opts)
    {
      // Null when -t was not given, which selects the local-time default below.
      String time = opts.GetOptionArgument(SET_OPTION);
      String printerAddress = opts.GetArg(CONNECTION_ARG_INDEX);
      String timeToSet;
      if (time == null) {
          // Formatting with the invariant culture gives the "MM-dd-yyyy HH:mm:ss" form listed in
          // the option help on any machine. For example, 1 March 1990 at 12:12:12 local time
          // becomes "03-01-1990 12:12:12". HH gives 24-hour time.
          timeToSet = DateTime.Now.ToString("MM-dd-yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
          VerbosePrint(String.Format("Using local system time {0} since none specified by user.", timeToSet));
      } else {
          timeToSet = time;
      }
      // The connection string is built from the printer argument together with any connection-type
      // option.
      PrinterUtil.SetClock(GetConnectionFromArgs(opts, printerAddress), timeToSet);
      VerbosePrint(String.Format("Set time to {0}", timeToSet));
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
    /// The examples cover the three accepted forms: date and time, date only, and time only.
    /// </summary>
    public override String GetExamples()
    {
      StringBuilder builder = new StringBuilder();
      builder.Append("Set the printer's clock to the local time\n");
      builder.Append(String.Format("\t{0} {1} 1.2.3.4\n",
          ZebraCommandConstants.CMD_PREFIX, CommandName));

      builder.Append("Set the printer's clock\n");
      builder.Append(String.Format("\t{0} {1} 1.2.3.4 --{2} \"03-01-1990 12:12:12\"\n",
          ZebraCommandConstants.CMD_PREFIX, CommandName, SET_OPTION.LongName));

      builder.Append("Set only printer's date\n");
      builder.Append(String.Format("\t{0} {1} 1.2.3.4 --{2} \"03-01-1990\"\n",
          ZebraCommandConstants.CMD_PREFIX, CommandName, SET_OPTION.LongName));
      
      builder.Append("Set the printer's time\n");
      builder.Append(String.Format("\t{0} {1} 1.2.3.4 --{2} \"12:12:12\"\n",
          ZebraCommandConstants.CMD_PREFIX, CommandName, SET_OPTION.LongName));

      builder.Append("Set the printer's time via ZDesigner Driver using verbose mode\n");
      builder.Append(String.Format("\t{0} {1} \"ZDesigner QLn320\" --{2} \"12:12:12\" --{3} --{4}\n",
          ZebraCommandConstants.CMD_PREFIX, CommandName, SET_OPTION.LongName, ZebraCommandConstants.DRIVER_OPTION.LongName, ZebraCommandConstants.VERBOSE_OPTION.LongName));

      builder.Append("Set the printer's time via Driverless USB\n");
      builder.Append(String.Format("\t{0} {1} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" --{2} \"12:12:12\"\n",
        ZebraCommandConstants.CMD_PREFIX, CommandName, SET_OPTION.LongName));

      builder.Append("Set the printer's time via Bluetooth\n");
      builder.Append(String.Format("\t{0} {1} BT:11:22:33:44:55:66 --{2} \"12:12:12\"",
          ZebraCommandConstants.CMD_PREFIX, CommandName, SET_OPTION.LongName));
      return builder.ToString();
    }
  }
}
