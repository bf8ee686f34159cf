using Zebra.Sdk.Printer.Profile;

namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// Profiles and backups: a printer's settings and files in a local file (ProfileFile), and back.
    /// </summary>
    public static partial class PrinterUtil
    {
        public static void CreateProfile(string conn, string profileFile)
        {
            ProfileUtil.ReadFromPrinter(conn, false).Write(profileFile);
        }

        public static void CreateBackup(string conn, string backupFile)
        {
            ProfileUtil.ReadFromPrinter(conn, true).Write(backupFile);
        }

        /// <summary>
        /// Reads the profile file first, so that a file that cannot be read leaves the printer untouched.
        /// </summary>
        public static void LoadProfile(string conn, string profileFile, FileDeletionOption option, bool verbose)
        {
            ProfileFile profile = ProfileFile.Read(profileFile);
            WithConnection(conn, c => ProfileUtil.Load(c, profile, option, verbose));
        }

        /// <summary>
        /// Loads a backup: all files of the printer are deleted first.
        /// </summary>
        public static void LoadBackup(string conn, string backupFile, bool verbose)
        {
            LoadProfile(conn, backupFile, FileDeletionOption.DELETE_ALL_PRINTER_FILES, verbose);
        }
    }
}
