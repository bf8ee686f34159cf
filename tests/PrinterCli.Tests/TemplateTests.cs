/*
 * Tests the template and print commands end to end, and the XML and CSV fillers directly. Each
 * test instance writes a template, a CSV file and an unclosed XML file into its own temporary
 * folder, and Dispose removes that folder. Commands run through ConsoleCapture. Printing is
 * checked by counting the shared fixture printer's log lines or received data before and after a
 * run, so the counts stay right after other tests have used the same printer. Fill runs a filler
 * on in-memory data against a temporary template file and returns what the filler wrote.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;
using Zebra.Sdk.Printer;

namespace PrinterCli.Tests
{
    public class TemplateTests : IClassFixture<StandInFixture>, IDisposable
    {
        /// <summary>
        /// The ^DF header stores the template, and ^FN1 and ^FN2 are the fields a data row fills;
        /// Label builds the expected result of filling it.
        /// </summary>
        private const string Template = "^XA^DFR:template.zpl^FO100,100^A0N,50,50^FN1^FS^FO100,200^A0N,50,50^FN2^FS^XZ";
        private readonly StandInFixture fixture;
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own folder and no two
        /// tests share or overwrite files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "TemplateTests-" + Guid.NewGuid().ToString("N"));

        public TemplateTests(StandInFixture fixture)
        {
            this.fixture = fixture;
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "template.zpl"), Template + "\n");
            // Two rows with a blank line between them, the second holding a quoted field with a
            // comma in it; the save-file test expects exactly two labels, the second with "a, b"
            // as its first field.
            File.WriteAllText(Path.Combine(folder, "data.csv"), "hello,world\n\n\"a, b\",c\n");
            // The label element is never closed, so parsing this file must fail as not well
            // formed.
            File.WriteAllText(Path.Combine(folder, "bad.xml"), "<labels><label><variable name=\"1\">x</variable></labels>");
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string PathOf(string name)
        {
            return Path.Combine(folder, name);
        }

        private static string Label(string first, string second, string quantity = "")
        {
            // Filling drops the ^DF header and turns each ^FN into ^FD with its value; a quantity
            // such as ^PQ2 sits just before ^XZ, and an empty quantity adds nothing.
            return "^XA^FO100,100^A0N,50,50^FD" + first + "^FS^FO100,200^A0N,50,50^FD" + second + "^FS" + quantity + "^XZ\n";
        }

        private int PrintedLabels()
        {
            // The log only grows, so callers take this count before a run and subtract it
            // afterwards.
            return fixture.Printer.Log.Count(line => line.Contains(" printed label"));
        }

        /// <summary>
        /// The labels printed since before counted, once that many have come (two seconds at most).
        /// </summary>
        private int PrintedSince(int before, int expected)
        {
            int printed = 0;
            // Polls every 20 ms and stops early once expected is reached; if too few labels come,
            // it returns the last count, so an Assert.Equal on it reports the shortfall instead of
            // hanging.
            for (int i = 0; i < 100 && printed < expected; i++, Thread.Sleep(20))
            {
                printed = PrintedLabels() - before;
            }
            return printed;
        }

        private static string Fill(Action<Stream, string, string, Stream> print, string data, string template, string quantity = null)
        {
            // The filler takes its template by path, so the text goes to a temporary file, which
            // finally deletes even if the filler throws.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, template);
            try
            {
                MemoryStream output = new MemoryStream();
                // Arguments are the data stream, the template path, the quantity (null when none
                // is given) and the output stream.
                print(new MemoryStream(Encoding.UTF8.GetBytes(data)), file, quantity, output);
                return Encoding.UTF8.GetString(output.ToArray());
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void TemplateJobWritesTheFilledLabelsToTheSaveFile()
        {
            // No quantity is given, yet the saved labels each carry ^PQ1.
            ConsoleCapture run = ConsoleCapture.Run("template", PathOf("data.csv"), PathOf("template.zpl"), "--csv", "--save", PathOf("out.zpl"));
            Assert.Equal(0, run.ExitCode);
            Assert.Equal(Label("hello", "world", "^PQ1") + Label("a, b", "c", "^PQ1"), File.ReadAllText(PathOf("out.zpl")));
        }

        [Fact]
        public void PrintJobPrintsEachLabelQuantityTimesAndEchoesWhatItSent()
        {
            int before = PrintedLabels();
            // The data row is passed on the command line, and --quantity 2 must print the label
            // twice.
            ConsoleCapture run = ConsoleCapture.Run("print", fixture.Address, "hello,world", "--template", PathOf("template.zpl"), "--csv", "--quantity", "2");
            Assert.Equal(0, run.ExitCode);
            Assert.EndsWith(Label("hello", "world", "^PQ2"), run.Out);
            Assert.Equal(2, PrintedSince(before, 2));

            before = PrintedLabels();
            // RunProgram feeds its first argument as standard input; two rows give two labels, and
            // the second row is logged as sent with no ^PQ at all.
            Assert.Equal(0, ConsoleCapture.RunProgram("x,y\nz,w\n", "print", fixture.Address, "--template", PathOf("template.zpl"), "--csv").ExitCode);
            Assert.Equal(2, PrintedSince(before, 2));
            Assert.Contains(fixture.Printer.Log, line => line.EndsWith("command: " + Label("z", "w").TrimEnd('\n')));

            int lines = fixture.Printer.Log.Count;
            // Empty standard input must fail with exit code 1 before anything reaches the printer,
            // which the unchanged log length confirms.
            ConsoleCapture empty = ConsoleCapture.RunProgram("", "print", fixture.Address, "--template", PathOf("template.zpl"), "--csv");
            Assert.Equal(1, empty.ExitCode);
            Assert.Contains("No data to read from standard in.", empty.Error);
            Assert.Equal(lines, fixture.Printer.Log.Count);
        }

        [Theory]
        [InlineData("1", "2")]
        [InlineData("first", "last")]
        [InlineData("last", "first")]
        public void XmlVariablesNameTheirFieldsByNumberOrByName(string firstName, string secondName)
        {
            string xml = "<labels><label><variable name=\"" + firstName + "\">A</variable><variable name=\"" + secondName + "\">B</variable></label></labels>";
            string filled = Fill(XmlPrinter.Print, xml, "^XA^FN1\"first\"^FS^FN2\"last\"^FS^XZ");
            // Names 1 and 2 match fields by number, while first and last match the quoted names
            // after ^FN; naming the first variable last sends A to field 2, so the output becomes
            // ^FDB then ^FDA.
            string expected = firstName == "last" ? "^XA^FDB^FS^FDA^FS^XZ" : "^XA^FDA^FS^FDB^FS^XZ";
            Assert.Equal(expected, filled);
        }

        [Theory]
        [InlineData("", "", null, "^XA^FDv^FS^XZ")]
        [InlineData("", "", "2", "^XA^FDv^FS^PQ2^XZ")]
        [InlineData(" _QUANTITY=\"3\"", "", "2", "^XA^FDv^FS^PQ3^XZ")]
        [InlineData(" _QUANTITY=\"3\"", " _QUANTITY=\"5\"", "2", "^XA^FDv^FS^PQ5^XZ")]
        public void QuantityComesFromTheLabelThenTheLabelsThenTheOneGiven(string labelsAttribute, string labelAttribute, string quantity, string expected)
        {
            // The label's _QUANTITY wins over the labels element's, which wins over the quantity
            // passed in; for example, labels 3 and given 2 yield ^PQ3, and nothing at all yields
            // no ^PQ.
            string xml = "<labels" + labelsAttribute + "><label" + labelAttribute + "><variable name=\"1\">v</variable></label></labels>";
            Assert.Equal(expected, Fill(XmlPrinter.Print, xml, "^XA^FN1^FS^XZ", quantity));
        }

        [Fact]
        public void FieldsACsvLineHasNoValueForKeepTheirOwnDataOrStayEmpty()
        {
            // The line x has one value: field 1 gets x, field 2 gets an empty ^FD, and field 3
            // keeps its own ^FDdefault.
            Assert.Equal("^XA^FDx^FS^FD^FS^FDdefault^FS^XZ", Fill(CsvPrinter.Print, "x\n", "^XA^FN1^FS^FN2^FS^FN3^FDdefault^FS^XZ"));
        }

        [Theory]
        [InlineData("Must specify either --xml or --csv", "template", "{data.csv}", "{template.zpl}")]
        [InlineData("Either --xml or --csv option must be specified", "print", "{printer}", "a,b", "-t", "{template.zpl}")]
        [InlineData("Must specify a valid data and template file.", "template", "{none.csv}", "{template.zpl}", "--csv")]
        [InlineData("The XML data is not well formed", "print", "{printer}", "{bad.xml}", "-t", "{template.zpl}", "--xml")]
        [InlineData("Quantity must be a positive number, not '0'", "print", "{printer}", "a,b", "-t", "{template.zpl}", "--csv", "-q", "0")]
        public void BadRunsSayWhyAndPrintNothing(string message, params string[] words)
        {
            // {printer} becomes the fixture's address, and other braced words become paths in the
            // test folder; none.csv is never created there.
            string[] args = words.Select(w => w == "{printer}" ? fixture.Address : w.StartsWith("{") ? PathOf(w.Trim('{', '}')) : w).ToArray();
            int before = fixture.Printer.Received.Length;
            ConsoleCapture run = ConsoleCapture.Run(args);
            Assert.Equal(1, run.ExitCode);
            Assert.Contains(message, run.Error);
            // An unchanged received length shows that the failed run sent nothing to the printer.
            Assert.Equal(before, fixture.Printer.Received.Length);
        }
    }
}
