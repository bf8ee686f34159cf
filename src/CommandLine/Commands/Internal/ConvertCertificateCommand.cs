/*
 * Reads a certificate file, splits it into a client certificate, a CA chain and a private key with
 * CertificateParser, and then sends those parts to a Link-OS printer, writes them to a local file,
 * or does both. Run checks the input path, reads the alias and password, and parses the file once,
 * so the printer step and the file step share one ZebraCertificateInfo. Each part that is present
 * is wrapped in a PrinterFileDescriptor under a fixed printer file name taken from
 * ZebraCertificateInfo. The file step writes a CISDF header and the contents for each part, while
 * the printer step hands the descriptors to FileStorer. When a password is given, both steps also
 * set wlan.private_key_password.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Zebra.Sdk.Certificate;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Device;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Printer.Operations.Internal;
using Zebra.Sdk.Util.Internal;
namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    /// <summary>
    /// A <see cref="Command"/> used to convert PFX and P10 certificate files 
    /// to a format that Zebra printers can understand and either output the
    /// converted contents to a file or send the contents directly to a 
    /// Zebra printer.
    /// </summary>
    internal class ConvertCertificateCommand : Command
    {

        /// <summary>
        /// The certificate path comes only from this option, not from a positional argument,
        /// because ExpectedArgRange allows zero positional arguments.
        /// </summary>
        private static Option INPUT_FILE_OPTION = new Option("c", "certificate", "Certificate file to send to printer").AddArg("filePath", true);
        /// <summary>
        /// The printer option's value is turned into a connection string by GetConnectionString,
        /// together with any driver, USB, TCP or Bluetooth options.
        /// </summary>
        private static Option PRINTER_OPTION = new Option("p", "printer", "Printer to send the certificate(s)").AddArg("printerName", true);
        /// <summary>
        /// Whether this option is present, not whether its value is non-empty, decides if Run
        /// writes the output file.
        /// </summary>
        private static Option OUTPUT_FILE_OPTION = new Option("f", "file", "Output file to write the converted certificate(s)").AddArg("outputFile", true);
        /// <summary>
        /// The password is passed to the parser, and both output steps also use it to set the
        /// private key password setting.
        /// </summary>
        private static Option PASSWORD_OPTION = new Option("k", "password", "Password for certificate file (if applicable)").AddArg("password", true);
        private static Option ALIAS_OPTION = new Option("a", "alias", "Certificate alias to select (if applicable)").AddArg("alias", false);
        /// <summary>
        /// This field stays null unless the alias option is present, so CertificateParser gets a
        /// null alias when none is given; Run is the only code that sets or reads it.
        /// </summary>
        private string alias = null;

        /// <summary>
        /// Standard constructor.
        /// </summary>
        public ConvertCertificateCommand() : base()
        {
            // The first five registered options are specific to this command, and the rest are the
            // shared connection options from ZebraCommandConstants.
            options.Add(INPUT_FILE_OPTION);
            options.Add(PRINTER_OPTION);
            options.Add(OUTPUT_FILE_OPTION);
            options.Add(PASSWORD_OPTION);
            options.Add(ALIAS_OPTION);
            options.Add(ZebraCommandConstants.DRIVER_OPTION);
            options.Add(ZebraCommandConstants.USB_OPTION);
            options.Add(ZebraCommandConstants.TCP_OPTION);
            options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);
            // ZebraCommandConstants.TCP_USB_GROUP is the only option group registered, so the
            // printer and output-file options may be used together, which Run supports.
            groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

       
        #region overrides

        /// <inheritdoc /> 
        public override string CommandName
        {
            get
            {
                // This is the name the user types after the command prefix, and HelpMessage and
                // GetExamples also reuse it.
                return "certificate";
            }
        }

        /// <inheritdoc /> 
        public override string Description
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // The trailing spaces stay part of the returned text because the builder holds
                // only this one fragment.
                sb.Append("Sends a certificate file directly to a Zebra printer.  ");
                return sb.ToString();
            }
        }

        /// <summary>
        /// Gets the connection string based on the provided command line
        /// arguments
        /// </summary>
        /// <param name="opts">The command line arguments</param>
        /// <returns>The connection</returns>
        private string GetConnectionString(ParsedArguments opts)
        {
            // Any exception thrown while building the connection string is dropped, and the method
            // then returns null.
            try
            {
                // The printer name together with the connection-type options decides the resulting
                // connection string.
                return GetConnectionFromArgs(opts, opts.GetOptionArgument(PRINTER_OPTION));
            }
            catch (Exception) { }
            return null;
        }

        /// <inheritdoc />  
        public override void Run(ParsedArguments opts)
        {
            // The path must exist before anything else happens, so a missing file fails before a
            // connection opens or an output file is created.
            FileInfo sourceFileInfo = new FileInfo(opts.GetOptionArgument(INPUT_FILE_OPTION));
            if (!sourceFileInfo.Exists)
            {
                throw new ArgumentException("The provided certificate file (" + opts.GetOptionArgument(INPUT_FILE_OPTION) + ") cannot be found.");
            }

            // Get alias if present
            if (opts.ContainsOption(ALIAS_OPTION))
            {
                // Without this check the alias field would keep its null default.
                alias = opts.GetOptionArgument(ALIAS_OPTION);
            }

            // Get password if present
            string password = opts.GetOptionArgument(PASSWORD_OPTION);

            // The full path is printed so relative input paths show where they resolved.
            VerboseFormatPrint("Accessing certificate file {0}\n", new object[] { sourceFileInfo.FullName });

            // Open the certificate file
            using (FileStream fileStream = new FileStream(sourceFileInfo.FullName, FileMode.Open, FileAccess.Read))
            {
                // The file is parsed once inside the using block, and both output steps below
                // reuse the result; with neither printer nor output-file option present, the
                // command parses the file and does nothing else.
                ZebraCertificateInfo certificateInfo = CertificateParser.ParseCertificate(fileStream, alias, password);
                // The printer step runs before the file step, so if sending fails, its exception
                // leaves Run before any output file is written.
                if (opts.ContainsOption(PRINTER_OPTION))
                {
                    // Get printer from command line options.
                    Connection connection = ConnectionBuilder.Build(GetConnectionString(opts));
                    try
                    {
                        // The connection is opened here and closed in the finally block, whether
                        // or not sending succeeds.
                        connection.Open();

                        // Send the certificate info to the printer
                        SendCertificatesToPrinter(connection, certificateInfo, password);
                    }
                    finally
                    {
                        if (connection != null)
                        {
                            connection.Close();
                        }
                    }
                }

                // This can run in the same call as the printer step, as the fourth help example
                // shows.
                if (opts.ContainsOption(OUTPUT_FILE_OPTION))
                {
                    // Convert and write the certificates to a Zebra printer friendly file
                    WriteCertificatesToFile(certificateInfo, password, opts.GetOptionArgument(OUTPUT_FILE_OPTION));
                }
            }

        }
        #endregion overrides

        #region private methods  
        /// <summary>
        /// Writes the contents of the certificate file to an output file that is
        /// understandable by Zebra printers.
        /// </summary>
        /// <param name="certificateInfo">The <see cref="ZebraCertificateInfo"/>
        /// containing the certificate data.</param>
        /// <param name="password">The password needed to decrypt the private key</param>
        /// <param name="outputFilePath">The path to the desired output file</param>
        private void WriteCertificatesToFile(ZebraCertificateInfo certificateInfo, string password, string outputFilePath)
        {
            // The existence check comes before the try, so an existing output file gives this
            // message and is not wrapped as an extraction failure.
            FileInfo fileInfo = new FileInfo(outputFilePath);
            if (fileInfo.Exists)
            {
                throw new System.ArgumentException("The output file (" + outputFilePath + ") already exists.");
            }

            try
            {
                // Write certificates to output file
                using (BinaryWriter writer = new BinaryWriter(new FileStream(fileInfo.FullName, FileMode.CreateNew)))
                {
                    VerbosePrint("Wrapping the individual components into Zebra-printer friendly file formats.");
                    String clientCertificate = certificateInfo.ClientCertificate;
                    String caCertificate = certificateInfo.GetCaChain();
                    String privateKey = certificateInfo.PrivateKey;
                    // If the parser produced none of the three parts, this exception is thrown
                    // inside the try and reaches the caller wrapped in the generic
                    // ArgumentException.
                    if (clientCertificate == null && privateKey == null && caCertificate == null)
                    {
                        throw new ZebraIllegalArgumentException("No certificate files found.");
                    }
                    // Parts are written in the order client certificate, CA chain, private key,
                    // each one as header, contents and CRLF, all in a single output file.
                    if (clientCertificate != null)
                    {
                        VerbosePrint("Extracting client certificate to file");
                        // The stream exists only so PrinterFileMetadata and the descriptor can
                        // measure the same UTF-8 bytes that are written below, which makes the
                        // header describe those bytes.
                        MemoryStream clientCertStream = new MemoryStream(Encoding.UTF8.GetBytes(clientCertificate));
                        PrinterFileMetadata printerFileMetaData = new PrinterFileMetadata(clientCertStream);
                        using (PrinterFileDescriptor printerFileDescriptor = new PrinterFileDescriptor(clientCertStream,
                                                    ZebraCertificateInfo.CLIENT_CERT_NRD_PRINTER_FILE_NAME, printerFileMetaData))
                        {
                            // Write file header
                            writer.Write(Encoding.UTF8.GetBytes(FileWrapper.CreateCisdfHeader(printerFileDescriptor)));

                            // Write file contents
                            writer.Write(Encoding.UTF8.GetBytes(clientCertificate));

                            // Terminate file contents
                            writer.Write(Encoding.UTF8.GetBytes("\r\n"));
                        }
                    }
                    // GetCaChain may return the whole chain as one string, so the chain is wrapped
                    // as a single printer file.
                    if (caCertificate != null)
                    {
                        VerbosePrint("Extracting certificate authority chain to file");
                        MemoryStream caCertStream = new MemoryStream(Encoding.UTF8.GetBytes(caCertificate));
                        PrinterFileMetadata printerFileMetaData = new PrinterFileMetadata(caCertStream);
                        using (PrinterFileDescriptor printerFileDescriptor = new PrinterFileDescriptor(caCertStream,
                                ZebraCertificateInfo.CA_CERT_NRD_PRINTER_FILE_NAME, printerFileMetaData))
                        {
                            // Write file header
                            writer.Write(Encoding.UTF8.GetBytes(FileWrapper.CreateCisdfHeader(printerFileDescriptor)));

                            // Write file contents
                            writer.Write(Encoding.UTF8.GetBytes(caCertificate));

                            // Terminate file contents
                            writer.Write(Encoding.UTF8.GetBytes("\r\n"));
                        }
                    }
                    // The private key block comes last, so the password command that follows it
                    // comes after every wrapped file in the output.
                    if (privateKey != null)
                    {
                        VerbosePrint("Extracting private key to file");
                        MemoryStream privateKeyStream = new MemoryStream(Encoding.UTF8.GetBytes(privateKey));
                        PrinterFileMetadata printerFileMetaData = new PrinterFileMetadata(privateKeyStream);
                        using (PrinterFileDescriptor printerFileDescriptor = new PrinterFileDescriptor(privateKeyStream,
                                ZebraCertificateInfo.CLIENT_PRIVATE_KEY_NRD_PRINTER_FILE_NAME, printerFileMetaData))
                        {
                            // Write file header
                            writer.Write(Encoding.UTF8.GetBytes(FileWrapper.CreateCisdfHeader(printerFileDescriptor)));

                            // Write file contents
                            writer.Write(Encoding.UTF8.GetBytes(privateKey));

                            // Terminate file contents
                            writer.Write(Encoding.UTF8.GetBytes("\r\n"));

                            // Write command to set the private key password
                            if (password != null)
                            {
                                // Set the password
                                String command = "! U1 setvar \"wlan.private_key_password\" \"" + password + "\"" + StringUtilities.CRLF;
                                // The setvar line is written as plain UTF-8 text after the key
                                // file, so a printer that receives this file gets the password
                                // after the key has been stored.
                                writer.Write(Encoding.UTF8.GetBytes(command));
                                // The warning goes to the console, not to the verbose output, so
                                // users see it even when verbose printing is off.
                                Console.WriteLine("WARNING: The output file (" + fileInfo.FullName + ") will contain the plaintext password for the encrypted private key.");
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Only the inner exception's message is appended; for example, the "No certificate
                // files found." exception has no inner exception, so the message ends after the
                // word "valid."
                Exception cause = e.InnerException;
                throw new ArgumentException("Failed to extract contents from the certificate file.  Make sure the "
                        + "provided certificate file, alias, and password are valid."
                        + (cause != null ? "  Cause: " + cause.Message : ""), e);
            }
        }
        #endregion private methods

        #region overrides  
        /// <summary>
        /// Sends the certificate and private key to the printer.
        /// </summary>
        /// <param name="connection">The <see cref="Connection"/> for the printer</param>
        /// <param name="certificateInfo">The <see cref="ZebraCertificateInfo"/>
        /// containing the certificate data.</param>
        /// <param name="password">The password needed to decrypt the private key</param>
        private void SendCertificatesToPrinter(Connection connection,
                    ZebraCertificateInfo certificateInfo, String password)
        {
            // The list is declared outside the try so the finally block can dispose every source
            // stream added so far, including when a later step throws.
            List<PrinterFileDescriptor> printerFileDescriptors = new List<PrinterFileDescriptor>();

            try
            {
                // Getting the Link-OS printer happens before extraction, so a failure here skips
                // the wrapping catch and propagates as thrown.
                ZebraPrinterLinkOs printer = ZebraPrinterFactory.GetLinkOsPrinter(connection);
                // FileStorer is built with the connection and the printer's control language and
                // Link-OS information, and the descriptors are added afterwards, before Execute is
                // called.
                FileStorer fileStorer = new FileStorer(printerFileDescriptors, connection,
                            printer.PrinterControlLanguage, printer.LinkOsInformation);
                try
                {
                    VerbosePrint("Wrapping the individual components into Zebra-printer friendly file formats.");
                    String clientCertificate = certificateInfo.ClientCertificate;
                    String caCertificate = certificateInfo.GetCaChain();
                    String privateKey = certificateInfo.PrivateKey;
                    // The same all-null check as the file step, and here too it is turned into the
                    // generic ArgumentException by the catch below.
                    if (clientCertificate == null && privateKey == null && caCertificate == null)
                    {
                        throw new ZebraIllegalArgumentException("No certificate files found.");
                    }

                    // Descriptors are added in the order client certificate, private key, CA
                    // chain, which differs from the order used when writing to a file.
                    if (clientCertificate != null)
                    {
                        VerbosePrint("Extracting client certificate");


                        // These streams are not disposed in this block; the finally block releases
                        // them through SourceStream after sending.
                        MemoryStream clientCertStream = new MemoryStream(Encoding.UTF8.GetBytes(clientCertificate));
                        PrinterFileMetadata printerFileMetaData = new PrinterFileMetadata(clientCertStream);
                        PrinterFileDescriptor printerFileDescriptor = new PrinterFileDescriptor(clientCertStream,
                                    ZebraCertificateInfo.CLIENT_CERT_NRD_PRINTER_FILE_NAME, printerFileMetaData);

                        printerFileDescriptors.Add(printerFileDescriptor);
                    }

                    if (privateKey != null)
                    {
                        VerbosePrint("Extracting private key");

                        MemoryStream privateKeyStream = new MemoryStream(Encoding.UTF8.GetBytes(privateKey));
                        PrinterFileMetadata printerFileMetaData = new PrinterFileMetadata(privateKeyStream);
                        PrinterFileDescriptor printerFileDescriptor = new PrinterFileDescriptor(privateKeyStream,
                                    ZebraCertificateInfo.CLIENT_PRIVATE_KEY_NRD_PRINTER_FILE_NAME, printerFileMetaData);

                        printerFileDescriptors.Add(printerFileDescriptor);
                    }

                    // As in the file step, the whole CA chain is sent as one printer file.
                    if (caCertificate != null)
                    {
                        VerbosePrint("Extracting certificate authority chain");

                        MemoryStream caCertStream = new MemoryStream(Encoding.UTF8.GetBytes(caCertificate));
                        PrinterFileMetadata printerFileMetaData = new PrinterFileMetadata(caCertStream);
                        PrinterFileDescriptor printerFileDescriptor = new PrinterFileDescriptor(caCertStream,
                                    ZebraCertificateInfo.CA_CERT_NRD_PRINTER_FILE_NAME, printerFileMetaData);

                        printerFileDescriptors.Add(printerFileDescriptor);
                    }
                }
                catch (Exception e)
                {
                    // Only extraction errors are wrapped with this message; errors from Execute or
                    // the SGD call below propagate unchanged.
                    Exception cause = e.InnerException;
                    throw new ArgumentException("Failed to extract contents from the certificate file.  Make sure the "
                            + "provided certificate file, alias, and password are valid."
                            + (cause != null ? "  Cause: " + cause.Message : ""), e);
                }

                VerbosePrint("Sending certificate files to printer");
                // Execute runs only once extraction has fully succeeded, so a failure in any one
                // part sends nothing to the printer.
                fileStorer.Execute();

                if (password != null)
                {
                    // Set the password
                    VerbosePrint("Setting private key password on printer");
                    // The password setting is sent after the files are stored, matching the order
                    // used in the file step.
                    SGD.SET("wlan.private_key_password", password, connection);
                }
            }
            finally
            {
                foreach (PrinterFileDescriptor printerFile in printerFileDescriptors)
                {
                    // Each descriptor's stream is disposed whether sending succeeded or failed.
                    printerFile.SourceStream.Dispose();
                }
            }
        }

        /// <inheritdoc /> 
        protected override Zebra.Sdk.Util.Internal.Range ExpectedArgRange
        {
            get
            {
                // No positional arguments are accepted, because the certificate path is given
                // through its own option.
                return ZebraCommandConstants.ZERO_ARG_RANGE;
            }
        }

        /// <inheritdoc /> 
        public override string HelpMessage
        {
            get
            {
                // The usage line shows only the required certificate option, and the other options
                // come from the default help text.
                return GetDefaultHelpWithCustomUsage(String.Format("usage: {0} {1} -{2} <filePath> [<options>]\n",
                        ZebraCommandConstants.CMD_PREFIX, CommandName, INPUT_FILE_OPTION));
            }
        }

        /// <inheritdoc /> 
        public override string GetExamples()
        {
            // Short option names are printed with one dash and long names with two, matching Name
            // and LongName in each line below.
            StringBuilder sb = new StringBuilder();

            sb.Append("Send p12 file to printer at IP address 1.2.3.4 with password \"mypassword\"\n");
            sb.AppendFormat("\t{0} {1} -{2} /path/to/example.p12 -{3} {4} -{5} mypassword\n",
                    ZebraCommandConstants.CMD_PREFIX, CommandName, INPUT_FILE_OPTION.Name, PRINTER_OPTION.Name, "1.2.3.4", PASSWORD_OPTION.Name);

            sb.Append("Send pfx file to a printer via ZDesigner Driver with password \"mypassword\"\n");
            sb.AppendFormat("\t{0} {1} -{2} /path/to/example.pfx -{3} \"ZDesigner QLn420\" --{4} -{5} mypassword\n",
                    ZebraCommandConstants.CMD_PREFIX, CommandName, INPUT_FILE_OPTION.Name, PRINTER_OPTION.Name, ZebraCommandConstants.DRIVER_OPTION.LongName, PASSWORD_OPTION.Name);

            sb.Append("Convert a .p7b file to a printer downloadable file (/path/to/outputfile.zpl)\n");
            sb.AppendFormat("\t{0} {1} -{2} /path/to/example.p7b -{3} {4}\n",
                    ZebraCommandConstants.CMD_PREFIX, CommandName, INPUT_FILE_OPTION.Name, OUTPUT_FILE_OPTION.Name, "/path/to/outputfile.zpl");

            sb.Append("Send a .cer file to a printer at IP address 1.2.3.4, and save the output to /path/to/outputfile.zpl\n");
            // This example combines the printer and output-file options, so Run both sends the
            // parts and writes the file from one parse.
            sb.AppendFormat("\t{0} {1} -{2} /path/to/example.cer -{3} {4} --{5} {6}\n",
                    ZebraCommandConstants.CMD_PREFIX, CommandName, INPUT_FILE_OPTION.Name, PRINTER_OPTION.Name, "1.2.3.4", OUTPUT_FILE_OPTION.LongName, "/path/to/outputfile.zpl");


            sb.Append("Convert a .key file to a printer downloadable file (/path/to/privateKey.zpl)\n");
            sb.AppendFormat("\t{0} {1} -{2} /path/to/example.key -{3} {4}\n",
                    ZebraCommandConstants.CMD_PREFIX, CommandName, INPUT_FILE_OPTION.Name, OUTPUT_FILE_OPTION.Name, "/path/to/privateKey.zpl");

            sb.Append("Send pfx file to a printer via Driverless USB with password \"mypassword\"\n");
            sb.AppendFormat("\t{0} {1} -{2} /path/to/example.pfx -{3} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" -{4} mypassword\n",
                    ZebraCommandConstants.CMD_PREFIX, CommandName, INPUT_FILE_OPTION.Name, PRINTER_OPTION.Name, PASSWORD_OPTION.Name);

            sb.Append("Send pfx file to a printer via Bluetooth with password \"mypassword\"\n");
            // The last example has no trailing newline, unlike the others.
            sb.AppendFormat("\t{0} {1} -{2} /path/to/example.pfx -{3} 11:22:33:44:55:66 -{4} mypassword",
                    ZebraCommandConstants.CMD_PREFIX, CommandName, INPUT_FILE_OPTION.Name, PRINTER_OPTION.Name, PASSWORD_OPTION.Name);
            // The examples are returned as one string, and the last line ends without a newline.
            return sb.ToString();
        }
        #endregion overrides
    }
}
