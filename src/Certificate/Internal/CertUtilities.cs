using System;
using System.IO;
using System.Text;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Security.Certificates;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.X509;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.Certificate.Internal
{
    /// <summary>
    /// This class contains utilities to generate and process pkcs12 for linkos.
    /// </summary>
    internal class CertUtilities : CertUtilitiesI
    {
        /// <summary>
        /// The cipher alg to use when preparing the pkcs12 private key
        /// </summary>
        protected static string PRIVATE_KEY_CMS_ALGO = CmsEnvelopedGenerator.Aes128Cbc;

        /// <summary>
        /// The alias to use when generating the pkcs12 file
        /// </summary>
        protected static string ZEBRA_PKCS12_KEY_ALIAS = "zebra_linkos";

        /// <summary>
        /// The private key pem header
        /// </summary>
        protected static string PEM_HEADER = "-----BEGIN ";

        /// <summary>
        /// The private key pem footer
        /// </summary>
        protected static string PEM_FOOTER = "-----END ";

        /// <summary>
        /// The cert private key footer
        /// </summary>
        protected static string PEM_END_CERTIFICATE = PEM_FOOTER + "CERTIFICATE-----";

        /// <summary>
        /// the cert private key header
        /// </summary>
        protected static string PEM_BEGIN_CERTIFICATE = PEM_HEADER + "CERTIFICATE-----";

        /// <summary>
        /// the private key footer
        /// </summary>
        protected static string PEM_END_PRIVATE_KEY = PEM_FOOTER + "PRIVATE KEY-----";

        /// <summary>
        /// the private key header
        /// </summary>
        protected static string PEM_BEGIN_PRIVATE_KEY = PEM_HEADER + "PRIVATE KEY-----";

        /// <summary>
        /// Password To Use For Encoded Pemfiles
        /// </summary>
        internal class Password : IPasswordFinder
        {
            /// <summary>
            /// Password to use
            /// </summary>
            private char[] password;

            /// <summary>
            /// constructor
            /// </summary>
            /// <param name="word">word to set as password</param>
            public Password(char[] word)
            {
                this.password = word;
            }

            /// <summary>
            /// Used by cert utilities to acquire a password
            /// </summary>
            /// <returns>returns a pre-defined password</returns>
            public char[] GetPassword()
            {
                return password;
            }
        }

        /// <summary>
        /// Generates and saves a p12 keystore using the keypair, 
        /// </summary>
        /// <param name="signingServerResponseData"></param>
        /// <param name="keyPair"></param>
        /// <param name="tomcatConfigurationDirectory"></param>
        /// <param name="p12Passphrase"></param>
        /// <param name="privatekeyPassphrase"></param>
        /// <param name="serverPort"></param>
        /// <param name="dbUrl"></param>
        /// <param name="dbUsername"></param>
        /// <param name="dbPassword"></param>
        public void Save(CertificateInfo signingServerResponseData, AsymmetricCipherKeyPair keyPair,
            string tomcatConfigurationDirectory, string p12Passphrase, string privatekeyPassphrase, int serverPort, string dbUrl, string dbUsername, string dbPassword)
        {

            // Database and port parameters are not checked, because nothing below uses them.
            if (signingServerResponseData == null || keyPair == null || string.IsNullOrEmpty(tomcatConfigurationDirectory)
                || string.IsNullOrEmpty(p12Passphrase) || string.IsNullOrEmpty(privatekeyPassphrase))
            {
                throw new ArgumentException("All parameters must be supplied in order to save the p12 fill successfully");
            }

            // The trailing slash matters because file paths are built by plain concatenation in
            // GetPathInDirectory.
            if (!tomcatConfigurationDirectory.EndsWith("/"))
            {
                tomcatConfigurationDirectory += "/";
            }

            // The common name becomes the base name for four files: .cer, .csr, .p12 and .key.
            string commonName = signingServerResponseData.UserRequestInfo.CommonName;
            string filePath = GetPathInDirectory(tomcatConfigurationDirectory, commonName + ".cer");
            string csrFilePath = GetPathInDirectory(tomcatConfigurationDirectory, commonName + ".csr");
            string p12File = GetPathInDirectory(tomcatConfigurationDirectory, commonName + ".p12");
            string privateKeyFilePath = GetPathInDirectory(tomcatConfigurationDirectory, commonName + ".key");

            // put together the private key
            using (TextWriter privateKeyWriter = GetWriter(privateKeyFilePath))
            {
                // The key is written first, so if a later step fails a .key file may already be on
                // disk.
                SavePrivateKey(keyPair.Private, privateKeyWriter, privatekeyPassphrase);
            }

            // put together the certificate
            using (TextWriter pemCertWriter = GetWriter(filePath))
            {
                pemCertWriter.Write(signingServerResponseData.Certificate);
            }

            // put together the csr
            using (TextWriter csrCertWriter = GetWriter(csrFilePath))
            {
                csrCertWriter.Write(signingServerResponseData.UserRequestInfo.Csr);
            }

            // ok we are ready to make the p12 file
            CreateP12File(keyPair.Private, CreateCertChain(signingServerResponseData.Certificate), p12File,
                p12Passphrase);
        }

        /// <summary>
        /// Rejects names that resolve outside the directory, for example a common name of "../x".
        /// The length check also rejects a name that resolves to the directory itself.
        /// </summary>
        private static string GetPathInDirectory(string directory, string fileName)
        {
            string combined = directory + fileName;
            string basePath = Path.GetFullPath(directory);
            string fullPath = Path.GetFullPath(combined);
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) || fullPath.Length <= basePath.Length)
            {
                throw new ArgumentException("The common name must refer to a file within the configuration directory");
            }
            return combined;
        }

        /// <summary>
        /// Gets the private key from the supplied PKCS12 stream.
        /// </summary>
        /// <param name="alias">Private key alias to retrieve</param>
        /// <param name="privateKeyPassphrase">To use to decode the private key</param>
        /// <param name="keyStream">keystore that is to be parsed</param>
        /// <param name="keyStore">Target keystore.</param>
        public void GetPrivateKeyFromPkcs12Keystore(string alias, string privateKeyPassphrase, System.IO.Stream keyStream, Org.BouncyCastle.Pkcs.Pkcs12Store keyStore)
        {
            if (String.IsNullOrEmpty(privateKeyPassphrase))
            {
                throw new ArgumentException("A private key passphrase must be supplied");
            }

            if (String.IsNullOrEmpty(alias))
            {
                throw new ArgumentException("An alias must be supplied");
            }

            if (keyStore == null)
            {
                throw new ArgumentException("A keystore must be supplied");
            }

            
            // GetPrivateKey throws KeyException when the alias has no key entry.
            AsymmetricKeyParameter privateKey = GetPrivateKey(alias, keyStore);
            // This StreamWriter is never disposed here, but SavePrivateKey closes it, which also
            // closes keyStream.
            SavePrivateKey(privateKey, new StreamWriter(keyStream), privateKeyPassphrase);
        }

        /// <summary>
        /// Gets the CA that was used to generate the p12
        /// </summary>
        /// <param name="alias">Private key alias to retrieve</param>
        /// <param name="caStream">keystore that is to be parsed</param>
        /// <param name="keyStore">Target keystore.</param>
        public void GetCaFromPkcs12Keystore(string alias, System.IO.Stream caStream, Org.BouncyCastle.Pkcs.Pkcs12Store keyStore)
        {
            if (keyStore == null)
            {
                throw new ArgumentException("A keystore must be supplied");
            }

            // Disposing the writer also closes caStream.
            using (StreamWriter sw = new StreamWriter(caStream))
            {
                try
                {
                    X509CertificateEntry[] chain = GetCertificateChain(alias, keyStore);

                    // Starts at 1 to skip the end-entity certificate at index 0, so only issuing
                    // CAs are written. A chain of length 1 writes nothing.
                    for (int index = 1; index < chain.Length; index++)
                    {
                        sw.Write(ConvertDerCertToPemCert(chain[index].Certificate.GetEncoded()) + "\r\n");
                    }
                    return;
                }
                catch (CertificateEncodingException e)
                {
                    throw new ZebraCertificateException(
                        "Failed to encode the certificate provided in the p12 file.", e);
                }
                
            }
           
        }

        /// <summary>
        /// Gets the certificate chain for the provided alias.
        /// </summary>
        /// <param name="alias"></param>
        /// <param name="keyStore"></param>
        /// <returns>certificate chain</returns>
        public X509CertificateEntry[] GetCertificateChain(string alias, Org.BouncyCastle.Pkcs.Pkcs12Store keyStore)
        {
            X509CertificateEntry[] chain = null;
            try
            {
                // Any store failure is wrapped as ZebraCertificateException. A null or empty chain
                // gets a separate message naming the alias.
                chain = keyStore.GetCertificateChain(alias);
            }
            catch ( Exception e)
            {
                throw new ZebraCertificateException("The p12 file was not valid.", e);
            }

            if (chain == null || chain.Length == 0)
            {
                throw new ZebraCertificateException(
                    "Error: Could not locate the certificate within the provided PKCS12 file. Make sure the alias used is valid.");
            }
            return chain;
        }

        /// <summary>
        /// Returns the key entry for the alias. Lookup failure and a missing entry both raise
        /// KeyException.
        /// </summary>
        public AsymmetricKeyParameter GetPrivateKey(string alias, Org.BouncyCastle.Pkcs.Pkcs12Store keyStore)
        {
            AsymmetricKeyEntry privateKeyInfo = null;
            try
            {
                privateKeyInfo = keyStore.GetKey(alias);
            }
            catch (Exception e)
            {
                throw new KeyException("Could not recover the private key from the pkcs12 file. Verify that the provided aliases are valid.", e);
            }

            if (privateKeyInfo == null)
            {
                throw new KeyException("Could not recover the private key from the pkcs12 file. Verify that the provided aliases are valid.");
            }

            return privateKeyInfo.Key;
        }

        /// <summary>
        /// Gets the certificate from the supplied PKCS12 stream.
        /// </summary>
        /// <param name="alias">certificate alias to retrieve</param>
        /// <param name="certificateStream">keystore that is to be parsed</param>
        /// <param name="keyStore">Target keystore.</param>
        public void GetCertificateFromPkcs12Keystore(string alias, System.IO.Stream certificateStream, Org.BouncyCastle.Pkcs.Pkcs12Store keyStore)
        {
            X509CertificateEntry[] chain = GetCertificateChain(alias, keyStore);
            using (StreamWriter sw = new StreamWriter(certificateStream))
            {
                try
                {
                    // Index 0 is the end-entity certificate; GetCertificateChain guarantees at
                    // least one entry.
                    sw.Write(ConvertDerCertToPemCert(chain[0].Certificate.GetEncoded()));
                    return;
                }
                catch (Exception e)
                 {
                    throw new ZebraCertificateException(
                        "Failed to encode the certificate provided in the p12 file.", e);
                }
            }
        }

        /// <summary>
        /// Stores the private key in the targetStream, using the supplied password
        /// </summary>
        /// <param name="privateKey">Private key to store</param>
        /// <param name="privateKeyWriter">Target TextWriter</param>
        /// <param name="privatekeyPassphrase">Password to use during encryption (and decryption)</param>
        protected virtual void SavePrivateKey(AsymmetricKeyParameter privateKey, TextWriter privateKeyWriter, string privatekeyPassphrase)
        {
           
            try
            {
                // The seed is extra entropy added to SecureRandom, which is then used for the PBE
                // salt.
                Org.BouncyCastle.Crypto.Prng.ThreadedSeedGenerator seedGenerator = new Org.BouncyCastle.Crypto.Prng.ThreadedSeedGenerator();

	            SecureRandom random = new SecureRandom();
 	            random.SetSeed(seedGenerator.GenerateSeed(20, true));

                // Encrypts as PKCS#8 with PBE SHA-1 RC2-128 under the passphrase, so the PEM type
                // is ENCRYPTED PRIVATE KEY.
                Pkcs8Generator pkcs8Gen = new Pkcs8Generator(privateKey, Pkcs8Generator.PbeSha1_RC2_128);
                pkcs8Gen.SecureRandom = random;
                pkcs8Gen.Password = privatekeyPassphrase.ToCharArray();

                Org.BouncyCastle.Utilities.IO.Pem.PemWriter w = new Org.BouncyCastle.Utilities.IO.Pem.PemWriter(privateKeyWriter);
                w.WriteObject(pkcs8Gen.Generate());
                // Closing the inner writer closes the caller's TextWriter and its stream.
                w.Writer.Close();
            }

            catch (Org.BouncyCastle.Utilities.IO.Pem.PemGenerationException e)
            {
                throw new ZebraCertificateException("Failed to encode the private key.", e);
            }
            catch (IOException)
            {
                throw;
            }
        }


        /// <summary>
        /// Converts a private key from der contents to pem contents.
        /// </summary>
        /// <param name="derContents">the der contents</param>
        /// <returns>Returns the key represented in pem form</returns>
        public string ConvertDerKeyToPemKey(byte[] derContents)
        {
            // This is done here because we have to prepend these
            StringBuilder sb = new StringBuilder();
            sb.Append(PEM_BEGIN_PRIVATE_KEY + "\r\n");
            sb.Append(ConvertDerToPem(derContents));
            sb.Append(PEM_END_PRIVATE_KEY + "\r\n");
            return sb.ToString();
        }

        /// <summary>
        /// Converts a certificate from der contents to pem contents.
        /// </summary>
        /// <param name="derContents">the der contents</param>
        /// <returns>Returns the certificate represented in pem form</returns>
        public string ConvertDerCertToPemCert(byte[] derContents)
        {
            // This is done here because we have to prepend these
            StringBuilder sb = new StringBuilder();
            sb.Append(PEM_BEGIN_CERTIFICATE + "\r\n");
            sb.Append(ConvertDerToPem(derContents));
            sb.Append(PEM_END_CERTIFICATE + "\r\n");
            return sb.ToString();
        }

        /// <summary>
        /// Converts a key or certificate from der contents into pem contents.
        /// </summary>
        /// <param name="derContents">the der contents to convert to pem</param>
        /// <returns>a string representation of the der in pem form</returns>
        private string ConvertDerToPem(byte[] derContents)
        {
            // if der contents are null... throw exception
            if (derContents == null || derContents.Length == 0)
            {
                throw new ZebraCertificateException("The DER contents must be provided");
            }

            byte[] base64EncodedData = Base64.Encode(derContents);
            // 64 is the line length used for PEM bodies.
            return this.AddLineSeparators(64, base64EncodedData);
        }

        /// <summary>
        /// Adds line separators to the provided data.
        /// </summary>
        /// <param name="lineLength">the max length of a line in bytes</param>
        /// <param name="data">the byte array to add the line breaks.</param>
        /// <returns>Returns a string representation with the proper line breaks</returns>
        private string AddLineSeparators(int lineLength, byte[] data)
        {
            string s = System.Text.Encoding.UTF8.GetString(data);

            // This only sizes the StringBuilder. For 130 characters and a two-character newline it
            // reserves 2*2 = 4 extra characters.
            int separatorLength = System.Environment.NewLine.Length * (s.Length / lineLength);

            System.Text.StringBuilder newString = new System.Text.StringBuilder(s.Length + separatorLength);

            int i = 0;

            while (i < s.Length)
            {
                // Full 64-character lines first, then any shorter remainder. For 130 characters
                // that gives 64, 64 and 2. Every line, including the last, ends with
                // Environment.NewLine.
                if (i + lineLength <= s.Length)
                {
                    newString.AppendLine(s.Substring(i, lineLength));
                    i += lineLength;
                }
                else
                {
                    Int32 endLen = s.Length - i;
                    if (endLen <= 0)
                    {
                        break;
                    }

                    newString.AppendLine(s.Substring(i, endLen));
                    break;
                }
            }

            return newString.ToString();
        }

        /// <summary>
        /// Gets the pem formatted key from the supplied filestream, used the supplied password to decode the key.
        /// <param name="pemContents">the pem contents to read</param>
        /// <param name="passKey">the password to read the key files.</param>
        /// </summary>
        public PrivateKeyInfo GetKeyFile(string pemContents, string passKey)
        {
            PrivateKeyInfo privKeyInfo = null;
            PemReader pr = null;
            try
            {
                
             // The PEM text is treated as UTF-8, which covers ASCII PEM.
             using (TextReader tr = new StreamReader(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(pemContents))))
            {
                // get the password finder
                IPasswordFinder pwFinder = new Password(passKey.ToCharArray());

                // wrap up the textreader in pem reader
                pr = new PemReader(tr, pwFinder);
                
                // read the first object
                object firstRead = pr.ReadObject();

                // determine what the read object was and act accordingly
                if (firstRead is RsaPrivateCrtKeyParameters)
                {
                    // we are an unencrypted cert file!
                    privKeyInfo = PrivateKeyInfoFactory.CreatePrivateKeyInfo((AsymmetricKeyParameter)firstRead);
                }
                else if (firstRead is AsymmetricCipherKeyPair)
                {
                    // we have found an encrypted keyfile
                    AsymmetricCipherKeyPair keyPair = firstRead as AsymmetricCipherKeyPair;
                    if (keyPair != null)
                    {
                        privKeyInfo = PrivateKeyInfoFactory.CreatePrivateKeyInfo(keyPair.Private);
                    }
                }
            }               
           }

            catch (Exception)
            {  
            }
            
            finally
            {
                //close our pem reader
                if (pr != null)
                {
                    // Closing the reader again after the using block has already disposed it has
                    // no further effect.
                    pr.Reader.Close();
                }
            }            

            return privKeyInfo;
        }

        /// <summary>
        /// Gets the pem formatted key from the supplied filestream, used the supplied password to decode the key.
        /// <param name="keyStream">the stream containing the key file name</param>
        /// <param name="passKey">the password to read the key files.</param>
        /// </summary>
        public PrivateKeyInfo GetKeyFileFromStream(Stream keyStream, string passKey)
        {   
            try
            {
                // Disposing the reader closes keyStream.
                using (StreamReader sr = new StreamReader(keyStream))
                {

                    return GetKeyFile(sr.ReadToEnd(), passKey);
                }
            }
            catch (IOException)
            {
                return null;
            }
        }

        /// <summary>
        /// Generates a key pair to use to 
        /// </summary>
        /// <returns>A generated AsymmetricCipherKeyPair</returns>
        public AsymmetricCipherKeyPair GetKeyPair()
        {
            // first we need to generate the private and public keys
            IAsymmetricCipherKeyPairGenerator keyPairGenerator = GeneratorUtilities.GetKeyPairGenerator("RSA");
                
            //we need 512 bits or more
            keyPairGenerator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));

            return keyPairGenerator.GenerateKeyPair();
        }

        /// <summary>
        /// Virtual so file creation can be replaced. Non-IO failures such as a bad path format are
        /// rethrown as IOException, so callers catch one type.
        /// </summary>
        protected virtual TextWriter GetWriter(string writerInfo)
        {
            try
            {
                return new StreamWriter(writerInfo);
            }
            catch (IOException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new IOException(e.Message, e);
            }
        }

        protected virtual Stream GetOutputStream(string streamInfo)
        {
            return new System.IO.FileStream(streamInfo, FileMode.Create);
        }

        /// <summary>
        /// Creates a certificate chain with the supplied cert, zebra ca, and root ca
        /// </summary>
        public X509CertificateEntry[] CreateCertChain(string certificateContents)
        {
            X509CertificateEntry[] chain = null;
            // The CA file is read from a path relative to the current working directory, so the
            // result depends on where the process starts.
            using (TextReader tr = new StreamReader(GetZebraCAChain()))
            using (TextReader pemKeysReader = new System.IO.StreamReader(
               new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(
               certificateContents))))
            {
                PemReader caReader = new PemReader(tr);
                PemReader certReader = new PemReader(pemKeysReader);

                // Only the first PEM object is used, and it must be an X.509 certificate or the
                // cast throws.
                X509Certificate userCert = (X509Certificate)certReader.ReadObject();
                // The bundled file must list the intermediate CA first and the root second,
                // matching chain positions 1 and 2.
                X509Certificate certZebraCertificate = ReadObject(caReader);
                X509Certificate certRootCert = ReadObject(caReader);

                certReader.Reader.Dispose();
                caReader.Reader.Dispose();
                chain = new X509CertificateEntry[3];
                chain[0] = new X509CertificateEntry(userCert);
                chain[1] = new X509CertificateEntry(certZebraCertificate);
                chain[2] = new X509CertificateEntry(certRootCert);
            }
            return chain;
        }

        /// <summary>
        /// Returns the next certificate, skipping null reads, or null once the reader has reached
        /// the end of the stream.
        /// </summary>
        private X509Certificate ReadObject(PemReader reader)
        {
            X509Certificate cert = null;
            while (!((StreamReader)reader.Reader).EndOfStream)
            {
                cert = (X509Certificate)reader.ReadObject();
                if (cert != null) return cert;
           }
            return cert;
        } // end ReadObject

        /// <summary>
        /// Creates a P12File
        /// </summary>
        public void CreateP12File(Org.BouncyCastle.Crypto.AsymmetricKeyParameter privateKey, X509CertificateEntry[] chain, string p12FileName,
            string p12Password)
        {
            Pkcs12Store p12Store = new Pkcs12Store();
            // The key is stored under a fixed alias, which callers must use to read it back.
            p12Store.SetKeyEntry(ZEBRA_PKCS12_KEY_ALIAS, new AsymmetricKeyEntry(privateKey),
                chain);

            using (Stream p12Stream = GetOutputStream(p12FileName))
            {
                p12Store.Save(p12Stream, p12Password.ToCharArray(), new SecureRandom());
            }
        }

        /// <summary>
        /// Returns null when .NET cannot parse the text as a certificate, instead of throwing.
        /// </summary>
        public X509CertificateEntry GetCertificate(string pemFileContents)
        {
            X509CertificateEntry cert = null;
            try
            {
                byte[] encodedCert = System.Text.Encoding.UTF8.GetBytes(pemFileContents);

                System.Security.Cryptography.X509Certificates.X509Certificate clrCert =
                    new System.Security.Cryptography.X509Certificates.X509Certificate(encodedCert);

                cert = new X509CertificateEntry(DotNetUtilities.FromX509Certificate(clrCert));
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
            }
            catch (System.ArgumentException)
            {
            }

            return cert;
        }

        /// <summary>
        /// Gets the public zebra CA associated with this app.
        /// </summary>
        /// <returns>ZebraCA.</returns>
        private Stream GetZebraCAChain()
        {
            try
            {
                return new System.IO.FileStream("Certificates/ZebraCAChain.cer", System.IO.FileMode.Open);
            }
            catch (Exception ex)
            {
                // Any open failure becomes an IOException carrying only the message, so the
                // original stack trace is not kept.
                throw new IOException((ex.InnerException ?? ex).Message);
            }
        }
    }
}
