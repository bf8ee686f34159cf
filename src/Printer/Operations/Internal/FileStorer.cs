using System;
using System.Collections.Generic;
using System.Text;
using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Printer.Operations.Internal
{
    /// <summary>
    /// Stores files on the printer as CISDF downloads, a form that the printer takes whichever of
    /// its languages is active.
    /// </summary>
    public class FileStorer
    {
        private readonly List<PrinterFileDescriptor> files;
        private readonly Connection connection;

        /// <summary>
        /// The list is kept by reference: the files in it when Execute runs are the ones stored.
        /// </summary>
        public FileStorer(List<PrinterFileDescriptor> files, Connection c, PrinterLanguage language, LinkOsInformation linkOsInfo)
        {
            this.files = files;
            this.connection = c;
        }

        /// <summary>
        /// Sends each file: its CISDF header, then its bytes from the source stream's position.
        /// </summary>
        public void Execute()
        {
            foreach (PrinterFileDescriptor file in files)
            {
                connection.Write(Encoding.UTF8.GetBytes(FileWrapper.CreateCisdfHeader(file)));
                byte[] buffer = new byte[65536];
                int n;
                while ((n = file.SourceStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    byte[] chunk = new byte[n];
                    Array.Copy(buffer, chunk, n);
                    connection.Write(chunk);
                }
            }
        }
    }
}
