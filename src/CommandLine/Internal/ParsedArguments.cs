/*
 * Holds what Command.Parse found: positional arguments in order, and options each with their
 * argument or null; only code in the same assembly can add to it.
 */
using System.Collections.Generic;

namespace Zebra.Sdk.CommandLine.Internal
{
    /// <summary>
    /// The positional arguments and the options given to a command.
    /// </summary>
    public class ParsedArguments
    {
        private readonly List<string> args = new List<string>();
        private readonly Dictionary<Option, string> options = new Dictionary<Option, string>();

        public int ArgSize
        {
            get { return args.Count; }
        }

        internal void AddArg(string arg)
        {
            args.Add(arg);
        }

        internal void AddOption(Option option, string argument)
        {
            // Giving an option again replaces its earlier argument.
            options[option] = argument;
        }

        public string GetArg(int index)
        {
            // An index past the end gives null, so an optional positional argument can be read
            // without checking ArgSize; a negative index still throws from the list.
            return index < args.Count ? args[index] : null;
        }

        public bool ContainsOption(Option o)
        {
            return options.ContainsKey(o);
        }

        public string GetOptionArgument(Option o)
        {
            // Gives null both for an option not given and for one given without an argument;
            // ContainsOption tells these apart.
            return options.TryGetValue(o, out string argument) ? argument : null;
        }
    }
}
