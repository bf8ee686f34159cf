/*
 * Runs the command named by the first word. The remaining words go to that command's Parse and the
 * result to its Run; for help, the command named by its first argument goes to HelpCommand
 * instead. An exception from parsing or running is printed to standard error as its message alone
 * and gives exit code 1, and success gives 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zebra.Sdk.CommandLine.Commands.Internal;
using Zebra.Sdk.CommandLine.Internal;

namespace Zebra.Sdk.CommandLine
{
    /// <summary>
    /// The program's entry: finds the command named by the first word and runs it.
    /// </summary>
    public static class ZebraCommandLine
    {
        /// <summary>
        /// This order is the order of the top-level help list, and FindCommand takes the first
        /// command whose name matches.
        /// </summary>
        private static readonly List<Command> COMMANDS = new List<Command>
        {
            new HelpCommand(),
            new SendDataCommand(),
            new SendJSONCommand(),
            new ConvertFontCommand(),
            new TemplateCommand(),
            new PrintCommand(),
            new ConvertGraphicCommand(),
            new DiscoverPrintersCommand(),
            new ListFilesCommand(),
            new DeleteFileCommand(),
            new StoreFileCommand(),
            new GetObjectCommand(),
            new FirmwareUpdateCommand(),
            new StatusCommand(),
            new SetClockCommand(),
            new ResetCommand(),
            new DefaultSettingsCommand(),
            new ConfigLabelCommand(),
            new ConvertCertificateCommand(),
            new CreateProfileCommand(),
            new CreateBackupCommand(),
            new LoadProfileCommand(),
            new LoadBackupCommand(),
            new UploadProfileToMirrorServerCommand(),
            new ConfigureWeblinkCommand(),
        };

        public static int Main(string[] args)
        {
            // No words, or "help" alone, print the command list and succeed without any parsing.
            if (args.Length == 0 || (args.Length == 1 && args[0] == "help"))
            {
                PrintTopLevelHelp();
                return 0;
            }

            Command command = FindCommand(args[0]);
            if (command == null)
            {
                Console.Error.WriteLine("Unknown command {0}", args[0]);
                PrintTopLevelHelp();
                return 1;
            }

            try
            {
                ParsedArguments opts = command.Parse(args.Skip(1).ToArray());
                if (command is HelpCommand help)
                {
                    // The command passed here is null when help gets no argument or an unknown
                    // name.
                    help.Run(FindCommand(opts.GetArg(0)));
                }
                else
                {
                    command.Run(opts);
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }

        private static Command FindCommand(string name)
        {
            // Names are compared exactly, case included.
            return COMMANDS.FirstOrDefault(c => c.CommandName == name);
        }

        public static void PrintTopLevelHelp()
        {
            Console.WriteLine("usage: {0} <command> [<args>]\n", ZebraCommandConstants.CMD_PREFIX);
            Console.WriteLine("Commands:");
            // Names are padded to the longest so that the descriptions line up in one column.
            int width = COMMANDS.Max(c => c.CommandName.Length);
            foreach (Command c in COMMANDS)
            {
                Console.WriteLine("   {0}  {1}", c.CommandName.PadRight(width), c.Description);
            }
            Console.WriteLine("\nSee '{0} help <command>' for the help of one command.", ZebraCommandConstants.CMD_PREFIX);
        }
    }
}
