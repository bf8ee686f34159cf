using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Zebra.Sdk.Comm;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;
namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    /// <summary>
    /// A <see cref="Command"/> used to convert TTF/TTE fonts to a format that Zebra printers
    /// can understand and either output the converted contents to a file or send the 
    /// contents directly to a Zebra printer.
    /// </summary>
    internal class ConvertFontCommand : Command
    {

        /// <summary>
        /// TTF and TTE are mutually exclusive through the first option group; with neither,
        /// DetermineTypeToSave infers the type from the file extension.
        /// </summary>
        private static Option TTF_OPTION = new Option("f", "ttf", "Convert as TTF");
        private static Option TTE_OPTION = new Option("e", "tte", "Convert as TTE");
        private static Option NAME_OPTION = new Option("n", "name", "Name of the font to be stored on the printer. Will default to E:FONT.[TTF|TTE]").AddArg("pathName", true);
        private static Option SAVE_OPTION = new Option("s", "save", "Save output to local file").AddArg("filePath", true);
        private static Option PRINTER_OPTION = new Option("p", "printer", "Printer to send the font").AddArg("printerName", true);

        private static int FONT_FILEPATH_INDEX = 0;
        /// <summary>
        /// Zero or one positional argument: the font file path, or standard input when it is
        /// absent.
        /// </summary>
        private static Range ARG_RANGE = new Range(0, 1);
        private static String TTE = "tte";
        private static String TTF = "ttf";

        /// <summary>
        /// Standard constructor.
        /// </summary>
        public ConvertFontCommand() : base()
        {
            options.Add(NAME_OPTION);
            options.Add(TTE_OPTION);
            options.Add(TTF_OPTION);
            options.Add(SAVE_OPTION);
            options.Add(PRINTER_OPTION);
            options.Add(ZebraCommandConstants.DRIVER_OPTION);
            options.Add(ZebraCommandConstants.USB_OPTION);
            options.Add(ZebraCommandConstants.TCP_OPTION);
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);

            // Only one of these options can be used at a time.
            groups.Add(new OptionGroup().CreateGroup(new Option[] { TTF_OPTION, TTE_OPTION }));
            // Printer and save are exclusive, so Run only ever chooses between sending to the
            // printer and writing to a file or the console.
            groups.Add(new OptionGroup().CreateGroup(new Option[] { PRINTER_OPTION, SAVE_OPTION }));
            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

        #region overrides
        /// <inheritdoc /> 
        public override string CommandName
        {
            get
            {
                return "convertfont";
            }
        }

        /// <inheritdoc /> 
        public override string Description
        {
            get
            {
                return "Converts a TTF/TTE font for storage on a Zebra Printer.";
            }
        }

        /// <inheritdoc /> 
        public override void Run(ParsedArguments opts)
        {
            // Type is resolved before the input stream is opened, so the extension check reads the
            // path argument even when input comes from standard input.
            String typeToSave = DetermineTypeToSave(opts);
            Stream fontInput = GetFontInputStream(opts);
            // A printer argument that cannot be resolved gives null here, so the font silently
            // goes to the console output path instead of raising an error.
            String connectionString = GetConnectionString(opts);

            if (connectionString != null)
            {
                SendFontToPrinter(opts, typeToSave, fontInput, connectionString);
            }
            else
            {
                SendFontToOutputStream(opts, typeToSave, fontInput);
            }
        }
        #endregion overrides

        #region private methods
        /// <summary>
        /// Sends a converted font to an output stream
        /// </summary>
        /// <param name="opts">The arguments provided by the user</param>
        /// <param name="fontType">The type of font to convert to (either "TTF" or "TTE")</param>
        /// <param name="fontInput">The <see cref="Stream"/> containing the font contents</param>
        private void SendFontToOutputStream(ParsedArguments opts, String fontType, Stream fontInput)
        {
            Stream outputStream = null;

            try
            {
                // Determine and open/create output file
                if (opts.ContainsOption(SAVE_OPTION))
                {
                    String outputFileName = opts.GetOptionArgument(SAVE_OPTION);
                    VerboseFormatPrint("Saving font to file {0}\n", new object[] { outputFileName });
                    outputStream = new FileStream(outputFileName, FileMode.Create);
                }
                else
                { // Default to system out
                    VerbosePrint("Outputting font to system out.");
                    // Without -s the converted font is buffered in memory and written to the
                    // console as lowercase hex once conversion ends, e.g. bytes 0x1F 0xA0 print as
                    // "1fa0".
                    outputStream = new MemoryStream();
                }

                // Save output in the appropriate format
                if (Regex.IsMatch(fontType, TTF, RegexOptions.IgnoreCase))
                {
                    FontConverterZpl.SaveAsTtfPrinterFont(fontInput, outputStream, GetFontName(opts, TTF));

                }
                else if (Regex.IsMatch(fontType, TTE, RegexOptions.IgnoreCase))
                {
                    FontConverterZpl.SaveAsTtePrinterFont(fontInput, outputStream, GetFontName(opts, TTE));
                }
            }
            finally
            {
                // The hex dump sits in finally, so partial output is still printed when conversion
                // throws; fontInput is disposed last, as on the printer path.
                if(outputStream is FileStream)
                    outputStream.Dispose();
                else if(outputStream is MemoryStream)
                {
                    outputStream.Position = 0;
                    using(BinaryReader reader = new BinaryReader(outputStream))
                        Console.Write(string.Concat(Array.ConvertAll(reader.ReadBytes((int)outputStream.Length), x => x.ToString("x2"))));
                }
                fontInput.Dispose();
            }
        }

        /// <summary>
        /// Sends a font to a printer
        /// </summary>
        /// <param name="opts">The arguments provided by the user</param>
        /// <param name="fontType">The type of font to convert to (either "TTF" or "TTE")</param>
        /// <param name="fontInput">The <see cref="Stream"/> containing the font contents</param>
        /// <param name="connectionString">The connection string of the printer</param>
        private void SendFontToPrinter(ParsedArguments opts, String fontType, Stream fontInput, String connectionString)
        {
            Connection connection = null;
            try
            {
                // Send the font to the printer
                connection = ConnectionBuilder.Build(connectionString);
                connection.Open();
                // A null printer means the device is not Link-OS, which is reported by the
                // exception below rather than by a null dereference.
                ZebraPrinterLinkOs printer = ZebraPrinterFactory.CreateLinkOsPrinter(ZebraPrinterFactory.GetInstance(connection));

                if (printer != null)
                {
                    if (Regex.IsMatch(fontType, TTF, RegexOptions.IgnoreCase))
                    {
                        VerbosePrint("Sending TTF to printer.");
                        printer.DownloadTtfFont(fontInput, GetFontName(opts, TTF));
                    }
                    else if (Regex.IsMatch(fontType, TTE, RegexOptions.IgnoreCase))
                    {
                        VerbosePrint("Sending TTE to printer.");
                        printer.DownloadTteFont(fontInput, GetFontName(opts, TTE));
                    }
                }
                else
                {
                    throw new NotALinkOsPrinterException();
                }
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                }
                // The input is disposed here even when it is standard input, because ownership
                // passes to this method.
                fontInput.Dispose();
            }
        }

        /// <summary>
        /// Gets the name of a font.
        /// </summary>
        /// <param name="opts">The arguments provided by the user</param>
        /// <param name="ext">The file extension of the font</param>
        /// <returns>The font name</returns>
        private String GetFontName(ParsedArguments opts, String ext)
        {
            String fontName = opts.ContainsOption(NAME_OPTION) ? opts.GetOptionArgument(NAME_OPTION) : GetDefaultFontName(ext);
            VerboseFormatPrint("Font name {0}\n", new object[] { fontName });
            return fontName;
        }

        /// <summary>
        /// Gets the default name of the font.
        /// </summary>
        /// <param name="ext">The file extension of the font</param>
        /// <returns>The default name</returns>
        private String GetDefaultFontName(String ext)
        {
            // For example, "tte" gives "E:FONT.TTE".
            return String.Format("E:FONT.{0}", ext.ToUpper());
        }

        /// <summary>
        /// Gets the connection string based on the provided command line
        /// arguments
        /// </summary>
        /// <param name="opts">The command line arguments</param>
        /// <returns>The connection</returns>
        private string GetConnectionString(ParsedArguments opts)
        {
            if (opts.ContainsOption(PRINTER_OPTION))
            {
                try
                {
                    return GetConnectionFromArgs(opts, opts.GetOptionArgument(PRINTER_OPTION));
                }catch(Exception){};
            }
            return null;
        }

        /// <summary>
        /// Gets the <see cref="Stream"/> to pull the contents of the font file from.
        /// </summary>
        /// <param name="opts">The command line arguments</param>
        /// <returns>The font file <see cref="Stream"/></returns>
        private Stream GetFontInputStream(ParsedArguments opts)
        {
            String fontArgFile = opts.GetArg(FONT_FILEPATH_INDEX);
            if (fontArgFile != null)
            {
                VerboseFormatPrint("Reading from {0}\n", new object[] { fontArgFile });
                // FileMode.Open throws when the file is missing; there is no friendly message for
                // this, unlike the certificate command.
                return new FileStream(fontArgFile, FileMode.Open, FileAccess.Read);
            }
            else
            {
                VerbosePrint("Reading from Console in\n");
                return System.Console.OpenStandardInput();
            }
        }

        /// <summary>
        /// Determines what font type to format the font file as when storing on a printer.
        /// </summary>
        /// <param name="opts">The command line arguments</param>
        /// <returns>Either "TTF" or "TTE"</returns>
        private String DetermineTypeToSave(ParsedArguments opts)
        {
            if (opts.ContainsOption(TTE_OPTION))
            {
                VerboseFormatPrint("Coverting as {0}\n", new object[] { TTE });
                return TTE;
            }
            else if (opts.ContainsOption(TTF_OPTION))
            {
                VerboseFormatPrint("Coverting as {0}\n", new object[] { TTF });
                return TTF;
            }
            else if (opts.GetArg(FONT_FILEPATH_INDEX) != null)
            {
                // Explicit -e or -f wins over the extension; an unknown extension or no path at
                // all defaults to TTF.
                String fileExt = Path.GetExtension(opts.GetArg(FONT_FILEPATH_INDEX)).TrimStart('.');
                // Unanchored and case-insensitive, so any extension containing "tte", such as
                // "TTE" or "xtte", selects TTE.
                if (Regex.IsMatch(fileExt, TTE, RegexOptions.IgnoreCase))
                {
                    VerboseFormatPrint("Coverting as {0}\n", new object[] { TTE });
                    return TTE;
                }
                else if (Regex.IsMatch(fileExt, TTF, RegexOptions.IgnoreCase))
                {
                    VerboseFormatPrint("Coverting as {0}\n", new object[] { TTF });
                    return TTF;
                }
                else
                {
                    VerboseFormatPrint("Coverting as {0}\n", new object[] { TTF });
                    return TTF;
                }
            }
            else
            {
                VerboseFormatPrint("Coverting as {0}\n", new object[] { TTF });
                return TTF;
            }
        }
        #endregion private methods

        #region overrides   
        /// <inheritdoc /> 
        protected override Range ExpectedArgRange
        {
            get
            {
                return ARG_RANGE;
            }
        }

        /// <inheritdoc /> 
        public override string HelpMessage
        {
            get
            {
                return GetDefaultHelpWithCustomUsage(String.Format("usage: {0} {1} <fontFile> [<options>]\n",
                              ZebraCommandConstants.CMD_PREFIX, CommandName));
            }
        }

        /// <inheritdoc /> 
        public override string GetExamples()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("Convert a font file\n");
            sb.AppendFormat("\t{0} {1} /path/to/my/font.tte\n", ZebraCommandConstants.CMD_PREFIX, CommandName);

            sb.Append("Convert a font file as TTF and store onto a printer, named E:ASDF.TTF\n");
            sb.AppendFormat("\t{0} {1} /path/to/my/font.ttf --{2} --{3} 1.2.3.4 --{4} E:ASDF.TTF\n",
                ZebraCommandConstants.CMD_PREFIX, this.CommandName, TTF_OPTION.LongName, PRINTER_OPTION.LongName, NAME_OPTION.LongName);

            sb.Append("Convert a font as a TTE and save to local file system\n");
            sb.AppendFormat("\t{0} {1} /path/to/font.tte --{2} --{3} convertedFont.zpl\n",
                ZebraCommandConstants.CMD_PREFIX, this.CommandName, TTE_OPTION.LongName, SAVE_OPTION.LongName);

            sb.Append("Convert a font file as TTF and store onto a printer via ZDesigner Driver, named E:ASDF.TTF\n");
            sb.AppendFormat("\t{0} {1} /path/to/my/font.ttf --{2} --{3} \"ZDesigner QLn420\" --{4} --{5} E:ASDF.TTF\n",
                ZebraCommandConstants.CMD_PREFIX, this.CommandName, TTF_OPTION.LongName, PRINTER_OPTION.LongName, ZebraCommandConstants.DRIVER_OPTION.LongName, NAME_OPTION.LongName);
            
            sb.Append("Convert a font file as TTF and store onto a printer via Driverless USB, named E:ASDF.TTF\n");
            sb.AppendFormat("\t{0} {1} /path/to/my/font.ttf --{2} --{3} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" --{4} E:ASDF.TTF\n",
                ZebraCommandConstants.CMD_PREFIX, this.CommandName, TTF_OPTION.LongName, PRINTER_OPTION.LongName, NAME_OPTION.LongName);

            sb.Append("Convert a font file as TTF and store onto a printer via Bluetooth, named E:ASDF.TTF\n");
            sb.AppendFormat("\t{0} {1} /path/to/my/font.ttf --{2} --{3} 11:22:33:44:55:66 --{4} E:ASDF.TTF",
                ZebraCommandConstants.CMD_PREFIX, this.CommandName, TTF_OPTION.LongName, PRINTER_OPTION.LongName, NAME_OPTION.LongName);

            return sb.ToString();
        }
        #endregion overrides
    }
}
