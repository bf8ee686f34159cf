using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using StandIn = PrinterStandIn.PrinterStandIn;

namespace PrinterCli.Tests
{
    public class ProfileTests : IClassFixture<ProfileTests.Printers>, IDisposable
    {
        /// <summary>
        /// The exact text written as commands/settings.sgd in built profiles. The mirror test
        /// compares the uploaded file against it byte for byte.
        /// </summary>
        private const string Settings = "! U1 setvar \"print.tone\" \"25.0\"\r\n! U1 setvar \"device.friendly_name\" \"FRONTDESK\"\r\n";

        /// <summary>
        /// Two printer stand-ins, a source and a target, and an FTP mirror server (Debian's python3-pyftpdlib
        /// on a free port of 127.0.0.1, user "mirror", password "secret") serving a folder of its own.
        /// </summary>
        public class Printers : IDisposable
        {
            public StandInFixture Source { get; } = new StandInFixture();
            public StandInFixture Target { get; } = new StandInFixture();
            public string MirrorFolder { get; } = Path.Combine(Path.GetTempPath(), "Mirror-" + Guid.NewGuid().ToString("N"));
            public string Mirror { get; }
            private readonly Process ftp;

            public Printers()
            {
                Directory.CreateDirectory(MirrorFolder);
                // Binding to port 0 lets the operating system pick a free port. The port is read
                // back, then the listener is released so the FTP server can bind it.
                TcpListener free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                int port = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
                Mirror = "127.0.0.1:" + port;
                // "-w" gives the FTP user write access, which the uploads need. The server serves
                // MirrorFolder on the chosen loopback port.
                ftp = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"-m pyftpdlib -i 127.0.0.1 -p {port} -u mirror -P secret -w -d {MirrorFolder}")
                {
                    UseShellExecute = false,
                    RedirectStandardError = true,
                });
                // Standard error is redirected and read asynchronously so the server's log output
                // is drained and never blocks it.
                ftp.BeginErrorReadLine();
                // Waits until the server accepts a connection, trying up to 100 times at 50 ms
                // intervals (about five seconds).
                for (int i = 0; i < 100; i++)
                {
                    try
                    {
                        new TcpClient("127.0.0.1", port).Close();
                        break;
                    }
                    catch (SocketException)
                    {
                        Thread.Sleep(50);
                    }
                }
            }

            public void Dispose()
            {
                // The server is stopped and waited for before its folder is deleted.
                ftp.Kill();
                ftp.WaitForExit();
                Source.Dispose();
                Target.Dispose();
                Directory.Delete(MirrorFolder, true);
            }
        }

        private readonly Printers printers;
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public ProfileTests(Printers printers)
        {
            this.printers = printers;
            Directory.CreateDirectory(folder);
            // The mirror folder is shared by every test in the class, so anything an earlier
            // upload left, files or folders, is removed first.
            foreach (string entry in Directory.GetFileSystemEntries(printers.MirrorFolder))
            {
                if (Directory.Exists(entry))
                {
                    Directory.Delete(entry, true);
                }
                else
                {
                    File.Delete(entry);
                }
            }
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>Empties the printer's file store, then stores each name with its name as contents.</summary>
        private static void Seed(StandIn printer, params string[] names)
        {
            foreach (string name in printer.FileNames())
            {
                File.Delete(printer.FilePath(name));
            }
            foreach (string name in names)
            {
                // Each file's contents are its own full name, such as "E:LABEL.ZPL", so the tests
                // can check which file arrived where.
                printer.StoreFile(name, Encoding.ASCII.GetBytes(name));
            }
        }

        /// <summary>The printer's file names, once they are the expected ones (two seconds at most).</summary>
        private static string Files(StandIn printer, string expected)
        {
            string names = "";
            // Rechecks every 20 ms, at most 100 times. The last list read is returned even when it
            // never matched, so the assertion shows what was there.
            for (int i = 0; i < 100 && (names = string.Join(",", printer.FileNames())) != expected; i++)
            {
                Thread.Sleep(20);
            }
            return names;
        }

        /// <summary>A profile file with the settings lines and the files of drive E:, each holding its printer name.</summary>
        private string Profile(params string[] files)
        {
            string path = Path.Combine(folder, "in.zprofile");
            using (ZipArchive zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            {
                // "settings" is added first so the settings entry comes before any file. Its zip
                // path is commands/settings.sgd, and each file goes under files/.
                foreach (string entry in files.Prepend("settings"))
                {
                    // A file entry's contents name it on drive E:, so "LABEL.ZPL" holds
                    // "E:LABEL.ZPL".
                    byte[] data = Encoding.ASCII.GetBytes(entry == "settings" ? Settings : "E:" + entry);
                    using (Stream stream = zip.CreateEntry(entry == "settings" ? "commands/settings.sgd" : "files/" + entry).Open())
                    {
                        stream.Write(data, 0, data.Length);
                    }
                }
            }
            return path;
        }

        private static string Entry(ZipArchive zip, string name)
        {
            using (StreamReader reader = new StreamReader(zip.GetEntry(name).Open()))
            {
                return reader.ReadToEnd();
            }
        }

        [Theory]
        [InlineData("profile", "files/LABEL.ZPL")]
        [InlineData("backup", "files/CLIENT.NRD,files/LABEL.ZPL")]
        public void ProfileAndBackupJobsWriteTheSettingsAndFilesOfTheirKind(string job, string files)
        {
            StandIn source = printers.Source.Printer;
            // Three files show how files are chosen by kind: a drive-E label, a drive-E .NRD file
            // and a file on drive R:.
            Seed(source, "E:LABEL.ZPL", "E:CLIENT.NRD", "R:TEMP.ZPL");
            source.Settings["print.tone"] = "25.0";
            string file = Path.Combine(folder, "out.zprofile");
            Assert.Equal(0, ConsoleCapture.Run(job, printers.Source.Address, file).ExitCode);

            using (ZipArchive zip = new ZipArchive(File.OpenRead(file), ZipArchiveMode.Read))
            {
                // Entries are sorted before joining. A profile keeps only LABEL.ZPL, while a
                // backup also keeps CLIENT.NRD. The R: file is in neither, and entries lose their
                // drive prefix.
                Assert.Equal(files, string.Join(",", zip.Entries.Select(e => e.FullName).Where(e => e.StartsWith("files/")).OrderBy(e => e)));
                Assert.Equal("E:LABEL.ZPL", Entry(zip, "files/LABEL.ZPL"));
                string settings = Entry(zip, "commands/settings.sgd");
                Assert.Contains("! U1 setvar \"print.tone\" \"25.0\"\r\n", settings);
                foreach (string name in new[] { "device.unique_id", "device.friendly_name", "ip.addr", "ip.port", "wlan.ip.addr", "interface.network.active.mac_addr" })
                {
                    // These identity and network settings must appear in a backup and must be
                    // absent from a profile.
                    Assert.Equal(job == "backup", settings.Contains($"\"{name}\""));
                }
                // These settings are never written by either job.
                foreach (string name in new[] { "appl.name", "device.product_name", "odometer.headnew", "rtc.date" })
                {
                    Assert.DoesNotContain($"\"{name}\"", settings);
                }
            }
        }

        [Theory]
        [InlineData("--dNone", "E:LABEL.ZPL,E:OLD.ZPL,E:OWN.NRD,R:TEMP.ZPL")]
        [InlineData("--dClone", "E:LABEL.ZPL,E:OWN.NRD,R:TEMP.ZPL")]
        [InlineData("--dAll", "E:LABEL.ZPL")]
        public void LoadProfileJobDeletesTheFilesOfItsOptionThenSetsTheSettingsAndStoresTheFiles(string option, string files)
        {
            StandIn target = printers.Target.Printer;
            // Three files let each delete option show its reach. E:OLD.ZPL is a plain E: file,
            // E:OWN.NRD is an E: .NRD file and R:TEMP.ZPL is on drive R:.
            Seed(target, "E:OLD.ZPL", "E:OWN.NRD", "R:TEMP.ZPL");
            target.Settings["print.tone"] = "10.0";
            // "--dNone" keeps every file, "--dClone" removes only E:OLD.ZPL, and "--dAll" removes
            // everything. LABEL.ZPL from the profile is stored afterwards in every case.
            ConsoleCapture run = ConsoleCapture.Run("loadprofile", printers.Target.Address, Profile("LABEL.ZPL"), option, "-v");
            Assert.Equal(0, run.ExitCode);
            // Carriage returns are removed so the check holds with either line ending.
            Assert.Contains("Setting print.tone to \"25.0\"\n", run.Out.Replace("\r", ""));
            Assert.Contains("Storing E:LABEL.ZPL\n", run.Out.Replace("\r", ""));

            Assert.Equal(files, Files(target, files));
            Assert.Equal("25.0", target.Settings["print.tone"]);
            Assert.Equal("E:LABEL.ZPL", File.ReadAllText(target.FilePath("E:LABEL.ZPL")));
        }

        [Fact]
        public void LoadBackupJobDeletesAllFilesThenRestoresTheBackup()
        {
            StandIn target = printers.Target.Printer;
            Seed(target, "E:OLD.ZPL", "R:TEMP.ZPL");
            // Both seeded files, including the R: one, are gone after the load, and both backup
            // files are stored on drive E:.
            Assert.Equal(0, ConsoleCapture.Run("loadbackup", printers.Target.Address, Profile("CLIENT.NRD", "LABEL.ZPL")).ExitCode);
            Assert.Equal("E:CLIENT.NRD,E:LABEL.ZPL", Files(target, "E:CLIENT.NRD,E:LABEL.ZPL"));
            // The settings file sets device.friendly_name, so this checks that the settings were
            // applied as well as the files.
            Assert.Equal("FRONTDESK", target.Settings["device.friendly_name"]);
        }

        [Fact]
        public void MirrorJobUploadsTheProfileIntoTheMirrorFolders()
        {
            ConsoleCapture run = ConsoleCapture.Run("mirror", printers.Mirror, Profile("LABEL.ZPL", "LOGO.GRF"), "--username", "mirror", "--password", "secret");
            Assert.Equal(0, run.ExitCode);
            // A successful upload prints nothing.
            Assert.Equal("", run.Out);
            Assert.Equal(Settings, File.ReadAllText(Path.Combine(printers.MirrorFolder, "commands", "settings.sgd")));
            Assert.Equal("E:LOGO.GRF", File.ReadAllText(Path.Combine(printers.MirrorFolder, "files", "LOGO.GRF")));
        }

        [Fact]
        public void MirrorListsEachPartTheServerRefuses()
        {
            // A plain file named "files" stands where the upload folder would go, so every upload
            // under files/ is refused.
            File.WriteAllText(Path.Combine(printers.MirrorFolder, "files"), "a file where the folder goes");
            ConsoleCapture run = ConsoleCapture.Run("mirror", printers.Mirror, Profile("LABEL.ZPL"), "--username", "mirror", "--password", "secret");
            Assert.Equal(0, run.ExitCode);
            // The refusal is printed to standard output with the server's reply, and the job still
            // exits with 0.
            Assert.Equal($"Could not upload files/LABEL.ZPL to {printers.Mirror}: 550 Not a directory.\n", run.Out.Replace("\r", ""));
            // The settings file was still uploaded, so one refused part does not stop the others.
            Assert.True(File.Exists(Path.Combine(printers.MirrorFolder, "commands", "settings.sgd")));
        }

        [Theory]
        [InlineData("Must specify both username and password.", "mirror", "127.0.0.1:1", "p.zprofile", "--username", "mirror")]
        [InlineData("Must specify both username and password.", "mirror", "127.0.0.1:1", "p.zprofile", "--password", "secret")]
        [InlineData("Could not find file", "loadprofile", null, "none.zprofile")]
        [InlineData("Could not find file", "mirror", "127.0.0.1:1", "none.zprofile", "-u", "mirror", "-p", "secret")]
        public void MistakesAreTheCommandsOwnErrors(string error, params string[] args)
        {
            StandIn target = printers.Target.Printer;
            int before = target.Log.Count;
            // A null argument becomes the target's address. The mirror cases use port 1 on
            // loopback.
            ConsoleCapture run = ConsoleCapture.Run(args.Select(a => a ?? printers.Target.Address).ToArray());
            Assert.Equal(1, run.ExitCode);
            Assert.Contains(error, run.Error);
            // No "connected" line in the target's log since the run started, so these errors are
            // raised before any connection to it.
            Assert.DoesNotContain(target.Log.Skip(before), line => line.Contains("connected"));
        }
    }
}
