using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Printer.Operations.Internal;

namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// The printer's files: list (ZPL ^HW), delete (ZPL ^ID), store (CISDF) and get (SGD file.type,
    /// or FTP).
    /// </summary>
    public static partial class PrinterUtil
    {
        /// <summary>
        /// The user name of the printer's FTP server.
        /// </summary>
        private const string FTP_USER = "admin";

        /// <summary>
        /// The names of the printer's files that match the filter (drive:name.ext, * a wildcard).
        /// </summary>
        public static string[] ListFiles(string conn, string filter)
        {
            return WithConnection(conn, c => ListFiles(c, filter));
        }

        /// <summary>
        /// Sends the ZPL host directory listing and reads the names from its "* D:NAME.EXT size" lines.
        /// </summary>
        internal static string[] ListFiles(Connection c, string filter)
        {
            byte[] answer = c.SendAndWaitForResponse(Encoding.UTF8.GetBytes($"^XA^HW{filter}^XZ"));
            List<string> files = new List<string>();
            foreach (string line in Encoding.UTF8.GetString(answer).Split('\n'))
            {
                string text = line.Trim('\r', '\x02', '\x03', ' ');
                if (text.StartsWith("* "))
                {
                    files.Add(text.Substring(2).Trim().Split(' ')[0]);
                }
            }
            return files.ToArray();
        }

        /// <summary>
        /// Deletes the files that match the pattern (ZPL object delete).
        /// </summary>
        public static void DeleteFile(string conn, string filePattern)
        {
            WithConnection(conn, c => DeleteFile(c, filePattern));
        }

        internal static void DeleteFile(Connection c, string filePattern)
        {
            c.Write(Encoding.UTF8.GetBytes($"^XA^ID{filePattern}^FS^XZ"));
        }

        /// <summary>
        /// Deletes the files that match the pattern and returns those of them that are gone afterwards.
        /// </summary>
        public static string[] DeleteFileReportDeleted(string conn, string filePattern)
        {
            return WithConnection(conn, c =>
            {
                string[] before = ListFiles(c, filePattern);
                DeleteFile(c, filePattern);
                return before.Except(ListFiles(c, filePattern)).ToArray();
            });
        }

        /// <summary>
        /// Stores the local file on the printer, under nameOnPrinter or, when that is null, the name
        /// FileNameOnPrinter derives.
        /// </summary>
        public static void StoreFile(string conn, string localFilePath, string nameOnPrinter)
        {
            WithConnection(conn, c =>
            {
                PrinterLanguage language = ZebraPrinterFactory.GetInstance(c).PrinterControlLanguage;
                StoreFile(c, File.OpenRead(localFilePath), nameOnPrinter ?? FileNameOnPrinter(localFilePath, language), language);
            });
        }

        /// <summary>
        /// Stores the source's bytes on the printer under the name, through FileStorer; closes the source.
        /// </summary>
        internal static void StoreFile(Connection c, Stream source, string nameOnPrinter, PrinterLanguage language)
        {
            using (PrinterFileDescriptor file = new PrinterFileDescriptor(source, nameOnPrinter, new PrinterFileMetadata(source)))
            {
                new FileStorer(new List<PrinterFileDescriptor> { file }, c, language, null).Execute();
            }
        }

        /// <summary>
        /// The first 16 letters of the local name and the first 3 of its extension, upper case, on
        /// drive E: for a ZPL printer.
        /// </summary>
        internal static string FileNameOnPrinter(string localFilePath, PrinterLanguage language)
        {
            string name = Path.GetFileNameWithoutExtension(localFilePath);
            string extension = Path.GetExtension(localFilePath).TrimStart('.');
            name = name.Substring(0, Math.Min(16, name.Length));
            if (extension.Length > 0)
            {
                name += "." + extension.Substring(0, Math.Min(3, extension.Length));
            }
            return (language == PrinterLanguage.ZPL ? "E:" : "") + name.ToUpperInvariant();
        }

        /// <summary>
        /// The file's bytes, as the printer sends them back for the SGD file.type.
        /// </summary>
        public static byte[] GetObjectFromPrinter(string conn, string filePath)
        {
            return WithConnection(conn, c => c.SendAndWaitForResponse(
                Encoding.UTF8.GetBytes(SGD.Line("do", "file.type", filePath))));
        }

        /// <summary>
        /// The file's bytes over FTP from port 21 of the printer's host, as FTP_USER with the password.
        /// A drive is a folder there: E:LABEL.ZPL is /E/LABEL.ZPL.
        /// </summary>
        public static byte[] GetObjectFromPrinterViaFtp(string conn, string filePath, string ftpPassword)
        {
            TcpConnection printer = ConnectionBuilder.Build(conn) as TcpConnection;
            if (printer == null)
            {
                throw new ConnectionException($"FTP needs a network printer; {conn} is not one");
            }
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new UriBuilder("ftp", printer.Address, 21, filePath.Replace(':', '/')).Uri);
            request.Method = WebRequestMethods.Ftp.DownloadFile;
            request.Credentials = new NetworkCredential(FTP_USER, ftpPassword);
            using (WebResponse response = request.GetResponse())
            using (MemoryStream data = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(data);
                return data.ToArray();
            }
        }
    }
}
