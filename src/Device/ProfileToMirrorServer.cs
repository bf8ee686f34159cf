using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;

namespace Zebra.Sdk.Device
{
    /// <summary>
    /// Uploads the contents of a profile file to an FTP mirror server: each entry of the profile's zip
    /// archive under the same path (commands/..., files/...), the folders a printer's mirror feature reads.
    /// </summary>
    public class ProfileToMirrorServer
    {
        private readonly string profileFilePath;

        public ProfileToMirrorServer(string profileFilePath)
        {
            this.profileFilePath = profileFilePath;
        }

        /// <summary>
        /// Uploads each part to the server (host or host:port) as the user; returns a message for each part
        /// that failed, none when all went up.
        /// </summary>
        public List<string> SendToMirrorServer(string server, string user, string password)
        {
            List<string> errors = new List<string>();
            NetworkCredential credentials = new NetworkCredential(user, password);
            using (ZipArchive profile = new ZipArchive(File.OpenRead(profileFilePath), ZipArchiveMode.Read))
            {
                List<ZipArchiveEntry> parts = profile.Entries.Where(e => e.Name.Length > 0).ToList();
                foreach (string folder in parts.Select(e => Path.GetDirectoryName(e.FullName).Replace('\\', '/')).Where(f => f.Length > 0).Distinct())
                {
                    // A folder that exists already is refused too; an upload into a missing one fails below.
                    Send(server, folder, WebRequestMethods.Ftp.MakeDirectory, credentials, null);
                }
                foreach (ZipArchiveEntry part in parts)
                {
                    string error = Send(server, part.FullName, WebRequestMethods.Ftp.UploadFile, credentials, part);
                    if (error != null)
                    {
                        errors.Add($"Could not upload {part.FullName} to {server}: {error}");
                    }
                }
            }
            return errors;
        }

        /// <summary>
        /// Runs one FTP request on the path, with the entry's bytes as the upload; returns the error message
        /// or null.
        /// </summary>
        private static string Send(string server, string path, string method, NetworkCredential credentials, ZipArchiveEntry upload)
        {
            try
            {
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create($"ftp://{server}/{path}");
                request.Method = method;
                request.Credentials = credentials;
                if (upload != null)
                {
                    using (Stream source = upload.Open())
                    using (Stream target = request.GetRequestStream())
                    {
                        source.CopyTo(target);
                    }
                }
                using (request.GetResponse())
                {
                }
                return null;
            }
            catch (WebException e)
            {
                return ((e.Response as FtpWebResponse)?.StatusDescription ?? e.Message).Trim();
            }
        }
    }
}
