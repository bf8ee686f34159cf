/*
 * Implements the "help" command. It prints a command's name, its wrapped description, its option
 * help and its examples, or the top-level help when no command is given. The ParsedArguments
 * override does nothing; all output comes from Run(Command), which takes a command that has
 * already been resolved.
 */
using System;
using System.Text;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    class HelpCommand : Command
    {
        public override string CommandName
        {
            get { return "help"; }
        }

        public override string Description
        {
            get { return "Get information about other commands."; }
        }

        public override string HelpMessage
        {
            get => GetDefaultHelpWithCustomUsage($"usage: {ZebraCommandConstants.CMD_PREFIX} {CommandName} <command>\n");
        }

        protected override Range ExpectedArgRange
        {
            get { return ZebraCommandConstants.ONE_ARG_RANGE; }
        }

        public override string GetExamples()
        {
            var b = new StringBuilder();
            b.Append("Get the help for help\n");
            b.Append($"\t{ZebraCommandConstants.CMD_PREFIX} {CommandName} {CommandName}");
            return b.ToString();
        }

        /// <summary>
        /// Intentionally empty; help output comes through the Run(Command) overload.
        /// </summary>
        public override void Run(ParsedArguments opts)
        {
        }

        /// <summary>
        /// A null command falls through to the top-level help listing.
        /// </summary>
        public void Run(Command cmd)
        {
            if (cmd != null)
            {
                Console.WriteLine("Help for {0} command", cmd.CommandName);
                string desc = string.Format("Description: {0}\n{1}", cmd.Description, cmd.DescriptionSupplement);
                Console.WriteLine();
                // The description and its supplement are wrapped with BlockWrite at a width of 77.
                Console.WriteLine(BlockWrite(desc, 77, true));

                Console.WriteLine("\nOption descriptions:");
                StringBuilder builder = new StringBuilder();
                // The command writes its option help into the builder; each line is then printed
                // with a three-space indent.
                cmd.GetFormattedOptionsHelp(builder);
                foreach (string line in builder.ToString().Split('\n'))
                {
                    Console.WriteLine("   {0}", line);
                }

                Console.WriteLine("Example commands: \n{0}\n", cmd.GetExamples());
            }
            else
            {
                ZebraCommandLine.PrintTopLevelHelp();
            }
        }
    }
}
