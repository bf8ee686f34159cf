using System.Text.RegularExpressions;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Printer.Internal;

namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// Makes printer objects for an open connection from what the printer says of itself.
    /// </summary>
    public static class ZebraPrinterFactory
    {
        /// <summary>
        /// The printer's language is read from device.languages: ZPL when it names zpl, else CPCL
        /// when it names cpcl, else line print.
        /// </summary>
        public static ZebraPrinter GetInstance(Connection c)
        {
            string languages = SGD.GET("device.languages", c).ToLowerInvariant();
            PrinterLanguage language = languages.Contains("zpl") ? PrinterLanguage.ZPL
                : languages.Contains("cpcl") ? PrinterLanguage.CPCL : PrinterLanguage.LINE_PRINT;
            return new ZebraPrinterImpl(c, language, null);
        }

        /// <summary>
        /// A Link-OS printer when appl.link_os_version answers a version, else null.
        /// </summary>
        public static ZebraPrinterLinkOs CreateLinkOsPrinter(ZebraPrinter p)
        {
            Match version = Regex.Match(SGD.GET("appl.link_os_version", p.Connection), @"^(\d+)\.(\d+)");
            if (!version.Success)
            {
                return null;
            }
            LinkOsInformation info = new LinkOsInformation(int.Parse(version.Groups[1].Value), int.Parse(version.Groups[2].Value));
            return new ZebraPrinterImpl(p.Connection, p.PrinterControlLanguage, info);
        }

        /// <summary>
        /// The Link-OS printer on the connection; a printer that is not one is refused with
        /// NotALinkOsPrinterException, since the callers use the printer without a check.
        /// </summary>
        public static ZebraPrinterLinkOs GetLinkOsPrinter(Connection c)
        {
            return CreateLinkOsPrinter(GetInstance(c)) ?? throw new NotALinkOsPrinterException();
        }
    }
}
