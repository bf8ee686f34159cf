/*
 * Implements the "discover" command. Run reads which discovery mode and output format were asked
 * for, builds a handler that receives each printer found, starts exactly one discovery, and then
 * polls the handler until it reports completion. The modes are checked in a fixed order, and only
 * the first one present runs; with no mode option, plain network discovery runs. Driver and direct
 * USB discovery return their results at once, so Run passes each printer to the handler itself and
 * then marks the handler finished. The other modes hand the handler to a discoverer, and the sleep
 * loop at the end waits for that discoverer to finish.
 */
using System;
using System.Collections.Generic;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer.Discovery;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    class DiscoverPrintersCommand : Command
    {
        /// <summary>
        /// The hops text is parsed with Int32.Parse in Run, so a non-numeric value throws
        /// FormatException before any discovery starts.
        /// </summary>
        private static readonly Option MULTICAST_OPTION = new Option("m", "multicast", "Multicast Discovery").AddArg("hops", true);
        private static readonly Option LOCAL_BROADCAST_OPTION = new Option("l", "local", "Local Broadcast Discovery");
        private static readonly Option SUBNET_OPTION = new Option("s", "subnet", "Subnet Discovery").AddArg("addr", true);
        /// <summary>
        /// Its argument is passed to DirectedBroadcast as the host name.
        /// </summary>
        private static readonly Option DIRECTED_BROADCAST_OPTION = new Option("r", "directed", "Subnet Discovery").AddArg("addr", true);
        private static readonly Option DRIVER_OPTION = new Option("d", "driver", "ZDesigner Driver Discovery");
        private static readonly Option DIRECT_USB_OPTION = new Option("u", "usb", "Direct USB Discovery");
        private static readonly Option BT_OPTION = new Option("b", "bluetooth", "Bluetooth Discovery");
        private static readonly Option JSON_OPTION = new Option("j", "json", "Output JSON");
        private static readonly Option XML_OPTION = new Option("x", "xml", "Output XML");
        /// <summary>
        /// The timeout is only used by local broadcast, subnet, directed broadcast and Bluetooth
        /// discovery; multicast and default discovery ignore it.
        /// </summary>
        private static readonly Option TIMEOUT_OPTION = new Option("t", "timeout", "Discovery Timeout in ms").AddArg("mills", true);
        /// <summary>
        /// Used when no timeout is given and Bluetooth is not selected.
        /// </summary>
        private static readonly int DEFAULT_TIMEOUT = 5000;

        public DiscoverPrintersCommand()
        {
            options.Add(MULTICAST_OPTION);
            options.Add(LOCAL_BROADCAST_OPTION);
            options.Add(SUBNET_OPTION);
            options.Add(DIRECTED_BROADCAST_OPTION);
            options.Add(DRIVER_OPTION);
            options.Add(DIRECT_USB_OPTION);
            options.Add(BT_OPTION);
            options.Add(JSON_OPTION);
            options.Add(XML_OPTION);
            options.Add(TIMEOUT_OPTION);

            // Groups the network and driver modes together; the USB and Bluetooth options are
            // registered above but are not members of this group.
            groups.Add(new OptionGroup().CreateGroup(MULTICAST_OPTION, LOCAL_BROADCAST_OPTION, SUBNET_OPTION, DIRECTED_BROADCAST_OPTION, DRIVER_OPTION));
            // Groups the two output formats with the shared verbose option.
            groups.Add(new OptionGroup().CreateGroup(JSON_OPTION, XML_OPTION, ZebraCommandConstants.VERBOSE_OPTION));
        }

        public override string CommandName
        {
            get { return "discover"; }
        }

        public override string Description
        {
            get { return "Discover printers."; }
        }

        public override void Run(ParsedArguments opts)
        {
            // The XML flag is passed first and the JSON flag second; the handler decides what to
            // print from these.
            CommandLineDiscoHandler handler = new CommandLineDiscoHandler(opts.ContainsOption(XML_OPTION), opts.ContainsOption(JSON_OPTION));
            int timeout = 0;

            if (opts.ContainsOption(TIMEOUT_OPTION))
            {
                // A non-numeric timeout throws FormatException here.
                timeout = Int32.Parse(opts.GetOptionArgument(TIMEOUT_OPTION));
                VerboseFormatPrint("Discovery timeout set to: {0} ms\n", timeout);
            }
            else
            {
                // Bluetooth without an explicit timeout gets -1 instead of the default. For
                // example, "discover -b" passes -1 to BluetoothDiscoverer, while "discover -l"
                // passes 5000.
                timeout = (opts.ContainsOption(BT_OPTION)) ? -1 : DEFAULT_TIMEOUT;
                VerboseFormatPrint("Setting timeout to default of {0} ms\n", timeout);
            }

            // Because this is an if/else chain, a command that gives both -m and -l runs only
            // multicast.
            if (opts.ContainsOption(MULTICAST_OPTION))
            {
                int hops = Int32.Parse(opts.GetOptionArgument(MULTICAST_OPTION));
                VerboseFormatPrint("Performing multicast with {0} hops\n", hops);
                NetworkDiscoverer.Multicast(handler, hops);
            }
            else if (opts.ContainsOption(LOCAL_BROADCAST_OPTION))
            {
                VerbosePrint("Performing local broadcast");
                NetworkDiscoverer.LocalBroadcast(handler, timeout);
            }
            else if (opts.ContainsOption(SUBNET_OPTION))
            {
                string subnet = opts.GetOptionArgument(SUBNET_OPTION);
                VerboseFormatPrint("Scanning subnet {0}\n", subnet);
                NetworkDiscoverer.SubnetSearch(handler, subnet, timeout);
            }
            else if (opts.ContainsOption(DIRECTED_BROADCAST_OPTION))
            {
                string hostname = opts.GetOptionArgument(DIRECTED_BROADCAST_OPTION);
                VerboseFormatPrint("Performing directed broadcast of {0}\n", hostname);
                NetworkDiscoverer.DirectedBroadcast(handler, hostname, timeout);
            }
            else if (opts.ContainsOption(DRIVER_OPTION))
            {
                VerbosePrint("Scanning Driver USB ports");
                // Driver discovery returns a finished list. An empty list feeds nothing to the
                // handler but still reaches DiscoveryFinished, so the wait loop below ends.
                IList<DiscoveredPrinterDriver> printers = UsbDiscoverer.GetZebraDriverPrinters();
                foreach (DiscoveredPrinter printer in printers)
                {
                    handler.FoundPrinter(printer);
                }
                // Without this call, DiscoveryComplete would never be set on this path and the
                // loop below would not exit.
                handler.DiscoveryFinished();
            }
            else if (opts.ContainsOption(DIRECT_USB_OPTION))
            {
                VerbosePrint("Scanning USB ports");
                // A new ZebraPrinterFilter is passed to limit which USB devices are listed.
                IList<DiscoveredUsbPrinter> printers = UsbDiscoverer.GetZebraUsbPrinters(new ZebraPrinterFilter());
                foreach (DiscoveredPrinter printer in printers)
                {
                    handler.FoundPrinter(printer);
                }
                handler.DiscoveryFinished();
            }
            else if (opts.ContainsOption(BT_OPTION))
            {
                VerbosePrint("Performing Bluetooth discovery");
                BluetoothDiscoverer.FindPrinters(handler, timeout);
            }
            else
            {
                // Reached when no mode option is present; the timeout computed above is not used
                // here.
                VerbosePrint("Performing default discovery");
                NetworkDiscoverer.FindPrinters(handler);
            }

            // Run does not return until the handler reports completion. The loop checks every 10
            // ms and sets no limit of its own.
            while (!handler.DiscoveryComplete)
            {
                Sleeper.Sleep(10);
            }
        }

        /// <summary>
        /// The command takes no positional arguments; everything is given through options.
        /// </summary>
        protected override Range ExpectedArgRange => ZebraCommandConstants.ZERO_ARG_RANGE;

        public override string HelpMessage
        {
            get { return DefaultHelpMessage; }
        }

        /// <summary>
        /// Builds the help examples from the options' long names. The subnet examples show both a
        /// wildcard form and a range form of the address.
        /// </summary>
        public override string GetExamples()
        {
            var b = new System.Text.StringBuilder();
            b.Append($"Find printers using local search:\n");
            b.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} --{LOCAL_BROADCAST_OPTION.LongName}\n");

            b.Append($"Find all printers in a subnet:\n");
            b.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} --{SUBNET_OPTION.LongName} 1.2.3.*\n");

            b.Append($"Find all printers in a range:\n");
            b.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} --{SUBNET_OPTION.LongName} 1.2.3.4-100\n");

            b.Append($"Find all USB printers:\n");
            b.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} --{DRIVER_OPTION.LongName}\n");

            b.Append($"Find printers and return in XML\n");
            b.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} --{XML_OPTION.LongName}\n");

            b.Append($"Find printers with 5 hops and return in JSON\n");
            b.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} --{MULTICAST_OPTION.LongName} 5 --{JSON_OPTION.LongName}\n");

            b.Append($"Find all Bluetooth printers:\n");
            b.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} --{BT_OPTION.LongName}");

            return b.ToString();
        }
    }
}
