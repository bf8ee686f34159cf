/*
 * Gives every command its option handling, parsing and help text. A subclass declares its options
 * and its range of positional arguments. Parse turns the words after the command name into
 * ParsedArguments, which Run then receives. AllOptions always adds the verbose option, so every
 * command accepts -v and --verbose and lists them in help. Parse also records whether verbose was
 * given; VerbosePrint reads that flag, so it prints nothing until Parse has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.CommandLine.Internal
{
    /// <summary>
    /// The base of every command: its options, the parsing of its words and its help.
    /// </summary>
    public abstract class Command
    {
        /// <summary>
        /// The prefixes of the connection strings that ConnectionBuilder understands.
        /// </summary>
        private static readonly string[] CONNECTION_PREFIXES = { "TCP", "TCP_STATUS", "TCP_MULTI", "USB", "USB_DIRECT", "BT", "BT_STATUS", "BT_MULTI" };

        /// <summary>
        /// Subclasses fill this through AddOptions; Parse matches words against it plus the verbose
        /// option.
        /// </summary>
        protected List<Option> options = new List<Option>();
        /// <summary>
        /// Stays empty unless a subclass adds groups; Parse refuses words that give more than one
        /// option of a single group.
        /// </summary>
        protected List<OptionGroup> groups = new List<OptionGroup>();
        protected bool isVerbose;

        public abstract string CommandName { get; }

        public abstract string Description { get; }

        public virtual string DescriptionSupplement
        {
            get { return ""; }
        }

        public virtual string HelpMessage
        {
            get { return DefaultHelpMessage; }
        }

        protected abstract Range ExpectedArgRange { get; }

        public abstract string GetExamples();

        public abstract void Run(ParsedArguments opts);

        protected string DefaultHelpMessage
        {
            get { return GetDefaultHelpWithCustomUsage($"usage: {ZebraCommandConstants.CMD_PREFIX} {CommandName} [<options>]\n"); }
        }

        protected string GetDefaultHelpWithCustomUsage(string usage)
        {
            StringBuilder sb = new StringBuilder(usage);
            sb.Append('\n').Append(Description).Append("\n\n");
            GetFormattedOptionsHelp(sb);
            return sb.ToString();
        }

        public void GetFormattedOptionsHelp(StringBuilder sb)
        {
            // Names and descriptions come from two separate enumerations of AllOptions, which
            // yield the same options in the same order, so names[i] belongs to the i-th option.
            // Each name is padded to the longest: with "--tcp" (5 characters) and "-v, --verbose"
            // (13), both descriptions start after 13 characters and two spaces.
            List<string> names = AllOptions().Select(FormatOptionName).ToList();
            int width = names.Count == 0 ? 0 : names.Max(n => n.Length);
            sb.Append(string.Join("\n", AllOptions().Select((o, i) => names[i].PadRight(width) + "  " + o.Description)));
        }

        private static string FormatOptionName(Option o)
        {
            string name = o.Name != null ? $"-{o.Name}, --{o.LongName}" : $"--{o.LongName}";
            if (o.ArgName != null)
            {
                name += o.ArgRequired ? $" <{o.ArgName}>" : $" [<{o.ArgName}>]";
            }
            return name;
        }

        /// <summary>
        /// Wraps the text at the given width; on word boundaries when wrapOnWords is set.
        /// </summary>
        protected string BlockWrite(string text, int width, bool wrapOnWords)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string line in text.Split('\n'))
            {
                string rest = line;
                while (rest.Length > width)
                {
                    // With wrapOnWords the cut is the last space at or before index width. If
                    // there is no such space, or it is at index 0, the cut falls back to a hard
                    // cut at width. Example with width 5 on "aaa bbb ccc": the space at 3 gives
                    // "aaa", then "bbb", then "ccc", on three lines.
                    int cut = wrapOnWords ? rest.LastIndexOf(' ', width) : -1;
                    if (cut <= 0)
                    {
                        cut = width;
                    }
                    sb.Append(rest.Substring(0, cut).TrimEnd()).Append('\n');
                    // Spaces on both sides of the cut are trimmed, so no wrapped line starts with
                    // a space.
                    rest = rest.Substring(cut).TrimStart();
                }
                sb.Append(rest).Append('\n');
            }
            // Every line, the last included, got a newline; trimming the trailing ones here also
            // drops any blank lines at the end of the text.
            return sb.ToString().TrimEnd('\n');
        }

        protected void AddOptions(params Option[] options)
        {
            this.options.AddRange(options);
        }

        /// <summary>
        /// Returns the connection string for the printer argument: the prefix of the transport option
        /// given in front of it, unless it already starts with a connection prefix.
        /// </summary>
        protected string GetConnectionFromArgs(ParsedArguments opts, string printerArg)
        {
            // The transport options are checked in this order, so the first one found wins;
            // TCP_USB_GROUP, when a command adds it, keeps Parse from accepting two of them.
            string prefix = null;
            if (opts.ContainsOption(ZebraCommandConstants.TCP_OPTION))
            {
                prefix = "TCP";
            }
            else if (opts.ContainsOption(ZebraCommandConstants.DRIVER_OPTION))
            {
                prefix = "USB";
            }
            else if (opts.ContainsOption(ZebraCommandConstants.USB_OPTION))
            {
                prefix = "USB_DIRECT";
            }
            else if (opts.ContainsOption(ZebraCommandConstants.BLUETOOTH_OPTION))
            {
                prefix = "BT";
            }
            if (prefix == null || printerArg == null || CONNECTION_PREFIXES.Any(p => printerArg.StartsWith(p + ":", StringComparison.OrdinalIgnoreCase)))
            {
                return printerArg;
            }
            return prefix + ":" + printerArg;
        }

        protected void VerbosePrint(string msg)
        {
            if (isVerbose)
            {
                Console.WriteLine(msg);
            }
        }

        protected void VerboseFormatPrint(string format, params object[] args)
        {
            VerbosePrint(string.Format(format, args));
        }

        private IEnumerable<Option> AllOptions()
        {
            // The verbose option is appended only when the command does not already hold it, so it
            // appears once in parsing and in help.
            return options.Contains(ZebraCommandConstants.VERBOSE_OPTION) ? options : options.Concat(new[] { ZebraCommandConstants.VERBOSE_OPTION });
        }

        /// <summary>
        /// Parses the words that follow the command's name. An unknown option, a missing required
        /// option argument, two options of one group, or a count of positional arguments outside
        /// ExpectedArgRange throws an ArgumentException.
        /// </summary>
        public ParsedArguments Parse(string[] words)
        {
            ParsedArguments parsed = new ParsedArguments();
            List<Option> known = AllOptions().ToList();
            for (int i = 0; i < words.Length; i++)
            {
                string word = words[i];
                Option option = null;
                if (word.StartsWith("--") && word.Length > 2)
                {
                    option = known.FirstOrDefault(o => o.LongName == word.Substring(2));
                }
                else if (word.StartsWith("-") && word.Length > 1)
                {
                    option = known.FirstOrDefault(o => o.Name == word.Substring(1));
                }
                else
                {
                    // Positional words keep their order, so GetArg(0) is the first of them however
                    // options are interleaved.
                    parsed.AddArg(word);
                    continue;
                }
                if (option == null)
                {
                    throw new ArgumentException($"Unknown option {word}");
                }
                string argument = null;
                if (option.ArgName != null)
                {
                    // A required argument takes the next word whatever it looks like, so "-o -v"
                    // gives -o the argument "-v". An optional argument takes the next word only
                    // when it does not start with "-"; otherwise the option is recorded with a
                    // null argument.
                    bool hasNext = i + 1 < words.Length && !(option.ArgRequired == false && words[i + 1].StartsWith("-"));
                    if (hasNext)
                    {
                        argument = words[++i];
                    }
                    else if (option.ArgRequired)
                    {
                        throw new ArgumentException($"Option {word} requires an argument <{option.ArgName}>");
                    }
                }
                // Repeating an option keeps only its last argument, since ParsedArguments
                // overwrites the entry.
                parsed.AddOption(option, argument);
            }

            foreach (OptionGroup group in groups)
            {
                List<Option> given = group.Options.Where(parsed.ContainsOption).ToList();
                if (given.Count > 1)
                {
                    throw new ArgumentException($"Options {string.Join(" and ", given.Select(o => "--" + o.LongName))} cannot be used together");
                }
            }

            // The count is checked only after all options have been consumed, and the message
            // carries the whole help text.
            if (!ExpectedArgRange.Contains(parsed.ArgSize))
            {
                throw new ArgumentException($"Wrong number of arguments for {CommandName}\n\n{HelpMessage}");
            }
            isVerbose = parsed.ContainsOption(ZebraCommandConstants.VERBOSE_OPTION);
            return parsed;
        }
    }
}
