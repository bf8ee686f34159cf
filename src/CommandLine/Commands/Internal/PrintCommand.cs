/*
 * Implements the "print" command, which merges XML or CSV data with a template and sends the
 * result to a printer. Run gets a data stream from GetInputSource: a file, the literal argument
 * text, or all of standard input. It takes the template path and quantity from options, and writes
 * output to a file under --save or to an in-memory buffer otherwise. It then calls
 * XmlPrinter.Print or CsvPrinter.Print. Its finally block echoes buffered output to the console
 * and disposes the streams it opened, whether or not printing succeeded.
 */
namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    using System;
    using System.IO;
    using Zebra.Sdk.CommandLine.Internal;
    using Zebra.Sdk.Printer;
    using Zebra.Sdk.Util.Internal;
    using System.Text;

    /// <summary>
    /// This command will send either a csv or an xml file to a remote printer
    /// input parameters:
    /// &lt;conn&gt; &lt;filePath&gt;
    /// </summary>
    internal class PrintCommand : Command
    {


        /// <summary>
        /// The template, save and quantity options each take one value, read later with
        /// GetOptionArgument.
        /// </summary>
        static private Option TEMPLATE_FILE = new Option("t", "template", "Template File").AddArg("filePath", true);
        static private Option SAVE_OPTION = new Option("s", "save", "Save output to file").AddArg("filePath", true);
        /// <summary>
        /// The quantity stays the raw string and is handed to the printer classes unparsed; it is
        /// null when the option is absent.
        /// </summary>
        static private Option QUANTITY_OPTION = new Option("q", "quantity", "Label Quantity").AddArg("num", true);
        static private Option XML_OPTION = new Option("x", "xml", "XML print");
        static private Option CSV_OPTION = new Option("c", "csv", "CSV print");
        static private int CONNECTION_ARG_INDEX = 0;
        static private int PRINT_ARG_INDEX = 1;
        /// <summary>
        /// One or two positional arguments: the connection is required, and when the data argument
        /// at index 1 is omitted the data is read from standard input.
        /// </summary>
        static private Range ARG_RANGE = new Range(1, 2);
        
        
        
        public PrintCommand()
        {
            options.Add(TEMPLATE_FILE);
            options.Add(SAVE_OPTION);
            options.Add(QUANTITY_OPTION);
            options.Add(XML_OPTION);
            options.Add(CSV_OPTION);
            options.Add(ZebraCommandConstants.TCP_OPTION);
            options.Add(ZebraCommandConstants.DRIVER_OPTION);
            options.Add(ZebraCommandConstants.USB_OPTION);
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);
            
            // XML and CSV are grouped together; Run also throws if neither is given.
            groups.Add(new OptionGroup().CreateGroup(new Option[]{XML_OPTION, CSV_OPTION}));
            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

        /// <summary>
        /// Gets the command name.
        /// </summary>
        public override String CommandName
        {
            get
            {
                return "print";
            }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        public override String Description
        {
            get
            {
                return "Print XML or CSV files.";
            }
        }

        
        /// <summary>
        /// Runs the command with the given arguments.
        /// Exceptions may be thrown, and are handled by Run(args) method
        /// </summary>
        /// <param name="opts">The options to run these commands with.</param>
        public override void Run(ParsedArguments opts)
        {
            Stream inputSource = null;
            Stream outputSource = null;
            try
            {
            	// The input is obtained first, so a failure there leaves outputSource null and no
            	// save file is created or truncated.
            	inputSource = GetInputSource(opts);
            	String templateFile = GetTemplateFile(opts);
            	String quantity = opts.ContainsOption(QUANTITY_OPTION) ? opts.GetOptionArgument(QUANTITY_OPTION) : null;
				// FileMode.Create overwrites an existing save file. Without --save, the generated
				// output collects in a MemoryStream and is written to the console in the finally
				// block.
				outputSource = opts.ContainsOption(SAVE_OPTION) ? new FileStream(opts.GetOptionArgument(SAVE_OPTION), FileMode.Create) 
					: new MemoryStream();
				
				// XML is checked before CSV. The ArgumentException for neither flag comes only
				// after the input has been read and the output stream opened, so both are released
				// in finally.
				if (opts.ContainsOption(XML_OPTION))
				{
					VerbosePrint("Xml Print...");
					XmlPrinter.Print(GetConnectionFromArgs(opts, opts.GetArg(CONNECTION_ARG_INDEX)), inputSource, templateFile, quantity, outputSource, isVerbose);
				}
				else if (opts.ContainsOption(CSV_OPTION))
				{
					VerbosePrint("Csv Print...");
					CsvPrinter.Print(GetConnectionFromArgs(opts, opts.GetArg(CONNECTION_ARG_INDEX)), inputSource, templateFile, quantity, outputSource, isVerbose);
				}
				else
				{
					throw new ArgumentException("Either --xml or --csv option must be specified");
				}
                
            }
            finally
            {
            	// Runs on success and on failure alike, so any output already buffered in memory
            	// is still written to the console.
            	if(outputSource != null)
            	{
	                if (outputSource is FileStream)
	                {
	                    outputSource.Dispose();
	                }
					else if (outputSource is MemoryStream)
					{
						// The buffer is decoded as UTF-8 and written with Console.Write, so no
						// newline is added after it.
						outputSource.Position = 0;
						Console.Write(Encoding.UTF8.GetString(((MemoryStream)outputSource).ToArray()));
						outputSource.Dispose();
					}
            	}
                
                if (inputSource != null)
                {
                    // GetInputSource only returns a FileStream or a MemoryStream, so this disposes
                    // every input it created.
                    if (inputSource is MemoryStream || inputSource is FileStream)
                    {
                        inputSource.Dispose();
                    }
                    //do not close stdin
                }
            }
        }

        /// <summary>
        /// Gets the template file.
        /// </summary>
        /// <param name="opts">The options.</param>
        private String GetTemplateFile(ParsedArguments opts)
        {
            // Stays null when --template is absent, and that null reaches the printer classes
            // unchanged.
            String templateFile = null;
            if (opts.ContainsOption(TEMPLATE_FILE))
            {
                templateFile = opts.GetOptionArgument(TEMPLATE_FILE);
            }
            return templateFile;
        }

        /// <summary>
        /// Gets the input source.
        /// </summary>
        /// <param name="opts">The options</param>
        private Stream GetInputSource(ParsedArguments opts)
        {
            Stream inputSource;
            String dataArgument = opts.GetArg(PRINT_ARG_INDEX);
            // A second argument naming an existing file is opened read-only. Any other text is
            // used as the data itself; for example, "hello,world" becomes an 11-byte UTF-8
            // MemoryStream.
            if (dataArgument != null)
            {
                if (IsValidFile(dataArgument))
                {
                    VerbosePrint(String.Format("Using file {0}", dataArgument));                    
                    inputSource = new FileStream(dataArgument, FileMode.Open, FileAccess.Read);
                }
                else
                {
                    // This notice goes to the console even outside verbose mode, so it appears
                    // ahead of any output echoed by Run.
                    Console.WriteLine("Could not find file, interpreting second argument as data.");
                    inputSource = new MemoryStream(Encoding.UTF8.GetBytes(dataArgument));
                }
            }
            else
            {
                // Standard input is read whole into memory, so an empty one is refused before any
                // connection is made.
                inputSource = new MemoryStream();
                Console.OpenStandardInput().CopyTo(inputSource);
                if (inputSource.Length == 0)
                {
                    throw new IOException("No data to read from standard in.");
                }
                // CopyTo leaves the position at the end; rewinding lets the printer classes read
                // the data from the start.
                inputSource.Position = 0;
            }

            return inputSource;
        }

        /// <summary>
        /// checks if file is valid
        /// </summary>
        /// <param name="filePath">the file path string to check</param>
        private static bool IsValidFile(String filePath)
        {
            // The FileInfo constructor throws for malformed paths, such as ones with invalid
            // characters. The empty catch turns that into false, so such an argument is treated as
            // literal data. Exists is also false for a directory.
            bool fileExists = false;
            try
            {
                FileInfo fileInfo = new FileInfo(filePath);
                fileExists = fileInfo.Exists;
            }
            catch
            {
            }
            return fileExists;
        }
		protected override Range ExpectedArgRange
		{
			get
			{
				return ARG_RANGE;
			}
		}
		
        public override string HelpMessage
        {
            get
            {
                return GetDefaultHelpWithCustomUsage(String.Format("usage: {0} {1} <printer> <fileToPrint> [<options>]\n",
                        ZebraCommandConstants.CMD_PREFIX, CommandName));
            }
        }

        /// <summary>
        /// Examples show XML and CSV printing with templates, saved output, quantities and each
        /// connection type; the last line has no trailing newline.
        /// </summary>
        public override String GetExamples()
        {
            StringBuilder examples = new StringBuilder();
            examples.Append("Print an XML file using a template file\n");
            examples.Append(String.Format("\t{0} {1} 1.2.3.4 /path/to/my/file.xml --{2} /path/to/template.zpl --{3}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, TEMPLATE_FILE.LongName, XML_OPTION.LongName));

            examples.Append("Print a CSV file using a template file, and save generated output to file\n");
            examples.Append(String.Format("\t{0} {1} 1.2.3.4 /path/to/my/file.csv --{2} /path/to/template.zpl --{3} out.zpl --{4}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, TEMPLATE_FILE.LongName, SAVE_OPTION.LongName, CSV_OPTION.LongName));

            examples.Append("Print 10 copies of a XML file\n");
            examples.Append(String.Format("\t{0} {1} 1.2.3.4 /path/to/file.xml --{2} template.zpl --{3} 10 --{4}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, TEMPLATE_FILE.LongName, QUANTITY_OPTION.LongName, XML_OPTION.LongName));

            examples.Append("Print data using a sample template file [^XA^DFR:template.zpl^FO100,100^A0N,50,50^FN1^FS^FO100,200^A0N,50,50^FN2^FS^XZ]\n");
            examples.Append(String.Format("\t{0} {1} 1.2.3.4 \"hello,world\" --{2} template.zpl --{3}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, TEMPLATE_FILE.LongName, CSV_OPTION.LongName));

            examples.Append("Print 2 copies of the data via ZDesigner Driver with verbose output\n");
            examples.Append(String.Format("\t{0} {1} \"ZDesigner QLn320\" \"hello,world\" --{2} template.zpl --{3} 2 --{4} --{5} --{6}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, TEMPLATE_FILE.LongName, QUANTITY_OPTION.LongName, ZebraCommandConstants.DRIVER_OPTION.LongName, ZebraCommandConstants.VERBOSE_OPTION.LongName, CSV_OPTION.LongName));

            examples.Append("Print 2 copies of the data via Driverless USB with verbose output\n");
            examples.Append(String.Format("\t{0} {1} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" \"hello,world\" --{2} template.zpl --{3} 2 --{4} --{5}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, TEMPLATE_FILE.LongName, QUANTITY_OPTION.LongName, ZebraCommandConstants.VERBOSE_OPTION.LongName, CSV_OPTION.LongName));

            examples.Append("Print 2 copies of the data via Bluetooth with verbose output\n");
            examples.Append(String.Format("\t{0} {1} BT:11:22:33:44:55:66 \"hello,world\" --{2} template.zpl --{3} 2 --{4} --{5}", ZebraCommandConstants.CMD_PREFIX, CommandName, TEMPLATE_FILE.LongName, QUANTITY_OPTION.LongName, ZebraCommandConstants.VERBOSE_OPTION.LongName, CSV_OPTION.LongName));
           
            return examples.ToString();
        }
    }
}
