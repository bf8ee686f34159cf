using System;
using System.IO;
using StandIn = PrinterStandIn.PrinterStandIn;

namespace PrinterCli.Tests
{
    /// <summary>
    /// A printer stand-in on free ports of 127.0.0.1, for one test class.
    /// </summary>
    public class StandInFixture : IDisposable
    {
        public StandIn Printer { get; }

        public StandInFixture()
        {
            Printer = new StandIn(rawPort: 0, statusPort: 0, log: TextWriter.Null);
            Printer.Start();
        }

        /// <summary>
        /// The printer argument a user gives for the raw port.
        /// </summary>
        public string Address
        {
            get { return "127.0.0.1:" + Printer.RawPort; }
        }

        public void Dispose()
        {
            Printer.Dispose();
        }
    }
}
