/*
 * Holds the options, argument counts and program prefix shared by the commands and their help
 * text.
 */
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.CommandLine.Internal
{
    /// <summary>
    /// Options, ranges and names shared by the commands.
    /// </summary>
    public static class ZebraCommandConstants
    {
        /// <summary>
        /// Appears in every usage line and help hint as the way to start the program.
        /// </summary>
        public static string CMD_PREFIX = "mono PrinterCli.exe";

        public static Range ZERO_ARG_RANGE = new Range(0, 0);
        public static Range ONE_ARG_RANGE = new Range(1, 1);
        public static Range TWO_ARG_RANGE = new Range(2, 2);

        /// <summary>
        /// The transport options have no short name, so they can only be written in long form, such
        /// as --tcp.
        /// </summary>
        public static Option TCP_OPTION = new Option(null, "tcp", "Connect over TCP (host[:port])");
        public static Option DRIVER_OPTION = new Option(null, "driver", "Connect through the printer's driver");
        public static Option USB_OPTION = new Option(null, "usb", "Connect over direct USB");
        public static Option BLUETOOTH_OPTION = new Option(null, "bluetooth", "Connect over Bluetooth");
        public static Option VERBOSE_OPTION = new Option("v", "verbose", "Verbose output");
        public static Option SILENT_OPTION = new Option("s", "silent", "Do not print the printer's response");

        /// <summary>
        /// Makes the four transport options exclusive for any command that adds this group; Parse
        /// then refuses, say, --tcp together with --usb.
        /// </summary>
        public static OptionGroup TCP_USB_GROUP = new OptionGroup().CreateGroup(TCP_OPTION, DRIVER_OPTION, USB_OPTION, BLUETOOTH_OPTION);
    }
}
