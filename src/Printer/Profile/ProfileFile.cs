/*
 * Converts a profile between its in-memory form (sorted settings and files) and a zip archive on
 * disk. Write makes one settings entry of setvar lines and then one entry per file. Read walks the
 * entries of an existing archive to fill a new profile. File keys carry the E: drive in memory but
 * not in entry names; Write strips it and Read adds it back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;

namespace Zebra.Sdk.Printer.Profile
{
    /// <summary>
    /// A profile or backup file: a zip archive laid out in the folders a printer's mirror feature reads.
    /// commands/settings.sgd holds the settings as the SGD setvar lines that set them; files/NAME.EXT holds
    /// each file as it is stored on the printer's drive E:.
    /// </summary>
    internal class ProfileFile
    {
        internal const string SETTINGS_ENTRY = "commands/settings.sgd";
        internal const string FILES_FOLDER = "files/";
        internal const string DRIVE = "E:";

        /// <summary>
        /// Captures the name and the value of a setvar line. The value group is greedy, so the line
        /// ! U1 setvar "a" "x"y" yields name a and value x"y.
        /// </summary>
        private static readonly Regex SetvarLine = new Regex("^! U1 setvar \"([^\"]*)\" \"(.*)\"$");

        /// <summary>The settings, name to value.</summary>
        public SortedDictionary<string, string> Settings { get; } = new SortedDictionary<string, string>(StringComparer.Ordinal);

        /// <summary>The files, their name on the printer (E:NAME.EXT) to their contents.</summary>
        public SortedDictionary<string, byte[]> Files { get; } = new SortedDictionary<string, byte[]>(StringComparer.Ordinal);

        public void Write(string path)
        {
            using (ZipArchive zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            {
                // The settings are written as UTF-8 without a byte order mark, in ordinal order of
                // their names, through SGD.Line.
                using (StreamWriter settings = new StreamWriter(zip.CreateEntry(SETTINGS_ENTRY).Open(), new UTF8Encoding(false)))
                {
                    foreach (KeyValuePair<string, string> setting in Settings)
                    {
                        settings.Write(SGD.Line("setvar", setting.Key, setting.Value));
                    }
                }
                foreach (KeyValuePair<string, byte[]> file in Files)
                {
                    // Strips the first two characters of each key, so every key must start with
                    // the drive: "E:LOGO.GRF" becomes files/LOGO.GRF, and a key shorter than two
                    // characters throws.
                    using (Stream entry = zip.CreateEntry(FILES_FOLDER + file.Key.Substring(DRIVE.Length)).Open())
                    {
                        entry.Write(file.Value, 0, file.Value.Length);
                    }
                }
            }
        }

        public static ProfileFile Read(string path)
        {
            ProfileFile profile = new ProfileFile();
            using (ZipArchive zip = new ZipArchive(File.OpenRead(path), ZipArchiveMode.Read))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    if (entry.FullName == SETTINGS_ENTRY)
                    {
                        using (StreamReader settings = new StreamReader(entry.Open(), Encoding.UTF8))
                        {
                            string line;
                            // Lines that do not match the setvar form are skipped, and a name seen
                            // twice keeps its last value.
                            while ((line = settings.ReadLine()) != null)
                            {
                                Match setvar = SetvarLine.Match(line);
                                if (setvar.Success)
                                {
                                    profile.Settings[setvar.Groups[1].Value] = setvar.Groups[2].Value;
                                }
                            }
                        }
                    }
                    else if (entry.FullName.StartsWith(FILES_FOLDER) && entry.Name.Length > 0)
                    {
                        using (Stream source = entry.Open())
                        using (MemoryStream contents = new MemoryStream())
                        {
                            source.CopyTo(contents);
                            profile.Files[DRIVE + entry.Name] = contents.ToArray();
                        }
                    }
                }
            }
            return profile;
        }
    }
}
