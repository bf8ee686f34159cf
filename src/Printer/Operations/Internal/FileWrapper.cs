using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.Printer.Operations.Internal
{
    /// <summary>
    /// The wrappers of a file download.
    /// </summary>
    public static class FileWrapper
    {
        /// <summary>
        /// The header of a CISDF download, each field on its own CRLF line: "! CISDF", the name on
        /// the printer, the size in bytes (decimal) and the checksum (four hex digits); the file's
        /// bytes follow it.
        /// </summary>
        public static string CreateCisdfHeader(PrinterFileDescriptor d)
        {
            string crlf = StringUtilities.CRLF;
            return $"! CISDF{crlf}{d.FileName}{crlf}{d.Metadata.Size}{crlf}{d.Metadata.Checksum:X4}{crlf}";
        }
    }
}
