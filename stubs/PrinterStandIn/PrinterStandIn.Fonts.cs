// Stand-in for a label printer, for runs and tests: font downloads (ZPL ~DY).
using System;
using System.IO;
using System.Text;

namespace PrinterStandIn
{
    public partial class PrinterStandIn
    {
        /// <summary>
        /// ZPL ~DYd:name,b,x,size,w, and then size bytes: a download stored in the file store as d:name.TTF
        /// (x = T) or d:name.TTE (x = E); drive R: when none is given. Only bytes as they are (b = B).
        /// </summary>
        [Command("~DY")]
        private int DownloadObject(Client client, byte[] buffer, int start, int count)
        {
            int data = start, commas = 0;
            while (commas < 5 && data < start + count)
            {
                if (buffer[data++] == ',')
                {
                    commas++;
                }
            }
            if (commas < 5)
            {
                return NeedMore;
            }
            string[] fields = Encoding.ASCII.GetString(buffer, start + 3, data - start - 3).Split(',');
            string kind = fields[2].Trim().ToUpperInvariant();
            string extension = kind == "T" ? "TTF" : kind == "E" ? "TTE" : null;
            if (fields[1].Trim().ToUpperInvariant() != "B" || extension == null || !int.TryParse(fields[3].Trim(), out int size))
            {
                Note(client, $"not done: ~DY of format \"{fields[1]}\", extension \"{fields[2]}\", size \"{fields[3]}\"");
                return data - start;
            }
            if (data + size > start + count)
            {
                return NeedMore;
            }
            string name = (fields[0].Contains(":") ? fields[0] : "R:" + fields[0]).ToUpperInvariant() + "." + extension;
            byte[] contents = new byte[size];
            Buffer.BlockCopy(buffer, data, contents, 0, size);
            StoreFile(name, contents);
            Note(client, $"stored {name}, {size} bytes");
            return data + size - start;
        }
    }
}
