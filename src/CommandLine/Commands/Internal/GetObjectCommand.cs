/*
 * Implements the "get" command. It fetches a file from the printer, by FTP when a password is
 * given and otherwise over the printer connection, and writes the bytes to a local file or to the
 * console. All output goes through one Stream chosen up front: a FileStream for --save, or a
 * MemoryStream that the finally block decodes as UTF-8 and writes to the console. Because that
 * console output happens in finally, it also runs when the fetch throws; in that case the buffer
 * is still empty and nothing is printed.
 */
using System;
using System.IO;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    class GetObjectCommand : Command
    {
        private static Option SAVE_OPTION = new Option("s", "save", "Save to local file").AddArg("filePath", true);
        /// <summary>
        /// The presence of this option alone switches retrieval to FTP, using its argument as the
        /// password.
        /// </summary>
        private static Option FTP_PASSWORD = new Option("p", "password", "FTP Password (if specified will only attempt FTP retrieval)").AddArg("password", true);
        /// <summary>
        /// Positions of the positional arguments: the printer address first, then the path of the
        /// file on the printer.
        /// </summary>
        private static int CONNECTION_ARG_INDEX = 0;
        private static int FILE_PATH_INDEX = 1;

        public GetObjectCommand()
        {
            options.Add(SAVE_OPTION);
            options.Add(FTP_PASSWORD);
            options.Add(ZebraCommandConstants.DRIVER_OPTION);
            options.Add(ZebraCommandConstants.USB_OPTION);
            options.Add(ZebraCommandConstants.TCP_OPTION);
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);

            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

        public override string CommandName
        {
            get { return "get"; }
        }

        public override string Description
        {
            get { return "Retrieves files from the printer."; }
        }

        public override void Run(ParsedArguments opts)
        {
            Stream stream = null;

            try
            {
                // Read before the ContainsOption check; the value is only used when the option is
                // present.
                string saveFile = opts.GetOptionArgument(SAVE_OPTION);

                if (opts.ContainsOption(SAVE_OPTION))
                {
                    VerboseFormatPrint("Output going to file {0}\n", saveFile);
                    // FileMode.Create truncates an existing file. The file is created before the
                    // fetch, so a failed fetch leaves it empty.
                    stream = new FileStream(saveFile, FileMode.Create);
                }
                else
                {
                    VerbosePrint("Output going to system out");
                    // Buffers the fetched bytes so the finally block can print them as text.
                    stream = new MemoryStream();
                }

                string address = opts.GetArg(CONNECTION_ARG_INDEX);

                byte[] dataBytesRead;
                if (opts.ContainsOption(FTP_PASSWORD))
                {
                    VerboseFormatPrint("Preparing to fetch file {0} on printer at {1} via FTP\n", opts.GetArg(FILE_PATH_INDEX), address);
                    // The FTP path also goes through GetConnectionFromArgs, and the password comes
                    // from the option argument.
                    dataBytesRead = PrinterUtil.GetObjectFromPrinterViaFtp(GetConnectionFromArgs(opts, address), opts.GetArg(FILE_PATH_INDEX), opts.GetOptionArgument(FTP_PASSWORD));
                    stream.Write(dataBytesRead, 0, dataBytesRead.Length);
                }
                else
                {
                    VerboseFormatPrint("Preparing to fetch file {0} on printer at {1}\n", opts.GetArg(FILE_PATH_INDEX), address);
                    byte[] buffer = PrinterUtil.GetObjectFromPrinter(GetConnectionFromArgs(opts, address), opts.GetArg(FILE_PATH_INDEX));
                    stream.Write(buffer, 0, buffer.Length);
                }
            }
            finally
            {
                // Disposing the FileStream flushes and closes the saved file. A null stream, left
                // when the FileStream constructor throws, matches neither branch.
                if (stream is FileStream)
                {
                    stream.Dispose();
                }
                else if (stream is MemoryStream ms)
                {
                    // Rewinds the buffer, because Write left the position at the end and reading
                    // from there would return no bytes.
                    ms.Position = 0;
                    // Disposing the BinaryReader also disposes the MemoryStream it wraps.
                    using (BinaryReader reader = new BinaryReader(ms))
                    {
                        // The length is cast to int and the bytes are decoded as UTF-8, so bytes
                        // that are not valid UTF-8 print as replacement characters.
                        Console.Write(System.Text.Encoding.UTF8.GetString(reader.ReadBytes((int)ms.Length)));
                    }
                }
            }
        }

        /// <summary>
        /// Exactly two positional arguments are expected: the printer and the file on the printer.
        /// </summary>
        protected override Range ExpectedArgRange => ZebraCommandConstants.TWO_ARG_RANGE;

        public override string HelpMessage
        {
            get => GetDefaultHelpWithCustomUsage($"usage: {ZebraCommandConstants.CMD_PREFIX} {CommandName} <printer> <fileOnPrinter> [<options>]\n");
        }

        public override string GetExamples()
        {
            var b = new System.Text.StringBuilder();
            b.Append($"Fetch a file on the printer and output contents to command line\n");
            b.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} 1.2.3.4 E:FILE.ZPL\n");
            b.Append($"Fetch a file on the printer and save to a local file\n");
            b.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} 1.2.3.4 E:FILE.ZPL --{SAVE_OPTION.LongName} local.zpl\n");
            b.Append($"Fetch a file on the printer via ZDesigner Driver and output contents to command line\n");
            b.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} \"ZDesigner QLn320\" E:FILE.ZPL --{ZebraCommandConstants.DRIVER_OPTION.LongName}\n");
            b.Append($"Fetch a file on the printer via port 6101 and output contents to command line\n");
            b.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} 1.2.3.4:6101 E:FILE.ZPL\n");
            b.Append($"Fetch a file on the printer via FTP and output contents to command line\n");
            b.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} 1.2.3.4 E:FILE.ZPL --{FTP_PASSWORD.LongName} ftpPassword\n");
            b.Append("Fetch a file on the printer via Driverless USB and output contents to command line\n");
            b.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" E:FILE.ZPL\n");
            b.Append("Fetch a file on the printer via Bluetooth and output contents to command line\n");
            b.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} BT:11:22:33:44:55:66 E:FILE.ZPL");

            return b.ToString();
        }
    }
}
