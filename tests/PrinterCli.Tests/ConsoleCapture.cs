/*
 * Runs the command-line program for tests and returns its exit code and printed text as a
 * ConsoleCapture. RunWithInput calls ZebraCommandLine.Main in the test process, with Console's
 * output, error and input swapped for in-memory streams. RunProgram starts the built executable
 * under mono as a child process, so jobs that read the real standard input can be fed.
 */
using System;
using System.Diagnostics;
using System.IO;
using Zebra.Sdk.CommandLine;

namespace PrinterCli.Tests
{
    /// <summary>
    /// Runs the program's entry in-process and captures what it prints.
    /// </summary>
    public class ConsoleCapture
    {
        /// <summary>
        /// Console streams are shared by the whole process, so runs from tests executing in
        /// parallel take turns on this lock.
        /// </summary>
        private static readonly object Lock = new object();

        public int ExitCode { get; private set; }
        public string Out { get; private set; }
        public string Error { get; private set; }

        public static ConsoleCapture Run(params string[] args)
        {
            return RunWithInput(null, args);
        }

        /// <summary>
        /// Runs the built program under Mono with the input on its standard input, for the jobs that
        /// read the process's own standard input; returns its exit code and standard error.
        /// </summary>
        public static ConsoleCapture RunProgram(string input, params string[] args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PrinterCli.exe");
            // Arguments are joined with single spaces and no quoting, so each must be a single
            // word; only the executable path is quoted.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardError = true,
            };
            using (Process process = Process.Start(start))
            {
                // Closing standard input gives the child end of input. Reading standard error to
                // the end before WaitForExit keeps the child from blocking on a full pipe. Out
                // stays null because standard output is not redirected.
                process.StandardInput.Write(input);
                process.StandardInput.Close();
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                return new ConsoleCapture { ExitCode = process.ExitCode, Error = error };
            }
        }

        public static ConsoleCapture RunWithInput(string input, params string[] args)
        {
            lock (Lock)
            {
                TextWriter oldOut = Console.Out, oldErr = Console.Error;
                TextReader oldIn = Console.In;
                StringWriter sout = new StringWriter(), serr = new StringWriter();
                try
                {
                    Console.SetOut(sout);
                    Console.SetError(serr);
                    // With null input Console.In is left as it is, though it is still restored
                    // below.
                    if (input != null)
                    {
                        Console.SetIn(new StringReader(input));
                    }
                    int code = ZebraCommandLine.Main(args);
                    return new ConsoleCapture { ExitCode = code, Out = sout.ToString(), Error = serr.ToString() };
                }
                finally
                {
                    // These are restored in finally, so an exception from Main does not leave
                    // later tests writing into this run's buffers.
                    Console.SetOut(oldOut);
                    Console.SetError(oldErr);
                    Console.SetIn(oldIn);
                }
            }
        }
    }
}
