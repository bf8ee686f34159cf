// Stand-in for a label printer, for runs and tests: its file store (listing, delete, CISDF download,
// file.type) and its FTP server (Debian's python3-pyftpdlib serving the store).
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace PrinterStandIn
{
    public partial class PrinterStandIn
    {
        /// <summary>The user name of its FTP server.</summary>
        public const string FtpUser = "admin";

        private Process ftp;

        /// <summary>
        /// The local file of the printer file name (D:NAME.EXT, upper case; E: when no drive is given):
        /// StoreFolder/D/NAME.EXT, which is also its FTP path /D/NAME.EXT.
        /// </summary>
        public string FilePath(string printerName)
        {
            string name = printerName.Trim().ToUpperInvariant();
            int colon = name.IndexOf(':');
            return Path.Combine(StoreFolder, colon > 0 ? name.Substring(0, colon) : "E", name.Substring(colon + 1));
        }

        /// <summary>
        /// Stores the bytes under the printer file name, replacing a file of that name. They are
        /// written beside the drive folders first and then moved in, so a listing never shows a file
        /// that is only partly written.
        /// </summary>
        public void StoreFile(string printerName, byte[] data)
        {
            string path = FilePath(printerName);
            string part = Path.Combine(StoreFolder, Guid.NewGuid().ToString("N") + ".part");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(part, data);
            File.Delete(path);
            File.Move(part, path);
        }

        /// <summary>The names (D:NAME.EXT) of the files in the store, sorted.</summary>
        public string[] FileNames()
        {
            return Directory.GetDirectories(StoreFolder)
                .SelectMany(drive => Directory.GetFiles(drive).Select(file => Path.GetFileName(drive) + ":" + Path.GetFileName(file)))
                .OrderBy(name => name, StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// Whether the name matches the pattern [D:]NAME.EXT: * stands for any run of characters, a
        /// missing drive for any drive, and a final ".*" also matches a name without extension.
        /// </summary>
        private static bool Matches(string pattern, string name)
        {
            int colon = pattern.IndexOf(':');
            string drive = colon > 0 ? pattern.Substring(0, colon) : "*";
            string file = Regex.Escape(pattern.Substring(colon + 1)).Replace(@"\*", ".*");
            if (file.EndsWith(@"\..*"))
            {
                file = file.Substring(0, file.Length - 4) + @"(\..*)?";
            }
            return Regex.IsMatch(name, "^" + (drive == "*" ? "." : Regex.Escape(drive)) + ":" + file + "$", RegexOptions.IgnoreCase);
        }

        /// <summary>The parameter of the ZPL command at start (up to the next ^ or ,), and the end of its ^XA..^XZ.</summary>
        private static string ZplParameter(byte[] buffer, int start, int count, int prefixLength, out int end)
        {
            string text = Encoding.UTF8.GetString(buffer, start, count);
            int close = text.IndexOf("^XZ", StringComparison.OrdinalIgnoreCase);
            end = close < 0 ? -1 : Encoding.UTF8.GetByteCount(text.Substring(0, close + 3));
            return new string(text.Skip(prefixLength).TakeWhile(c => c != '^' && c != ',').ToArray()).Trim();
        }

        /// <summary>Host directory listing, ^XA^HWpattern^XZ: STX, a "* D:NAME.EXT size" line a file, ETX.</summary>
        [Command("^XA^HW")]
        private int ListDirectory(Client client, byte[] buffer, int start, int count)
        {
            string pattern = ZplParameter(buffer, start, count, 6, out int end);
            if (end < 0)
            {
                return NeedMore;
            }
            client.Reply.Append("\x02- DIR ").Append(pattern).Append("\r\n");
            foreach (string name in FileNames().Where(n => Matches(pattern, n)))
            {
                client.Reply.Append("* ").Append(name).Append(' ').Append(new FileInfo(FilePath(name)).Length).Append("\r\n");
            }
            client.Reply.Append("\x03");
            return end;
        }

        /// <summary>Object delete, ^XA^IDpattern^FS^XZ: deletes the matching files.</summary>
        [Command("^XA^ID")]
        private int DeleteObjects(Client client, byte[] buffer, int start, int count)
        {
            string pattern = ZplParameter(buffer, start, count, 6, out int end);
            if (end < 0)
            {
                return NeedMore;
            }
            string[] names = FileNames().Where(n => Matches(pattern, n)).ToArray();
            foreach (string name in names)
            {
                File.Delete(FilePath(name));
            }
            Note(client, $"deleted {names.Length} files: {string.Join(" ", names)}");
            return end;
        }

        /// <summary>
        /// A CISDF download: "! CISDF", name, size (decimal), checksum (four hex digits: the byte sum modulo
        /// 65536), each on a CRLF line, then size bytes. Stored when the checksum of those bytes matches.
        /// </summary>
        [Command("! CISDF")]
        private int CisdfDownload(Client client, byte[] buffer, int start, int count)
        {
            int at = start;
            string[] lines = new string[4];
            for (int i = 0; i < 4; i++)
            {
                int end = Array.IndexOf(buffer, (byte)'\n', at, start + count - at);
                if (end < 0)
                {
                    return NeedMore;
                }
                lines[i] = Encoding.UTF8.GetString(buffer, at, end - at).TrimEnd('\r');
                at = end + 1;
            }
            if (!int.TryParse(lines[2], out int size) || size < 0)
            {
                Note(client, $"not done: CISDF {lines[1]} refused, bad size \"{lines[2]}\"");
                return at - start;
            }
            if (at + size > start + count)
            {
                return NeedMore;
            }
            int sum = 0;
            for (int i = at; i < at + size; i++)
            {
                sum = (sum + buffer[i]) & 0xFFFF;
            }
            if (!string.Equals(lines[3], sum.ToString("X4"), StringComparison.OrdinalIgnoreCase))
            {
                Note(client, $"not done: CISDF {lines[1]} refused, checksum {lines[3]} but {size} bytes sum to {sum:X4}");
            }
            else
            {
                StoreFile(lines[1], buffer.Skip(at).Take(size).ToArray());
                Note(client, $"stored {lines[1]}, {size} bytes");
            }
            return at + size - start;
        }

        /// <summary>SGD do "file.type" "D:NAME.EXT": sends back the file's bytes.</summary>
        [DoAction("file.type")]
        private void TypeFile(Client client, string name)
        {
            string path = FilePath(name);
            if (!File.Exists(path))
            {
                Note(client, $"not done: no file {name}");
                return;
            }
            byte[] data = File.ReadAllBytes(path);
            client.Stream.Write(data, 0, data.Length);
            Note(client, $"sent {name}, {data.Length} bytes");
        }

        /// <summary>
        /// Serves the file store over FTP on 127.0.0.1:21 (user FtpUser, read only) with Debian's
        /// python3-pyftpdlib; returns once it listens. The server ends with Dispose or with this process.
        /// </summary>
        public void StartFtp(string password)
        {
            const string script = @"import os, sys, threading
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer
users = DummyAuthorizer()
users.add_user(sys.argv[1], sys.argv[2], sys.argv[3])
FTPHandler.authorizer = users
server = FTPServer(('127.0.0.1', 21), FTPHandler)
print('ready', flush=True)
threading.Thread(target=server.serve_forever, daemon=True).start()
sys.stdin.read()
os._exit(0)";
            ProcessStartInfo start = new ProcessStartInfo("/usr/bin/python3")
            {
                Arguments = $"-c \"{script.Replace("\"", "\\\"")}\" {FtpUser} \"{password}\" \"{StoreFolder}\"",
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            ftp = Process.Start(start);
            ftp.ErrorDataReceived += (sender, e) =>
            {
                if (e.Data != null)
                {
                    WriteLog("ftp: " + e.Data);
                }
            };
            ftp.BeginErrorReadLine();
            if (ftp.StandardOutput.ReadLine() != "ready")
            {
                ftp.WaitForExit(1000);
                throw new InvalidOperationException("The FTP server did not start (see the log)");
            }
            WriteLog($"ftp server on 127.0.0.1:21, user {FtpUser}, serving {StoreFolder}");
        }

        /// <summary>Stops the FTP server, if it runs.</summary>
        private void StopFtp()
        {
            if (ftp != null && !ftp.HasExited)
            {
                ftp.Kill();
                ftp.WaitForExit(2000);
            }
            ftp = null;
        }
    }
}
