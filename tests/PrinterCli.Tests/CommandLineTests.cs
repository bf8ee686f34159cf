/*
 * Drives the command-line layer in two ways: whole runs through ConsoleCapture, and direct calls
 * to Parse on a small TestCommand subclass. Whole runs check which stream each message goes to,
 * and that the exit code is 0 on success and 1 on failure. The parser tests check option
 * arguments, mutually exclusive groups, the count of positional words, and how a transport option
 * puts a prefix on the printer string.
 */
using Xunit;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Util.Internal;

namespace PrinterCli.Tests
{
    public class CommandLineTests
    {
        [Fact]
        public void HelpJobPrintsTopLevelHelpOrACommandsPage()
        {
            ConsoleCapture top = ConsoleCapture.Run("help");
            Assert.Equal(0, top.ExitCode);
            Assert.Contains("usage: " + ZebraCommandConstants.CMD_PREFIX, top.Out);
            Assert.Contains("Get information about other commands.", top.Out);

            // A command name after help prints that command's page, and the page also lists the -v
            // option that every command accepts.
            ConsoleCapture page = ConsoleCapture.Run("help", "help");
            Assert.Contains("Help for help command", page.Out);
            Assert.Contains("-v, --verbose", page.Out);

            // An unknown name given to help is not an error: it prints exactly the top-level help.
            ConsoleCapture unknown = ConsoleCapture.Run("help", "nosuchcommand");
            Assert.Equal(top.Out, unknown.Out);
        }

        [Fact]
        public void UnknownCommandIsReportedWithTopLevelHelp()
        {
            // The error line goes to standard error, while the command list still goes to standard
            // output.
            ConsoleCapture run = ConsoleCapture.Run("nosuchcommand");
            Assert.Equal(1, run.ExitCode);
            Assert.Contains("Unknown command nosuchcommand", run.Error);
            Assert.Contains("Commands:", run.Out);
        }

        /// <summary>
        /// NAME needs an argument, TIME may take one, and A takes none, so each parser rule can be
        /// hit on its own. A and NAME are grouped so they cannot be combined, and the shared
        /// TCP/USB group makes --tcp and --usb exclusive.
        /// </summary>
        private class TestCommand : Command
        {
            public static readonly Option NAME = new Option("n", "name", "A name").AddArg("name", true);
            public static readonly Option TIME = new Option("t", "time", "A time").AddArg("time", false);
            public static readonly Option A = new Option("a", "all", "All");

            public TestCommand()
            {
                options.Add(NAME);
                options.Add(TIME);
                options.Add(A);
                options.Add(ZebraCommandConstants.TCP_OPTION);
                options.Add(ZebraCommandConstants.DRIVER_OPTION);
                options.Add(ZebraCommandConstants.USB_OPTION);
                options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);
                groups.Add(new OptionGroup().CreateGroup(A, NAME));
                groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
            }

            public override string CommandName => "test";
            public override string Description => "A test command.";
            /// <summary>
            /// One or two positional words are accepted, so the bad-words theory sees both three
            /// words ('p q r') and none ('-a' alone) fail.
            /// </summary>
            protected override Range ExpectedArgRange => new Range(1, 2);
            public override string GetExamples() => "";
            public override void Run(ParsedArguments opts) { }
            /// <summary>
            /// Exposes the protected GetConnectionFromArgs, with the first positional word as the
            /// printer.
            /// </summary>
            public string Connection(ParsedArguments opts) => GetConnectionFromArgs(opts, opts.GetArg(0));
            public bool Verbose => isVerbose;
        }

        [Fact]
        public void ParserReadsOptionsArgumentsAndVerbose()
        {
            TestCommand cmd = new TestCommand();
            // The word after '-t' is '-v', and it is read as an option, not as TIME's value, so
            // TIME is present with a null argument. '-v' is not one of TestCommand's options, yet
            // it still sets isVerbose.
            ParsedArguments opts = cmd.Parse(new[] { "printer", "--name", "x", "-t", "-v" });
            Assert.Equal("printer", opts.GetArg(0));
            // An index past the parsed words gives null rather than throwing.
            Assert.Null(opts.GetArg(1));
            Assert.Equal(1, opts.ArgSize);
            Assert.Equal("x", opts.GetOptionArgument(TestCommand.NAME));
            Assert.True(opts.ContainsOption(TestCommand.TIME));
            Assert.Null(opts.GetOptionArgument(TestCommand.TIME));
            Assert.Null(opts.GetOptionArgument(TestCommand.A));
            Assert.True(cmd.Verbose);
        }

        [Theory]
        [InlineData("Unknown option -z", "p", "-z")]
        [InlineData("requires an argument", "p", "-n")]
        [InlineData("--all and --name cannot be used together", "p", "-a", "-n", "x")]
        [InlineData("--tcp and --usb cannot be used together", "p", "--tcp", "--usb")]
        [InlineData("Wrong number of arguments", "p", "q", "r")]
        [InlineData("Wrong number of arguments", "-a")]
        public void ParserRejectsBadWords(string message, params string[] words)
        {
            System.ArgumentException e = Assert.Throws<System.ArgumentException>(() => new TestCommand().Parse(words));
            Assert.Contains(message, e.Message);
        }

        /// <summary>
        /// With no transport option the address is used as given, and each option adds its own
        /// prefix. A word that already carries a prefix, such as TCP_STATUS:, is left unchanged.
        /// </summary>
        [Theory]
        [InlineData("1.2.3.4", "1.2.3.4")]
        [InlineData("TCP:1.2.3.4:6101", "1.2.3.4:6101", "--tcp")]
        [InlineData("USB:ZDesigner QLn320", "ZDesigner QLn320", "--driver")]
        [InlineData("USB_DIRECT:\\\\?\\usb#vid", "\\\\?\\usb#vid", "--usb")]
        [InlineData("BT:11:22:33:44:55:66", "11:22:33:44:55:66", "--bluetooth")]
        [InlineData("TCP_STATUS:1.2.3.4", "TCP_STATUS:1.2.3.4", "--tcp")]
        public void ConnectionStringTakesTheTransportPrefix(string expected, string printer, params string[] options)
        {
            TestCommand cmd = new TestCommand();
            string[] words = new string[options.Length + 1];
            words[0] = printer;
            options.CopyTo(words, 1);
            Assert.Equal(expected, cmd.Connection(cmd.Parse(words)));
        }

        [Fact]
        public void RunFailureIsPrintedAndExitsNonZero()
        {
            // Two positional words are too many for help, so the run exits with 1 and prints the
            // reason and help's usage line to standard error.
            ConsoleCapture run = ConsoleCapture.Run("help", "a", "b");
            Assert.Equal(1, run.ExitCode);
            Assert.Contains("Wrong number of arguments for help", run.Error);
            Assert.Contains("usage: " + ZebraCommandConstants.CMD_PREFIX + " help <command>", run.Error);
        }
    }
}
