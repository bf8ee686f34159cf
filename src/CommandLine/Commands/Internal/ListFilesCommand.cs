/*
 * Lists the files stored on a printer as the "ls" command. Run takes the filter from the optional
 * second argument, or a match-everything default, and asks PrinterUtil.ListFiles for names over
 * the connection built from the first argument. A non-empty result goes to ListFiles, which writes
 * it as indented JSON, as XML through PrintFilesAsXml, or one name per line.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
	/// <summary>
	/// This command will list the files on the remote printer
	/// input parameters:
	/// &lt;conn&gt; [filter]
	/// </summary>
	internal class ListFilesCommand : Command
	{
		/// <summary>
		/// Registers the connection-type options plus the XML and JSON output switches. The
		/// verbose, XML and JSON options are also put into one OptionGroup, so whatever rule such a
		/// group applies covers all three.
		/// </summary>
		public ListFilesCommand()
		{
			options.Add(ZebraCommandConstants.DRIVER_OPTION);
            options.Add(ZebraCommandConstants.USB_OPTION);
            options.Add(ZebraCommandConstants.TCP_OPTION);
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);
            options.Add(XML_OPTION);
            options.Add(JSON_OPTION);
            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
			groups.Add(new OptionGroup().CreateGroup(new Option[] { ZebraCommandConstants.VERBOSE_OPTION, XML_OPTION, JSON_OPTION }));
		}

		/// <summary>
		/// One or two positional arguments: the connection at index 0 is required, and the filter
		/// at index 1 may be left out.
		/// </summary>
		static private Range ARG_RANGE = new Range(1, 2);
        static private int CONNECTION_ARG_INDEX = 0;
        static private int FILTER_INDEX = 1;
        /// <summary>
        /// Filter used when no second argument is given; Run reports this case as listing all
        /// files.
        /// </summary>
        static private String DEFAULT_FILTER = "*:*.*";
        static private Option XML_OPTION = new Option("x", "xml", "Output files as XML");
        static private Option JSON_OPTION = new Option("j", "json", "Output files as JSON");

        /// <summary>
        /// Gets the command name.
        /// </summary>
        public override String CommandName
		{
			get
			{
				return "ls";
			}
		}

		/// <summary>
		/// Gets the description.
		/// </summary>
		public override String Description
		{
			get
			{
				return "Lists the files on the remote printer.";
			}
		}

		/// <summary>
		/// Runs the command with the given arguments
		/// </summary>
		/// <param name="opts">The options to run these commands with.</param>
		public override void Run(ParsedArguments opts)
		{
			String filter;
			// GetArg yields null for an omitted filter, which is how the default gets chosen; an
			// explicit filter is echoed only in verbose mode.
			if (opts.GetArg(FILTER_INDEX) != null)
			{
				filter = opts.GetArg(FILTER_INDEX);
				VerboseFormatPrint("Listing files matching {0}\n", filter);
			}
			else
			{
				VerbosePrint("Listing all files");
				filter = DEFAULT_FILTER;
			}

			String[] listOfFiles = PrinterUtil.ListFiles(GetConnectionFromArgs(opts, opts.GetArg(CONNECTION_ARG_INDEX)), filter);

			// An empty result prints this plain message even when --json or --xml was requested,
			// so those callers get no structured output for an empty listing.
			if (listOfFiles.Length == 0)
			{
				Console.WriteLine("No files found.");
			}
			else
			{
				ListFiles(listOfFiles, opts);
			}
		}

		/// <summary>
		/// lists the files in the given format
		/// </summary>
		/// <param name="listOfFiles">The array of files to print.</param>
		/// <param name="opts">The options object that contains which formatting to print.</param>
		void ListFiles(String[] listOfFiles, ParsedArguments opts)
		{
            // JSON is tested before XML, so if both flags reach here JSON wins. The output is an
            // object with a single "files" key holding the names in the order PrinterUtil returned
            // them, e.g. two names give a "files" array of length two.
            if (opts.ContainsOption(JSON_OPTION))
            {
                Console.WriteLine(JsonConvert.SerializeObject(new Dictionary<String, String[]>()
                {
                    { "files", listOfFiles }
                }, Newtonsoft.Json.Formatting.Indented));
            }
            else if (opts.ContainsOption(XML_OPTION))
            {
                PrintFilesAsXml(listOfFiles);
            }
            else
            {
                foreach (String file in listOfFiles)
                {
                    Console.WriteLine(file);
                }
            }
		}

		/// <summary>
		/// Prints the files as an xml snippet
		/// </summary>
		/// <param name="listOfFiles">The list of files to print.</param>
		void PrintFilesAsXml(String[] listOfFiles)
		{
			// Builds a PRINTER_FILES element with one FILE child per name. The root is never
			// attached to xmlDoc; it is only serialized through XmlUtil.XmlToString. Names are
			// added as text nodes rather than as raw markup.
			XmlDocument xmlDoc = new XmlDocument();
			XmlElement rootElement = xmlDoc.CreateElement("PRINTER_FILES");
			foreach (String file in listOfFiles)
			{
				XmlElement element = xmlDoc.CreateElement("FILE");
				element.AppendChild(xmlDoc.CreateTextNode(file));
				rootElement.AppendChild(element);
			}
			Console.WriteLine(XmlUtil.XmlToString(rootElement));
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
				// Only the usage line is custom; the rest of the help text comes from the base
				// class.
				return GetDefaultHelpWithCustomUsage(String.Format("usage: {0} {1} <printer> <optionalFilter>\n",
						ZebraCommandConstants.CMD_PREFIX, CommandName));
			}
		}

		/// <summary>
		/// Each example is a description line followed by a tab-indented command line; the last one
		/// has no trailing newline.
		/// </summary>
		public override String GetExamples()
		{
			StringBuilder examples = new StringBuilder();
			examples.Append("List all the files on a printer connecting to port 6101\n");
			examples.AppendFormat("\t{0} {1} 1.2.3.4:6101\n", ZebraCommandConstants.CMD_PREFIX, CommandName);

			examples.Append("List all zpl files on the E drive on a printer\n");
			examples.AppendFormat("\t{0} {1} 1.2.3.4 E:*.ZPL\n", ZebraCommandConstants.CMD_PREFIX, CommandName);

            examples.Append("List all zpl files on the E drive on a printer via ZDesigner Driver\n");
            examples.AppendFormat("\t{0} {1} \"ZDesigner QLn320\" E:*.ZPL --{2}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, ZebraCommandConstants.DRIVER_OPTION.LongName);

            examples.Append("List all zpl files on the E drive on a printer outputing as JSON\n");
            examples.AppendFormat("\t{0} {1} 1.2.3.4 E:*.ZPL --{2}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, JSON_OPTION.LongName);

            examples.Append("List all zpl files on the E drive on a printer via Driverless USB\n");
            examples.AppendFormat("\t{0} {1} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" E:*.ZPL\n", ZebraCommandConstants.CMD_PREFIX, CommandName);

            examples.Append("List all zpl files on the E drive on a printer via Bluetooth using verbose mode\n");
            examples.AppendFormat("\t{0} {1} BT:11:22:33:44:55:66 E:*.ZPL --{2}", ZebraCommandConstants.CMD_PREFIX, CommandName, ZebraCommandConstants.VERBOSE_OPTION.LongName);


            return examples.ToString();
        }
    }
}
