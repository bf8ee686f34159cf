/*
 * Implements the mirror command, which uploads a profile file to a mirror server using FTP
 * credentials. The first positional argument is the server and the second is the profile path, and
 * both the username and password options must be present. Run collects these values, passes them
 * to SendToMirrorServer, which builds a ProfileToMirrorServer for the file, and prints each error
 * string that comes back.
 */
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Device;
using System;
using System.Collections.Generic;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    internal class UploadProfileToMirrorServerCommand : Command
    {
        public UploadProfileToMirrorServerCommand()
        {
            // The two FTP options are added directly, and Run checks that both were supplied.
            options.Add(FTP_USERNAME_OPTION);
            options.Add(FTP_PASSWORD_OPTION);
        }

        public override string CommandName
        {
            get
            {
                return "mirror";
            }
        }

        public override string Description
        {
            get
            {
                return "Uploads a zprofile to a mirror server.";
            }
        }

        public override void Run(ParsedArguments opts)
        {
            // If either option is missing, the command stops here before any upload is attempted.
            if (!opts.ContainsOption(FTP_USERNAME_OPTION) || !opts.ContainsOption(FTP_PASSWORD_OPTION))
            {
                throw new ArgumentException("Must specify both username and password.");
            }

            string profileFilePath = opts.GetArg(ZPROFILE_INDEX);
            string serverName = opts.GetArg(FTP_SERVER_INDEX);
            VerbosePrint(string.Format("Sending {0} to {1}", profileFilePath, serverName));

            string userName = opts.GetOptionArgument(FTP_USERNAME_OPTION);
            string password = opts.GetOptionArgument(FTP_PASSWORD_OPTION);

            List<string> errors = SendToMirrorServer(profileFilePath, serverName, userName, password);

            // The "Errors!" heading appears only in verbose mode, but each error string is always
            // written to the console; an empty list prints nothing.
            if (errors.Count > 0)
            {
                VerbosePrint("Errors!");
                foreach (string err in errors)
                {
                    Console.WriteLine(err);
                }
            }
        }

        /// <summary>
        /// Virtual, so a subclass can replace the upload; it returns the uploader's error list,
        /// which Run reads through Count.
        /// </summary>
        protected virtual List<string> SendToMirrorServer(string profileFilePath, string serverName, string userName, string password)
        {
            ProfileToMirrorServer uploader = new ProfileToMirrorServer(profileFilePath);
            return uploader.SendToMirrorServer(serverName, userName, password);
        }

        private static Option FTP_USERNAME_OPTION = new Option("u", "username", "FTP Username").AddArg("user", true);
        private static Option FTP_PASSWORD_OPTION = new Option("p", "password", "FTP Password").AddArg("pass", true);
        /// <summary>
        /// The server comes first and the profile second, as in the usage line.
        /// </summary>
        private static int FTP_SERVER_INDEX = 0;
        private static int ZPROFILE_INDEX = 1;

        protected override Util.Internal.Range ExpectedArgRange
        {
            get
            {
                return ZebraCommandConstants.TWO_ARG_RANGE;
            }
        }

        public override string HelpMessage
        {
            get
            {
                return GetDefaultHelpWithCustomUsage(String.Format("usage: {0} {1} <server> <profileFile> [<options>]\n", ZebraCommandConstants.CMD_PREFIX, CommandName));
            }
        }
        
        public override string GetExamples()
        {
            System.Text.StringBuilder examples = new System.Text.StringBuilder();
            examples.Append("Store a profile onto an ftp server\n");
            examples.Append(String.Format("\t{0} {1} 203.0.113.4 /path/to/profile.zprofile --username user --password hunter2", ZebraCommandConstants.CMD_PREFIX, CommandName));

            return examples.ToString();
        }
    }
}
