using System.IO;
using System.Text;

namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// Writes a TrueType font as the ZPL download command that stores it on a printer.
    /// </summary>
    public static class FontConverterZpl
    {
        /// <summary>
        /// Writes the font of source to output as a TTF download named pathOnPrinter (e.g. E:FONT.TTF).
        /// </summary>
        public static void SaveAsTtfPrinterFont(Stream source, Stream output, string pathOnPrinter)
        {
            SaveAsPrinterFont(source, output, pathOnPrinter, 'T');
        }

        /// <summary>
        /// Writes the font of source to output as a TTE download named pathOnPrinter (e.g. E:FONT.TTE).
        /// </summary>
        public static void SaveAsTtePrinterFont(Stream source, Stream output, string pathOnPrinter)
        {
            SaveAsPrinterFont(source, output, pathOnPrinter, 'E');
        }

        /// <summary>
        /// Writes ~DYd:name,B,x,size,, and then the font's bytes: B for bytes as they are, x the kind of
        /// font (T a TTF, E a TTE; it stands for the name's extension, which is left out), size their count.
        /// </summary>
        private static void SaveAsPrinterFont(Stream source, Stream output, string pathOnPrinter, char extension)
        {
            MemoryStream font = new MemoryStream();
            source.CopyTo(font);
            int dot = pathOnPrinter.LastIndexOf('.');
            string name = dot > pathOnPrinter.LastIndexOf(':') ? pathOnPrinter.Substring(0, dot) : pathOnPrinter;
            byte[] header = Encoding.ASCII.GetBytes($"~DY{name},B,{extension},{font.Length},,");
            output.Write(header, 0, header.Length);
            font.WriteTo(output);
        }
    }
}
