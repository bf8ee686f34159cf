/*
 * Implements the template command, which takes a data file and a ZPL or CPCL template file as two
 * positional arguments, checks that both exist, and merges them through the XML or CSV printer
 * depending on which option was given. The merged output goes to the file named by the save option
 * or, without that option, to standard output. Run hands off to one of two nearly identical
 * helpers that open the data file, pick the output stream and pass the template path along with
 * the string "1". Only a file output is disposed afterward, so standard output stays open.
 */
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer;
using System;
using System.IO;
using Zebra.Sdk;
using Zebra.Sdk.Printer.Internal;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    internal class TemplateCommand : Command
    {
        public TemplateCommand()
        {
            // Register all options
            AddOptions(SAVE_OPTION, XML_OPTION, CSV_OPTION);

            // The XML and CSV options are grouped here; Run checks XML first and throws if neither
            // was given.
            groups.Add(new OptionGroup().CreateGroup(XML_OPTION, CSV_OPTION));
        }

        public override string CommandName
        {
            get
            {
                return "template";
            }
        }

        public override string Description
        {
            get
            {
                return "Fill in a zpl/cpcl template file with xml or csv.";
            }
        }

        public override void Run(ParsedArguments opts)
        {
            // Both paths are checked before any stream is opened, so a missing file fails with
            // ArgumentException rather than a FileStream error.
            CheckFilesExist(opts.GetArg(XML_CSV_FILE_INDEX), opts.GetArg(TEMPLATE_ARG_INDEX));

            if (opts.ContainsOption(XML_OPTION))
            {
                VerbosePrint("Processing as XML.");
                DoXmlTemplate(opts);
            }
            else if (opts.ContainsOption(CSV_OPTION))
            {
                VerbosePrint("Processing as CSV.");
                DoCsvTemplate(opts);
            }
            else
            {
                // Shouldn't get this far if options don't match spec
                throw new ArgumentException(string.Format("Must specify either --{0} or --{1}", XML_OPTION.LongName, CSV_OPTION.LongName));
            }
        }

        private void DoCsvTemplate(ParsedArguments opts)
        {
            Stream outputStream = null;
            
            try
            {
                using (FileStream fs = new FileStream(opts.GetArg(XML_CSV_FILE_INDEX), FileMode.Open, FileAccess.Read))
                {
                    // The output is opened only after the data file opens, so a save file is never
                    // created when the data file can't be read.
                    outputStream = GetOutputStream(opts);

                    CsvPrinter.Print(fs, opts.GetArg(TEMPLATE_ARG_INDEX), "1", outputStream);
                }
            }
            finally
            {
                // Only a FileStream from the save option is disposed; the stream from
                // Console.OpenStandardOutput is left open. If opening the data file threw,
                // outputStream is still null and this check is false.
                if (outputStream is FileStream)
                {
                    outputStream.Dispose();
                }
            }
        }

        private void DoXmlTemplate(ParsedArguments opts)
        {
            Stream outputStream = null;
            
            try
            {
                using (FileStream fs = new FileStream(opts.GetArg(XML_CSV_FILE_INDEX), FileMode.Open, FileAccess.Read))
                {
                    outputStream = GetOutputStream(opts);

                    XmlPrinter.Print(fs, opts.GetArg(TEMPLATE_ARG_INDEX), "1", outputStream);
                }
            }
            finally
            {
                if (outputStream is FileStream)
                {
                    outputStream.Dispose();
                }
            }
        }
        

        /// <summary>
        /// FileInfo.Exists is false for a directory, so both arguments must name existing files.
        /// </summary>
        private void CheckFilesExist(string xmlCsvPath, string templatePath)
        {
            FileInfo dataFile = new FileInfo(xmlCsvPath);
            FileInfo templateFile = new FileInfo(templatePath);

            this.VerbosePrint("Checking valid file paths...");

            if (!dataFile.Exists || !templateFile.Exists)
            {
                throw new ArgumentException("Must specify a valid data and template file.");
            }

            this.VerbosePrint("Valid.");
        }
        
        /// <summary>
        /// With the save option this returns a new FileStream in FileMode.Create, which overwrites
        /// an existing file; otherwise it returns standard output. The caller decides whether to
        /// dispose it.
        /// </summary>
        private Stream GetOutputStream(ParsedArguments opts)
        {
            Stream outputStream = null;
            
            if (opts.ContainsOption(SAVE_OPTION))
            {
                string path = opts.GetOptionArgument(SAVE_OPTION);
                VerbosePrint(string.Format("Printing processed template to {0}", path));

                outputStream = new FileStream(path, FileMode.Create);
            }
            else
            {
                this.VerbosePrint("Printing processed template to standard output.");
                outputStream = Console.OpenStandardOutput();
            }
            
            return outputStream;
        }

        /// <summary>
        /// The save option carries one argument, the output path, read back through
        /// GetOptionArgument.
        /// </summary>
        private static Option SAVE_OPTION = new Option("s", "save", "Save output to file").AddArg("filePath", true);
        private static Option XML_OPTION = new Option("x", "xml", "XML print");
        private static Option CSV_OPTION = new Option("c", "csv", "CSV print");

        protected override Util.Internal.Range ExpectedArgRange
        {
            get
            {
                return ZebraCommandConstants.TWO_ARG_RANGE;
            }
        }

        public override string HelpMessage
        {
            get
            {
                return GetDefaultHelpWithCustomUsage(string.Format("usage: {0} {1} <csvOrXmlFile> <templateFile> [<options>]\n", ZebraCommandConstants.CMD_PREFIX, CommandName));
            }
        }
        
        public override string GetExamples()
        {
            System.Text.StringBuilder examples = new System.Text.StringBuilder();
            examples.Append("Process zpl template with XML data, outputting to command line\n");
            examples.Append(string.Format("\t{0} {1} /path/to/data.xml /path/to/template.zpl --{2}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, XML_OPTION.LongName));
            examples.Append("Process zpl template with CSV data, saving to file\n");
            examples.Append(string.Format("\t{0} {1} /path/to/data.csv /path/to/template.zpl --{2} /path/to/save.zpl --{3}", ZebraCommandConstants.CMD_PREFIX, CommandName, SAVE_OPTION.LongName, CSV_OPTION.LongName));

            return examples.ToString();
        }

        /// <summary>
        /// The data file comes first (index 0) and the template second (index 1), matching the
        /// usage line.
        /// </summary>
        private static int TEMPLATE_ARG_INDEX = 1;
        private static int XML_CSV_FILE_INDEX = 0;
    }
}
