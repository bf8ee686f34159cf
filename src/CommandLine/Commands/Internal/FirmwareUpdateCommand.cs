/*
 * Implements the "update" command. It opens the printer named by the first positional argument and
 * reads that printer's firmware version. It also reads the version stored in the firmware file
 * named by the second argument. When the two versions differ, or when -f is given, it sends the
 * file through a Link-OS printer object. The local handler is wrapped in a verbose decorator
 * before it is passed to the update call. The printerOnline callback replaces the captured
 * connection variable, so the finally blocks close whichever connection is current.
 */
using System;
using System.IO;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Printer.Internal;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    class FirmwareUpdateCommand : Command
    {
        /// <summary>
        /// Positions of the positional arguments: the printer address first, then the firmware
        /// file.
        /// </summary>
        private static int CONNECTION_ARG_INDEX = 0;
        private static int FIRMWARE_FILE_INDEX = 1;

        /// <summary>
        /// When this option is absent, Run passes 0 as the timeout rather than any value of its
        /// own.
        /// </summary>
        private static Option TIMEOUT_OPTION = new Option("t", "timeout", "Timeout for the firmware to download, defaults to 180,000 (3 mins)").AddArg("mills", true);
        public static Option FORCE_OPTION = new Option("f", "force", "Update firmware even if the printer is up to date");

        /// <summary>
        /// Set from the handler's firmwareDownloadComplete callback and read only in the catch
        /// below, to decide whether to print a newline.
        /// </summary>
        private bool firmwareDownloadComplete;
        
        public FirmwareUpdateCommand()
        {
            options.Add(TIMEOUT_OPTION);
            options.Add(FORCE_OPTION);
            options.Add(ZebraCommandConstants.DRIVER_OPTION);
            options.Add(ZebraCommandConstants.USB_OPTION);
            options.Add(ZebraCommandConstants.TCP_OPTION);
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);

            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

        public override string CommandName
        {
            get { return "update"; }
        }

        public override string Description
        {
            get { return "Updates the firmware on the printer."; }
        }

        public override void Run(ParsedArguments opts)
        {
            // A non-numeric timeout throws FormatException here, before any connection is opened.
            long timeout = (opts.ContainsOption(TIMEOUT_OPTION)) ?
                        Int64.Parse(opts.GetOptionArgument(TIMEOUT_OPTION))
                        : 0;

            // Combines the first positional argument with the connection-type options to form the
            // connection string.
            string connectionString = GetConnectionFromArgs(opts, opts.GetArg(CONNECTION_ARG_INDEX));
            string firmwareZipFilePath = opts.GetArg(FIRMWARE_FILE_INDEX);
            
            VerbosePrint("Starting firmware update, this may take a while.");

            var connection = ConnectionBuilder.Build(connectionString);
            // The connection is opened before the try, so if Open throws, the finally below is
            // never reached.
            connection.Open();
            try
            {
                // The printer's current version is read before the file is opened. A missing or
                // unreadable file therefore fails after the connection is open, and the outer
                // finally then closes it.
                var currentVersion = FirmwareUtil.GetFWVersionFromPrinterConnection(connection);
                string newVersion = string.Empty;
                
                // The file is opened only to extract its version and is closed again before the
                // update. The update call later receives the path, not this stream.
                using (FileStream fileStream = new FileStream(firmwareZipFilePath, FileMode.Open, FileAccess.Read))
                {
                    newVersion = FirmwareUtil.ExtractFirmwareVersion(fileStream);
                }

                // The update proceeds when forced or when the versions differ. For example,
                // printer V1 and file V1 without -f skip to the "up to date" branch.
                if (opts.ContainsOption(FORCE_OPTION) || !FirmwareUtil.FirmwareVersionsMatch(currentVersion, newVersion))
                {
                    // A null result means the connected printer is not a Link-OS printer, which is
                    // handled in the else branch.
                    var zebraPrinter = ZebraPrinterFactory.CreateLinkOsPrinter(ZebraPrinterFactory.GetInstance(connection));

                    if (zebraPrinter != null)
                    {
                        try
                        {
                            FirmwareUpdateHandler handler = new CommandLineFirmwareUpdateHandler
                            {
                                printerOnline = (onlinePrinter, firmwareVersion) =>
                                {
                                    // This assigns to the captured local variable, so the Close
                                    // calls in the finally blocks act on the printer's new
                                    // connection rather than the original one.
                                    connection = onlinePrinter.Connection;
                                },

                                firmwareDownloadComplete = () =>
                                {
                                    // Sets the instance field, not a local variable, so the catch
                                    // below sees it after the callback runs.
                                    firmwareDownloadComplete = true;
                                    return;
                                },

                                progressUpdate = (bytesWritten, totalBytes) =>
                                {
                                    return;
                                }
                            };

                            // An empty version from the file gives a generic message instead of
                            // naming both versions.
                            if (string.IsNullOrEmpty(newVersion))
                            {
                                VerboseFormatPrint("Updating printer firmware...\n");
                            }
                            else
                            {
                                VerboseFormatPrint("Current printer firmware is {0}, upgrading to {1}...\n", currentVersion, newVersion);
                            }
                            // The decorator receives the verbose flag, the connection string and
                            // the file path, and it wraps the handler whose callbacks are defined
                            // above.
                            FirmwareUpdateHandler verboseHandler = new FirmwareUpdateHandlerVerboseDecorator(isVerbose, connectionString, firmwareZipFilePath, handler);
                            
                            try
                            {
                                // Called unconditionally because the version comparison has
                                // already been done above.
                                zebraPrinter.UpdateFirmwareUnconditionally(firmwareZipFilePath, timeout, verboseHandler);
                            }
                            catch (Exception)
                            {
                                // Prints a hint to the console, then rethrows the original
                                // exception unchanged.
                                Console.WriteLine("Error updating printer firmware.");
                                Console.WriteLine("Please check if your printer is online and try again.");
                                throw;
                            }
                        }
                        catch (Exception)
                        {
                            // On a failure before the download-complete callback has fired, a
                            // newline is printed before rethrowing.
                            if (!firmwareDownloadComplete)
                            {
                                VerboseFormatPrint("\n");
                            }
                            throw;
                        }
                        finally
                        {
                            // The outer finally calls Close again, so Close runs more than once on
                            // this path.
                            connection.Close();
                        }
                    }
                    else
                    {
                        connection.Close();
                        // Closes the connection first, then reports that the printer is not
                        // Link-OS.
                        throw new NotALinkOsPrinterException();
                    }
                }
                else
                {
                    // Reports the file's version, which matched the printer's version.
                    VerboseFormatPrint("Printer is up to date with firmware version {0}, not updating printer.\n", newVersion);
                    VerboseFormatPrint("Send with -f option to send anyways.\n");
                    connection.Close();
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Exactly two positional arguments are expected: the printer and the firmware file.
        /// </summary>
        protected override Range ExpectedArgRange => ZebraCommandConstants.TWO_ARG_RANGE;
        
        public override string HelpMessage
        {
            get => GetDefaultHelpWithCustomUsage($"usage: {ZebraCommandConstants.CMD_PREFIX} {CommandName} <printer> <firmwareFile> [<options>]\n");
        }

        public override string GetExamples()
        {
            var b = new System.Text.StringBuilder();
            b.Append("Update the firmware on printer at 1.2.3.4\n");
            b.AppendFormat("\t{0} {1} 1.2.3.4 /path/to/firmware.zpl\n", ZebraCommandConstants.CMD_PREFIX, CommandName);
            b.Append("Update the firmware via ZDesigner Driver\n");
            b.AppendFormat("\t{0} {1} \"ZDesigner QLn320\" /path/to/firmware.zpl --{2}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, ZebraCommandConstants.DRIVER_OPTION.LongName);
            b.Append("update the firmware via port 6101 and set the timeout to 10 mins\n");
            b.AppendFormat("\t{0} {1} 1.2.3.4:6101 /path/to/firmware.zpl --{2} 600000\n", ZebraCommandConstants.CMD_PREFIX, CommandName, TIMEOUT_OPTION.LongName);
            b.Append("Update the firmware via Driverless USB\n");
            b.AppendFormat("\t{0} {1} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" /path/to/firmware.zpl\n", ZebraCommandConstants.CMD_PREFIX, CommandName);
            b.Append("Update the firmware via Bluetooth using verbose mode\n");
            b.AppendFormat("\t{0} {1} BT:11:22:33:44:55:66 /path/to/firmware.zpl --{2}", ZebraCommandConstants.CMD_PREFIX, CommandName, ZebraCommandConstants.VERBOSE_OPTION.LongName);

            return b.ToString();
        }

        /// <summary>
        /// Adds no members. Run's object initializer assigns the printerOnline,
        /// firmwareDownloadComplete and progressUpdate callbacks that FirmwareUpdateHandler
        /// declares.
        /// </summary>
        class CommandLineFirmwareUpdateHandler : FirmwareUpdateHandler
        {
        }
    }
}
