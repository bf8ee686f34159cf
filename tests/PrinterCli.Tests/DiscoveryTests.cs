/*
 * Tests network discovery against two StandIn printers, which one DiscoveryFixture shares across
 * the whole class. The discover job is run through ConsoleCapture, and its plain, XML and JSON
 * output is checked. NetworkDiscoverer.SubnetSearch is also called directly with a Collector
 * handler, to check which addresses of a range are reached and what each answer carries. One test
 * changes a printer's settings and then puts them back, and later tests rely on that.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Printer.Discovery;
using StandIn = PrinterStandIn.PrinterStandIn;

namespace PrinterCli.Tests
{
    /// <summary>
    /// Two printer stand-ins answering discovery on UDP 4201 of 127.13.N.2 and 127.13.N.3 (N at random, so
    /// that parallel runs do not meet).
    /// </summary>
    public class DiscoveryFixture : IDisposable
    {
        /// <summary>
        /// Next(1, 255) gives 1 to 254, so the third octet is always a valid value.
        /// </summary>
        public string Net { get; } = "127.13." + new Random().Next(1, 255);
        public StandIn[] Printers { get; }

        public DiscoveryFixture()
        {
            // No port is assumed; each printer's RawPort is read back where it is needed.
            // Printers[0] answers on .2 and Printers[1] on .3.
            Printers = new[] { 2, 3 }.Select(n => new StandIn(Net + "." + n, 0, 0, log: TextWriter.Null)).ToArray();
            foreach (StandIn printer in Printers)
            {
                printer.Start();
            }
        }

        public void Dispose()
        {
            foreach (StandIn printer in Printers)
            {
                printer.Dispose();
            }
        }
    }

    public class DiscoveryTests : IClassFixture<DiscoveryFixture>
    {
        private readonly DiscoveryFixture fixture;

        public DiscoveryTests(DiscoveryFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Both the finished and the error callback set Done, so a failed search ends the wait with
        /// whatever was found so far.
        /// </summary>
        private class Collector : DiscoveryHandler
        {
            public readonly List<DiscoveredPrinter> Found = new List<DiscoveredPrinter>();
            public readonly ManualResetEvent Done = new ManualResetEvent(false);

            public void FoundPrinter(DiscoveredPrinter printer) { Found.Add(printer); }
            public void DiscoveryFinished() { Done.Set(); }
            public void DiscoveryError(string message) { Done.Set(); }
        }

        private List<DiscoveredPrinter> SubnetSearch(string subnet)
        {
            Collector collector = new Collector();
            // The search runs with a 300 ms timeout, and the handler has three seconds to be told
            // it is done.
            NetworkDiscoverer.SubnetSearch(collector, subnet, 300);
            Assert.True(collector.Done.WaitOne(3000));
            return collector.Found;
        }

        [Fact]
        public void DiscoverJobFindsEachPrinterOfTheSubnetOnALine()
        {
            ConsoleCapture run = ConsoleCapture.Run("discover", "-s", fixture.Net + ".*", "-t", "300");
            Assert.Equal(0, run.ExitCode);
            // The lines are sorted so the .2 printer comes first, matching Printers[0].
            // RemoveEmptyEntries drops the empty piece after the last newline.
            string[] lines = run.Out.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).OrderBy(l => l).ToArray();
            Assert.Equal(2, lines.Length);
            for (int i = 0; i < 2; i++)
            {
                Assert.StartsWith($"ADDRESS={fixture.Net}.{i + 2}, PORT_NUMBER={fixture.Printers[i].RawPort}, ", lines[i]);
                Assert.Contains("MODEL=Label Printer 203dpi, FIRMWARE_VER=V85.20.19Z", lines[i]);
            }
        }

        /// <summary>
        /// '*' and '2-3' both reach the two printers, and a single number reaches one. A range with
        /// no printer in it finds nothing rather than failing.
        /// </summary>
        [Theory]
        [InlineData("*", "2 3")]
        [InlineData("2-3", "2 3")]
        [InlineData("3", "3")]
        [InlineData("4-9", "")]
        public void SubnetSearchTriesTheAddressesOfTheRange(string range, string found)
        {
            IEnumerable<string> addresses = SubnetSearch(fixture.Net + "." + range).Select(p => p.Address).OrderBy(a => a);
            Assert.Equal(found.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(n => fixture.Net + "." + n), addresses);
        }

        /// <summary>
        /// These subnets are refused: a range running backwards, only three octets, an octet of 256
        /// and one of 999. A host name is refused for -r, and the last three options fail with OS
        /// messages.
        /// </summary>
        [Theory]
        [InlineData("Invalid subnet '127.13.1.3-2'", "-s", "127.13.1.3-2")]
        [InlineData("Invalid subnet '127.13.1'", "-s", "127.13.1")]
        [InlineData("Invalid subnet '127.13.1.256'", "-s", "127.13.1.256")]
        [InlineData("Invalid subnet '127.13.999.*'", "-s", "127.13.999.*")]
        [InlineData("Invalid address 'printers.local'", "-r", "printers.local")]
        [InlineData("Invalid OS", "-d")]
        [InlineData("Unsupported OS", "-u")]
        [InlineData("Operating system not supported for Bluetooth discovery", "-b")]
        public void BadAddressesAndWindowsOnlyDiscoveriesAreRefused(string message, params string[] options)
        {
            ConsoleCapture run = ConsoleCapture.Run(new[] { "discover" }.Concat(options).ToArray());
            Assert.Equal(1, run.ExitCode);
            Assert.Contains(message, run.Error);
        }

        [Fact]
        public void TheAnswerCarriesThePrintersSettingsAndLeadsToItsRawPort()
        {
            StandIn printer = fixture.Printers[0];
            // The settings are copied so the finally block can restore them. The fixture is
            // shared, and the XML/JSON test expects the original friendly name and hardware
            // address.
            Dictionary<string, string> factory = printer.Settings.ToDictionary(e => e.Key, e => e.Value);
            try
            {
                printer.Settings["device.product_name"] = "Label Printer 300dpi";
                printer.Settings["appl.name"] = "V92.21.7Z";
                printer.Settings["device.unique_id"] = "XXQLJ1234567";
                // A non-ASCII name checks that the text survives the answer unchanged.
                printer.Settings["device.friendly_name"] = "Dock ñ 7";
                printer.Settings["interface.network.active.mac_addr"] = "ac:3f:a4:0b:1c:ff";
                DiscoveredPrinter found = Assert.Single(SubnetSearch(fixture.Net + ".2"));
                // The hardware address is stored in lower case but reported in upper case.
                Assert.Equal(new Dictionary<string, string>
                {
                    { "ADDRESS", fixture.Net + ".2" },
                    { "PORT_NUMBER", printer.RawPort.ToString() },
                    { "HARDWARE_ADDRESS", "AC:3F:A4:0B:1C:FF" },
                    { "MODEL", "Label Printer 300dpi" },
                    { "FIRMWARE_VER", "V92.21.7Z" },
                    { "SERIAL_NUMBER", "XXQLJ1234567" },
                    { "FRIENDLY_NAME", "Dock ñ 7" },
                }, found.DiscoveryDataMap);
                // The discovered printer leads to a TCP connection on its raw port.
                Assert.Equal($"TCP:{fixture.Net}.2:{printer.RawPort}", Assert.IsType<TcpConnection>(found.GetConnection()).ToString());
            }
            finally
            {
                foreach (KeyValuePair<string, string> e in factory)
                {
                    printer.Settings[e.Key] = e.Value;
                }
            }
        }

        [Theory]
        [InlineData("--xml")]
        [InlineData("--json")]
        public void XmlAndJsonListThePrintersInOneDocument(string format)
        {
            // The range 1-3 includes .1, where nothing answers, so exactly two printers are
            // expected.
            ConsoleCapture run = ConsoleCapture.Run("discover", "-s", fixture.Net + ".1-3", "-t", "300", format);
            Assert.Equal(0, run.ExitCode);
            // The XML form is one root whose printer children hold one element per field; the JSON
            // form is an array of flat objects.
            List<Dictionary<string, string>> printers = format == "--xml"
                ? XElement.Parse(run.Out).Elements("printer").Select(p => p.Elements().ToDictionary(e => e.Name.LocalName, e => e.Value)).ToList()
                : JArray.Parse(run.Out).Select(p => p.ToObject<Dictionary<string, string>>()).ToList();
            Assert.Equal(new[] { fixture.Net + ".2", fixture.Net + ".3" }, printers.Select(p => p["ADDRESS"]).OrderBy(a => a));
            Assert.All(printers, p => Assert.Equal("00:07:4D:2A:11:9C", p["HARDWARE_ADDRESS"]));
            Assert.All(printers, p => Assert.Equal("99J204800123", p["FRIENDLY_NAME"]));
        }
    }
}
