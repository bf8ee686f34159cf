using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Printer.Profile
{
    /// <summary>
    /// What a profile and a backup take from a printer, and how one is loaded onto a printer.
    /// A backup restores the same printer: all its settings and all files of its drive E:. A profile is
    /// cloned onto other printers, so it leaves out what belongs to one device: its unique id, its name,
    /// its addresses and raw port, and its certificate and key files (.NRD). Neither takes what reports
    /// the printer's state rather than its setup: its firmware and model, its counters, its clock, its
    /// status.
    /// </summary>
    internal static class ProfileUtil
    {
        /// <summary>Settings (names, or prefixes ending in a dot) that neither kind takes.</summary>
        private static readonly string[] STATE_SETTINGS = { "appl.", "device.product_name", "odometer.", "rtc.", "head.", "media.status", "ribbon.status", "device.pause" };

        /// <summary>Settings of one device, which a profile leaves out; so are those whose name ends in "addr".</summary>
        private static readonly string[] DEVICE_SETTINGS = { "device.unique_id", "device.friendly_name", "ip.port" };

        /// <summary>The files a profile and a backup take: those of drive E:.</summary>
        internal const string FILES_PATTERN = ProfileFile.DRIVE + "*.*";

        internal static bool TakesSetting(string name, bool backup)
        {
            if (STATE_SETTINGS.Any(s => s.EndsWith(".") ? name.StartsWith(s) : name == s))
            {
                return false;
            }
            return backup || !(DEVICE_SETTINGS.Contains(name) || name.EndsWith("addr"));
        }

        /// <summary>Whether the file (D:NAME.EXT) may be cloned onto another printer: a file of drive E: that is no certificate or key.</summary>
        internal static bool IsClonable(string fileName)
        {
            return fileName.StartsWith(ProfileFile.DRIVE, StringComparison.OrdinalIgnoreCase) && !fileName.EndsWith(".NRD", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reads the settings (SGD allconfig, "name : value" lines) and the files the kind takes from the
        /// printer; each file is fetched on a connection of its own, after the first one is closed.
        /// </summary>
        internal static ProfileFile ReadFromPrinter(string conn, bool backup)
        {
            ProfileFile profile = new ProfileFile();
            string[] files = PrinterUtil.WithConnection(conn, c =>
            {
                foreach (string line in SGD.GET("allconfig", c).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int colon = line.IndexOf(" : ");
                    string name = colon > 0 ? line.Substring(0, colon).Trim() : "";
                    if (name.Length > 0 && TakesSetting(name, backup))
                    {
                        profile.Settings[name] = line.Substring(colon + 3).Trim();
                    }
                }
                return PrinterUtil.ListFiles(c, FILES_PATTERN);
            });
            foreach (string file in files.Where(f => backup || IsClonable(f)))
            {
                profile.Files[file] = PrinterUtil.GetObjectFromPrinter(conn, file);
            }
            return profile;
        }

        /// <summary>
        /// Deletes the files the option names, applies the settings, then stores the files; verbose prints
        /// each step.
        /// </summary>
        internal static void Load(Connection c, ProfileFile profile, FileDeletionOption option, bool verbose)
        {
            Action<string> step = text => { if (verbose) { Console.WriteLine(text); } };
            if (option == FileDeletionOption.DELETE_ALL_PRINTER_FILES)
            {
                step("Deleting all files");
                PrinterUtil.DeleteFile(c, "*:*.*");
            }
            else if (option == FileDeletionOption.DELETE_CLONABLE_PRINTER_FILES)
            {
                foreach (string file in PrinterUtil.ListFiles(c, FILES_PATTERN).Where(IsClonable))
                {
                    step($"Deleting {file}");
                    PrinterUtil.DeleteFile(c, file);
                }
            }
            foreach (KeyValuePair<string, string> setting in profile.Settings)
            {
                step($"Setting {setting.Key} to \"{setting.Value}\"");
                SGD.SET(setting.Key, setting.Value, c);
            }
            foreach (KeyValuePair<string, byte[]> file in profile.Files)
            {
                step($"Storing {file.Key}");
                PrinterUtil.StoreFile(c, new MemoryStream(file.Value), file.Key, PrinterLanguage.ZPL);
            }
        }
    }
}
