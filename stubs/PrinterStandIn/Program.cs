// Stand-in for a label printer, for runs and tests: the executable's entry.
using System;
using System.Threading;

namespace PrinterStandIn
{
    public static class Program
    {
        /// <summary>
        /// Starts the stand-in: --address 127.0.0.1 --raw 9100 --status 9200 --discovery 4201 --settings FILE --store FOLDER
        /// --ftp-password PW (serves the file store over FTP on 127.0.0.1:21).
        /// It runs until killed (standard input is not read, as runs without one must keep it going).
        /// </summary>
        public static int Main(string[] args)
        {
            string address = "127.0.0.1", settings = null, store = null, ftpPassword = null;
            int raw = 9100, status = 9200, discovery = 4201;
            for (int i = 0; i < args.Length; i += 2)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (value == null ? null : args[i])
                {
                    case "--address": address = value; break;
                    case "--raw": raw = int.Parse(value); break;
                    case "--status": status = int.Parse(value); break;
                    case "--discovery": discovery = int.Parse(value); break;
                    case "--settings": settings = value; break;
                    case "--store": store = value; break;
                    case "--ftp-password": ftpPassword = value; break;
                    default:
                        Console.Error.WriteLine("usage: PrinterStandIn [--address A] [--raw PORT] [--status PORT] [--discovery PORT] [--settings FILE] [--store FOLDER] [--ftp-password PW]");
                        return 2;
                }
            }
            PrinterStandIn printer = new PrinterStandIn(address, raw, status, discovery, settings, store);
            printer.Start();
            if (ftpPassword != null)
            {
                printer.StartFtp(ftpPassword);
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
