/*
 * Reads the image file named by the single positional argument, optionally resizes it, and writes
 * it under a remote file name to a printer, a local file or standard output. Run first checks the
 * width and height options. It then gets the remote name from GetRemoteFilePath and the
 * destination stream from GetOutputStream, which calls CreatePrinterOutputStream when a printer is
 * named. A printer stream is opened before the image is read. Like any other destination, it is
 * closed in the finally block, so it is released whether PrinterUtil.ConvertGraphic succeeds or
 * throws.
 */
using System;
using System.IO;
using System.Text;

using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Graphics;
using Zebra.Sdk.Printer.Internal;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;
using Zebra.Sdk.Comm;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    /// <summary>
    /// Registers its options in the constructor and does all of its work in Run; the remaining
    /// members supply the name, description, argument count and help text.
    /// </summary>
    internal class ConvertGraphicCommand : Command
    {
        //Command Line Options for the convert graphics command.
        private static Option HEIGHT_OPTION = new Option ("y", "height", "Image height in pixels").AddArg ("height", true);
        private static Option WIDTH_OPTION = new Option ("x", "width", "Image width in pixels").AddArg ("width", true);
        /// <summary>
        /// When this option is absent, GetRemoteFilePath falls back to DEFAULT_REMOTE_FILE, so the
        /// graphic always gets a remote name.
        /// </summary>
        private static Option REMOTE_NAME_OPTION = new Option ("n", "name", "Name to save on the printer, if not given, will default to E:IMG.GRF").AddArg ("fileName", true);
        private static Option SAVE_OPTION = new Option ("s", "save", "Save to a local file").AddArg ("filePath", true);
        /// <summary>
        /// The argument is the destination address. CreatePrinterOutputStream hands it either to a
        /// driver connection or straight to PrinterConnectionOutputStream.
        /// </summary>
        private static Option PRINTER_OPTION = new Option("p", "printer", "Printer to send the graphic to.").AddArg ("destination", true);

        //Index of the graphic file argument
        private static int GRAPHIC_FILE_INDEX = 0;
        // Default remote file name when none is given
        private static string DEFAULT_REMOTE_FILE = "E:IMG.GRF";


        public ConvertGraphicCommand()
        {
            options.Add(HEIGHT_OPTION);
            options.Add(WIDTH_OPTION);
            options.Add(REMOTE_NAME_OPTION);
            options.Add(SAVE_OPTION);
            options.Add(PRINTER_OPTION);
            options.Add(ZebraCommandConstants.TCP_OPTION);
            options.Add(ZebraCommandConstants.USB_OPTION);
            options.Add(ZebraCommandConstants.DRIVER_OPTION);
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);

            // Puts the save and printer destinations in one option group. If both are still
            // present, GetOutputStream checks the printer first, so the printer wins.
            groups.Add(new OptionGroup().CreateGroup(new Option[] { SAVE_OPTION, PRINTER_OPTION }));
            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

        public override string CommandName
        {
            get { return "graphic"; }
        }

        public override string Description
        {
            get { return "Converts a graphic for storage on a printer."; }
        }

        public override void Run(ParsedArguments opts)
        {
            //Dimensions specified.  Must specify width and height or neither
            if (opts.ContainsOption(HEIGHT_OPTION) ^ opts.ContainsOption(WIDTH_OPTION))
            {
                // The XOR is true only when exactly one of the two is present. For example,
                // --height 80 alone throws here, while both options or neither pass.
                throw new ArgumentException("Must specify both width and height or neither.");
            }

            //Read the arguments.
            String remoteName = GetRemoteFilePath(opts);
            // The stream is created before the try block. If GetOutputStream throws, there is
            // nothing for the finally block to dispose.
            Stream outStream = GetOutputStream(opts);

            try
            {
                // Opening happens inside the try block, so a failed open still reaches
                // ClosePrinterConnection and Dispose in the finally block.
                if (outStream is PrinterConnectionOutputStream)
                {
                    ((PrinterConnectionOutputStream) outStream).OpenPrinterConnection();
                }

                //Get the source image
                String imagePath = opts.GetArg(GRAPHIC_FILE_INDEX);
                // The check runs after the destination stream exists. A missing image therefore
                // throws inside the try block, and the already created stream is still closed.
                FileInfo file = new FileInfo(imagePath);
                if (file.Exists)
                {
                    VerbosePrint(String.Format("Reading image file {0}", imagePath));
                    ZebraImageI sourceImage = ZebraImageFactory.GetImage(imagePath);

                    // int.Parse throws FormatException for non-numeric text such as "80px". An
                    // absent option becomes 0.
                    int dstHeight = opts.ContainsOption(HEIGHT_OPTION) ? int.Parse(opts.GetOptionArgument(HEIGHT_OPTION)) : 0;
                    int dstWidth = opts.ContainsOption(WIDTH_OPTION) ? int.Parse(opts.GetOptionArgument(WIDTH_OPTION)) : 0;
                    // A zero in either dimension counts as keeping the current size. For example,
                    // --height 0 --width 80 passes the both-or-neither check and is reported here
                    // as unchanged. The zeros are still passed to ConvertGraphic as given.
                    if (dstHeight == 0 || dstWidth == 0)
                    {
                        VerbosePrint("Keeping current image dimensions");
                    }
                    else
                    {
                        VerbosePrint(String.Format("Resizing image to height: {0}, width {1}", dstHeight, dstWidth));
                    }

                    //Convert and output the graphic
                    VerbosePrint("Converting Graphic");
                    // Width is passed before height, which is the reverse of the order in which
                    // they were read above.
                    PrinterUtil.ConvertGraphic(remoteName, sourceImage, dstWidth, dstHeight, outStream);
                }
                else
                {
                    throw new ArgumentException(String.Format("Image file {0} not found ", imagePath));
                }
            }
            finally
            {
                // The printer stream is closed and disposed here, and so is the file or standard
                // output stream, which flushes what was written to it.
                if (outStream is PrinterConnectionOutputStream)
                {
                    ((PrinterConnectionOutputStream)outStream).ClosePrinterConnection();
                }
                // Runs for every destination, including standard output and a local file, after
                // any printer connection has been closed.
                outStream.Dispose();
            }
        }

        //Determines what our output stream should be from the specified arguments.
        private Stream GetOutputStream(ParsedArguments opts)
        {
            Stream outStream;

            VerbosePrint("Determining output");
            // The order of checks decides the destination: printer first, then save, and standard
            // output when neither option is given.
            if (opts.ContainsOption(PRINTER_OPTION)) //Check if the printer option was specified
            {
                outStream = CreatePrinterOutputStream(opts);
            }
            else if (opts.ContainsOption(SAVE_OPTION))
            {
                //File to save to was specified
                String localFile = opts.GetOptionArgument(SAVE_OPTION);
                VerbosePrint(String.Format("Outputting to {0}", localFile));
                // FileMode.Create makes a new file or truncates an existing one as soon as the
                // stream is created, before the image file is even checked.
                outStream = new FileStream(localFile, FileMode.Create);
            }
            else
            {
                VerbosePrint("Outputting to system out");
                outStream = Console.OpenStandardOutput();
            }

            return outStream;
        }

        //Opens a stream to a printer
        //Dependent on the connection type.
        private Stream CreatePrinterOutputStream(ParsedArguments opts)
        {
            String printerAddress = opts.GetOptionArgument(PRINTER_OPTION);
            if (opts.ContainsOption(ZebraCommandConstants.DRIVER_OPTION))
            {
                VerbosePrint(String.Format("Creating ZDesigner Driver connection to {0}", printerAddress));
                // With the driver option, the address is read as a driver printer name and wrapped
                // in a DriverPrinterConnection. The connection is not opened here; Run opens it.
                return new PrinterConnectionOutputStream(new DriverPrinterConnection(printerAddress));
            }
            else
            {
                VerbosePrint(String.Format("Creating connection to {0}", printerAddress));
                // Without the driver option, the raw address string goes to
                // PrinterConnectionOutputStream's own constructor.
                return new PrinterConnectionOutputStream(printerAddress);
            }
        }

        //Figures out our remote file to store the graphic to
        //based on the arguments.
        private String GetRemoteFilePath(ParsedArguments opts)
        {
            String remoteName;
            if (opts.ContainsOption(REMOTE_NAME_OPTION))
            {
                remoteName = opts.GetOptionArgument(REMOTE_NAME_OPTION);
            } else
            {
                // Used only when no name option was given. An empty --name argument is kept as
                // passed.
                remoteName = DEFAULT_REMOTE_FILE;
            }

            VerbosePrint(String.Format("Remote name {0}", remoteName));
            return remoteName;
        }

        protected override Range ExpectedArgRange
        {
            // Exactly one positional argument, the graphic file, read in Run at
            // GRAPHIC_FILE_INDEX.
            get { return ZebraCommandConstants.ONE_ARG_RANGE; }
        }

        public override string HelpMessage
        {
            get { return GetDefaultHelpWithCustomUsage(String.Format("usage: {0} {1} <graphicFile> [<options>]\n", ZebraCommandConstants.CMD_PREFIX, CommandName)); }
        }

        public override String GetExamples()
        {
            StringBuilder sb = new StringBuilder();

            //Basic Convert Graphic.
            sb.Append("Convert myPic.png and output to commandline\n");
            // The examples use each option's LongName, so the help text follows any renamed
            // option.
            sb.Append(String.Format("\t{0} {1} /path/to/myPic.png\n", ZebraCommandConstants.CMD_PREFIX, CommandName));

            //Convert to a file on a printer
            sb.Append("Convert myPic.jpg, rename to E:PIC.GRF, and store it to the printer\n");
            sb.Append(String.Format("\t{0} {1} /path/to/myPic.png --{2} E:PIC.GRF --{3} 1.2.3.4\n",
                ZebraCommandConstants.CMD_PREFIX, CommandName, REMOTE_NAME_OPTION.LongName, PRINTER_OPTION.LongName));

            // Resize the graphic
            sb.Append("Convert myPic.gif via port 6101, change its size, rename to myPic.png, using verbose mode\n");
            sb.Append(String.Format("\t{0} {1} /path/to/myPic.gif --{2} 80 --{3} 80 --{4} E:PIC.GRF --{5} 1.2.3.4:6101 --{6}\n",
                ZebraCommandConstants.CMD_PREFIX, CommandName, HEIGHT_OPTION.LongName, WIDTH_OPTION.LongName, REMOTE_NAME_OPTION.LongName, PRINTER_OPTION.LongName, ZebraCommandConstants.VERBOSE_OPTION.LongName));

            // Convert using ZDesigner Driver
            sb.Append("Convert myPic.bmp via ZDesigner Driver connection\n");
            sb.Append(String.Format("\t{0} {1} /path/to/myPic.bmp --{2} \"ZDesigner QLn320\" --{3}\n",
                ZebraCommandConstants.CMD_PREFIX, CommandName, PRINTER_OPTION.LongName, ZebraCommandConstants.DRIVER_OPTION.LongName));

            // Convert using Bluetooth
            sb.Append("Convert myPic.bmp via Bluetooth connection\n");
            sb.Append(String.Format("\t{0} {1} /path/to/myPic.bmp --{2} 11:22:33:44:55:66 --{3}",
                ZebraCommandConstants.CMD_PREFIX, CommandName, PRINTER_OPTION.LongName, ZebraCommandConstants.BLUETOOTH_OPTION.LongName));

            return sb.ToString();
        }
    }
}
