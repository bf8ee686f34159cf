/*
 * Tests certificate handling in two ways: through the "certificate" command run against the
 * printer of StandInFixture, and by calling CertificateParser directly. It builds RSA keys and a
 * chain of Root, Intermediate and Client, plus Other issued by Root, and writes them as PKCS#12,
 * PKCS#7, DER and PEM files. The keys and certificates are static, so they are made once and
 * shared by all tests. Each test instance gets its own temporary folder holding client.p12, made
 * in the constructor and deleted with its contents in Dispose. Results are checked by parsing the
 * output back into certificates and keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using Xunit;
using Zebra.Sdk.Certificate;

namespace PrinterCli.Tests
{
    public class CertificateTests : IClassFixture<StandInFixture>, IDisposable
    {
        private static readonly SecureRandom Random = new SecureRandom();
        private static readonly AsymmetricCipherKeyPair RootKey = NewKey(), CaKey = NewKey(), ClientKey = NewKey(), OtherKey = NewKey();
        /// <summary>
        /// Root is self-signed with RootKey, Intermediate and Other are signed by RootKey, and
        /// Client by CaKey. So Client's chain is Client, Intermediate, Root, and Other's is Other,
        /// Root.
        /// </summary>
        private static readonly X509Certificate Root = Issue("Root", RootKey, "Root", RootKey, true);
        private static readonly X509Certificate Intermediate = Issue("Intermediate", CaKey, "Root", RootKey, true);
        private static readonly X509Certificate Client = Issue("Client", ClientKey, "Intermediate", CaKey, false);
        private static readonly X509Certificate Other = Issue("Other", OtherKey, "Root", RootKey, false);

        private readonly StandInFixture fixture;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "CertificateTests-" + Guid.NewGuid().ToString("N"));

        public CertificateTests(StandInFixture fixture)
        {
            this.fixture = fixture;
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "client.p12"), Make("p12"));
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private static AsymmetricCipherKeyPair NewKey()
        {
            RsaKeyPairGenerator generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(Random, 1024));
            return generator.GenerateKeyPair();
        }

        private static X509Certificate Issue(string subject, AsymmetricCipherKeyPair key, string issuer, AsymmetricCipherKeyPair issuerKey, bool ca)
        {
            X509V3CertificateGenerator generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(BigInteger.ValueOf(Random.Next(1, int.MaxValue)));
            generator.SetSubjectDN(new X509Name("CN=" + subject));
            generator.SetIssuerDN(new X509Name("CN=" + issuer));
            // Validity runs from a day before to a day after the moment the class is initialised,
            // so the certificates are valid while the tests run.
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddDays(1));
            generator.SetPublicKey(key.Public);
            // Basic constraints are marked critical and carry the ca flag, which marks Root and
            // Intermediate as CAs and Client and Other as not.
            generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(ca));
            // The certificate is signed with the issuer's private key, while the issuer itself is
            // only named; passing the same key pair twice makes a self-signed root.
            return generator.Generate(new Asn1SignatureFactory("SHA256WithRSA", issuerKey.Private));
        }

        /// <summary>A PKCS#12 file with the password "secret": each alias holds its key and chain.</summary>
        private static byte[] Pkcs12(params (string alias, AsymmetricCipherKeyPair key, X509Certificate[] chain)[] entries)
        {
            Pkcs12Store store = new Pkcs12StoreBuilder().Build();
            foreach (var entry in entries)
            {
                // Each alias gets its private key and its chain in the order given, leaf first.
                store.SetKeyEntry(entry.alias, new AsymmetricKeyEntry(entry.key.Private), entry.chain.Select(c => new X509CertificateEntry(c)).ToArray());
            }
            MemoryStream file = new MemoryStream();
            store.Save(file, "secret".ToCharArray(), Random);
            return file.ToArray();
        }

        private static string Pem(object thing, string password = null)
        {
            StringWriter text = new StringWriter();
            PemWriter writer = new PemWriter(text);
            if (password == null)
            {
                writer.WriteObject(thing);
            }
            else
            {
                // With a password the key is written as encrypted PEM under AES-128-CBC; without
                // one it is written plain.
                writer.WriteObject(thing, "AES-128-CBC", password.ToCharArray(), Random);
            }
            return text.ToString();
        }

        /// <summary>The test files by kind, all with the password "secret" where one applies.</summary>
        private static byte[] Make(string kind)
        {
            switch (kind)
            {
                case "p12": return Pkcs12(("client", ClientKey, new[] { Client, Intermediate, Root }));
                case "two aliases": return Pkcs12(("client", ClientKey, new[] { Client, Intermediate, Root }), ("other", OtherKey, new[] { Other, Root }));
                case "p7b":
                    CmsSignedDataGenerator generator = new CmsSignedDataGenerator();
                    // The PKCS#7 and PEM files list the certificates out of chain order (Root,
                    // Client, Intermediate), while the tests expect the CA chain as Intermediate
                    // then Root.
                    generator.AddCertificates(X509StoreFactory.Create("Certificate/Collection", new X509CollectionStoreParameters(new[] { Root, Client, Intermediate })));
                    return generator.Generate(new CmsProcessableByteArray(new byte[0]), false).GetEncoded();
                // DER holds the client certificate alone, so no CA chain can come from it.
                case "der": return Client.GetEncoded();
                case "pem": return Encoding.ASCII.GetBytes(Pem(Root) + Pem(Client) + Pem(Intermediate));
                case "plain key": return Encoding.ASCII.GetBytes(Pem(ClientKey.Private));
                // Any kind not listed above, such as "encrypted key", gives the client key
                // encrypted with "secret".
                default: return Encoding.ASCII.GetBytes(Pem(ClientKey.Private, "secret"));
            }
        }

        private static ZebraCertificateInfo Parse(string kind, string alias = null, string password = "secret")
        {
            return CertificateParser.ParseCertificate(new MemoryStream(Make(kind)), alias, password);
        }

        private static IEnumerable<X509Certificate> Certificates(string pem)
        {
            // A null PEM string gives an empty sequence, so a missing part compares equal to an
            // empty array.
            return pem == null ? new X509Certificate[0] : new X509CertificateParser().ReadCertificates(Encoding.ASCII.GetBytes(pem)).Cast<X509Certificate>();
        }

        private static AsymmetricKeyParameter Key(string pem)
        {
            object key = new PemReader(new StringReader(pem), new PasswordFinder()).ReadObject();
            // PemReader returns a key pair for an "RSA PRIVATE KEY" block and a key parameter
            // alone for a "PRIVATE KEY" block; both are reduced to the private key.
            return key is AsymmetricCipherKeyPair pair ? pair.Private : (AsymmetricKeyParameter)key;
        }

        private class PasswordFinder : IPasswordFinder
        {
            public char[] GetPassword()
            {
                return "secret".ToCharArray();
            }
        }

        [Fact]
        public void CertificateJobStoresTheFilesAndThePasswordOnThePrinterAndWritesThemToAFile()
        {
            string output = Path.Combine(folder, "out.zpl");
            // The command must store the client certificate, its CA chain, the key and the key
            // password on the printer at fixture.Address, and also write the same job to the
            // output file.
            ConsoleCapture run = ConsoleCapture.Run("certificate", "-c", Path.Combine(folder, "client.p12"), "-k", "secret", "-p", fixture.Address, "-f", output);
            Assert.Equal(0, run.ExitCode);
            // The setting may land after the command exits, so it is polled up to 100 times at 20
            // ms, two seconds in all, before it is asserted.
            for (int i = 0; i < 100 && fixture.Printer.Settings["wlan.private_key_password"] != "secret"; i++)
            {
                Thread.Sleep(20);
            }
            Assert.Equal("secret", fixture.Printer.Settings["wlan.private_key_password"]);
            // CLIENT.NRD must hold only the client certificate, CLIENTKEY.NRD the client key, and
            // CACERT.NRD the chain from the issuer up, Intermediate then Root.
            Assert.Equal(new[] { Client }, Certificates(File.ReadAllText(fixture.Printer.FilePath("E:CLIENT.NRD"))));
            Assert.Equal(ClientKey.Private, Key(File.ReadAllText(fixture.Printer.FilePath("E:CLIENTKEY.NRD"))));
            Assert.Equal(new[] { Intermediate, Root }, Certificates(File.ReadAllText(fixture.Printer.FilePath("E:CACERT.NRD"))));

            // The output file holds the same three files as CISDF downloads, then the password setting.
            string written = File.ReadAllText(output);
            // Each download header is "! CISDF", the file name, the size and one more line, each
            // ended by CRLF; the size then gives the length of the body that follows.
            MatchCollection files = Regex.Matches(written, "! CISDF\r\n(.*)\r\n(\\d+)\r\n.*\r\n");
            Assert.Equal(new[] { "E:CLIENT.NRD", "E:CACERT.NRD", "E:CLIENTKEY.NRD" }, files.Cast<Match>().Select(m => m.Groups[1].Value));
            foreach (Match file in files)
            {
                // The size is used as a character count, which matches the byte count for the
                // ASCII PEM text stored here.
                string body = written.Substring(file.Index + file.Length, int.Parse(file.Groups[2].Value));
                Assert.Equal(File.ReadAllText(fixture.Printer.FilePath(file.Groups[1].Value)), body);
            }
            Assert.EndsWith("\r\n! U1 setvar \"wlan.private_key_password\" \"secret\"\r\n", written);
        }

        [Theory]
        [InlineData("missing.p12", "The provided certificate file ({0}) cannot be found.")]
        [InlineData("client.p12", "The output file ({1}) already exists.")]
        public void AMissingCertificateFileAndAnExistingOutputFileAreRefused(string name, string message)
        {
            // The output exists beforehand in both cases. With missing.p12 the certificate message
            // comes first, and with client.p12 the output is refused; either way the old file is
            // left untouched. No -p is given, so no printer is involved.
            string certificate = Path.Combine(folder, name), output = Path.Combine(folder, "old.zpl");
            File.WriteAllText(output, "old");
            ConsoleCapture run = ConsoleCapture.Run("certificate", "-c", certificate, "-k", "secret", "-f", output);
            Assert.Equal(1, run.ExitCode);
            Assert.Equal(string.Format(message, certificate, output), run.Error.Trim());
            Assert.Equal("old", File.ReadAllText(output));
        }

        [Theory]
        [InlineData("p12", true, true, 2)]
        [InlineData("p7b", true, false, 2)]
        [InlineData("pem", true, false, 2)]
        [InlineData("der", true, false, 0)]
        [InlineData("plain key", false, true, 0)]
        [InlineData("encrypted key", false, true, 0)]
        public void EachFileKindGivesItsPartsWithTheCaChainFromTheIssuerUp(string kind, bool client, bool key, int cas)
        {
            // Each row gives the parts a file kind must yield. PKCS#12 has the client, the key and
            // both CAs; PKCS#7 and PEM have the client and both CAs but no key. DER has only the
            // client, and the key files only the key. Take(cas) cuts the expected chain to nothing
            // where there are no CAs.
            ZebraCertificateInfo info = Parse(kind);
            Assert.Equal(client ? new[] { Client } : new X509Certificate[0], Certificates(info.ClientCertificate));
            Assert.Equal(key ? ClientKey.Private : null, info.PrivateKey == null ? null : Key(info.PrivateKey));
            Assert.Equal(new[] { Intermediate, Root }.Take(cas), Certificates(info.GetCaChain()));
        }

        [Theory]
        [InlineData("client", "Client")]
        [InlineData("OTHER", "Other")]
        public void TheAliasChoosesTheKeyOfAPkcs12File(string alias, string subject)
        {
            // The alias is matched without regard to case, since "OTHER" picks the entry stored as
            // "other".
            ZebraCertificateInfo info = Parse("two aliases", alias);
            Assert.Equal("CN=" + subject, Certificates(info.ClientCertificate).Single().SubjectDN.ToString());
            Assert.Equal(subject == "Client" ? ClientKey.Private : OtherKey.Private, Key(info.PrivateKey));
        }

        [Theory]
        [InlineData("two aliases", null, "secret", "The PKCS#12 file holds several keys (client, other): choose one with its alias.")]
        [InlineData("two aliases", "nobody", "secret", "Error: Could not locate the certificate within the provided PKCS12 file. Make sure the alias used is valid.")]
        [InlineData("p12", null, "wrong", "The PKCS#12 file cannot be read: its password is wrong or missing.")]
        [InlineData("p12", null, null, "The PKCS#12 file cannot be read: its password is wrong or missing.")]
        [InlineData("encrypted key", null, "wrong", "The private key cannot be read: its password is wrong or missing.")]
        [InlineData("encrypted key", null, null, "The private key cannot be read: its password is wrong or missing.")]
        public void AMissingAliasOrAWrongPasswordIsRefused(string kind, string alias, string password, string message)
        {
            // A PKCS#12 file holding several keys needs an alias. A wrong or missing password
            // gives the same message within each kind of file, PKCS#12 or encrypted key.
            Assert.Equal(message, Assert.Throws<ZebraCertificateException>(() => Parse(kind, alias, password)).Message);
        }
    }
}
