using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Utilities.IO.Pem;
using Org.BouncyCastle.X509;
using Zebra.Sdk.Certificate.Internal;

namespace Zebra.Sdk.Certificate
{
    /// <summary>
    /// Reads a certificate file into the parts a printer stores: the client certificate, its private key and
    /// the certificate authority chain.
    /// </summary>
    public static class CertificateParser
    {
        /// <summary>
        /// Parses the file by its contents: PKCS#12 (DER; the key of the alias, or its only key), PKCS#7 or
        /// a certificate (DER or PEM), or PEM blocks of certificates and a private key (encrypted with the
        /// password or not). A certificate that is no certificate authority is the client certificate.
        /// </summary>
        /// <exception cref="ZebraCertificateException">The file cannot be read with this alias and password.</exception>
        public static ZebraCertificateInfo ParseCertificate(Stream certificate, string alias, string password)
        {
            MemoryStream contents = new MemoryStream();
            certificate.CopyTo(contents);
            byte[] bytes = contents.ToArray();
            CertUtilities utilities = new CertUtilities();
            if (bytes.Length == 0 || bytes[0] != 0x30)
            {
                return ParsePem(Encoding.ASCII.GetString(bytes), password, utilities);
            }

            bool pkcs12;
            List<X509Certificate> certificates = null;
            try
            {
                Asn1Sequence sequence = (Asn1Sequence)Asn1Object.FromByteArray(bytes);
                pkcs12 = sequence[0] is DerInteger version && version.Value.IntValue == 3;
                if (!pkcs12)
                {
                    certificates = new X509CertificateParser().ReadCertificates(bytes).Cast<X509Certificate>().ToList();
                }
            }
            catch (Exception e)
            {
                throw new ZebraCertificateException("The file is not a PKCS#12, PKCS#7, certificate or private key file.", e);
            }
            return pkcs12 ? ParsePkcs12(bytes, alias, password, utilities) : FromParts(certificates, null, utilities);
        }

        private static ZebraCertificateInfo ParsePkcs12(byte[] bytes, string alias, string password, CertUtilities utilities)
        {
            Pkcs12Store store;
            try
            {
                store = new Pkcs12Store(new MemoryStream(bytes), (password ?? "").ToCharArray());
            }
            catch (IOException e)
            {
                throw new ZebraCertificateException("The PKCS#12 file cannot be read: its password is wrong or missing.", e);
            }
            if (alias == null)
            {
                List<string> keys = store.Aliases.Cast<string>().Where(store.IsKeyEntry).ToList();
                if (keys.Count > 1)
                {
                    throw new ZebraCertificateException("The PKCS#12 file holds several keys (" + string.Join(", ", keys.OrderBy(k => k)) + "): choose one with its alias.");
                }
                alias = keys.FirstOrDefault();
            }

            // Each step writes its PEM into the stream and closes it; a closed MemoryStream still gives its bytes.
            MemoryStream clientCertificate = new MemoryStream(), privateKey = new MemoryStream(), caChain = new MemoryStream();
            utilities.GetCertificateFromPkcs12Keystore(alias, clientCertificate, store);
            utilities.GetPrivateKeyFromPkcs12Keystore(alias, password, privateKey, store);
            utilities.GetCaFromPkcs12Keystore(alias, caChain, store);
            return new ZebraCertificateInfo(Text(clientCertificate), Text(privateKey), Text(caChain));
        }

        /// <summary>
        /// PEM blocks: certificates (CERTIFICATE, PKCS7) and a private key, kept as the file has it once the
        /// password has opened it.
        /// </summary>
        private static ZebraCertificateInfo ParsePem(string text, string password, CertUtilities utilities)
        {
            List<X509Certificate> certificates = new List<X509Certificate>();
            string privateKey = null;
            PemReader reader = new PemReader(new StringReader(text));
            for (PemObject block = reader.ReadPemObject(); block != null; block = reader.ReadPemObject())
            {
                if (block.Type.EndsWith("PRIVATE KEY"))
                {
                    StringWriter key = new StringWriter();
                    new PemWriter(key).WriteObject(block);
                    if (utilities.GetKeyFile(key.ToString(), password ?? "") == null)
                    {
                        throw new ZebraCertificateException("The private key cannot be read: its password is wrong or missing.");
                    }
                    privateKey = key.ToString();
                }
                else if (block.Type == "CERTIFICATE" || block.Type == "PKCS7")
                {
                    certificates.AddRange(new X509CertificateParser().ReadCertificates(block.Content).Cast<X509Certificate>());
                }
            }
            return FromParts(certificates, privateKey, utilities);
        }

        /// <summary>
        /// Orders the certificates from the client certificate to the root; the first is the client certificate
        /// unless it is a certificate authority (or self-signed).
        /// </summary>
        private static ZebraCertificateInfo FromParts(List<X509Certificate> certificates, string privateKey, CertUtilities utilities)
        {
            if (certificates.Count == 0 && privateKey == null)
            {
                throw new ZebraCertificateException("The file holds no certificate or private key.");
            }
            List<X509Certificate> chain = LeafFirst(certificates);
            string clientCertificate = null;
            if (chain.Count > 0 && chain[0].GetBasicConstraints() < 0 && !chain[0].IssuerDN.Equivalent(chain[0].SubjectDN))
            {
                clientCertificate = utilities.ConvertDerCertToPemCert(chain[0].GetEncoded());
                chain.RemoveAt(0);
            }
            string caChain = string.Concat(chain.Select(c => utilities.ConvertDerCertToPemCert(c.GetEncoded()) + "\r\n"));
            return new ZebraCertificateInfo(clientCertificate, privateKey, caChain.Length > 0 ? caChain : null);
        }

        /// <summary>
        /// Each chain starts at a certificate that issued none of the others and follows the issuers.
        /// </summary>
        private static List<X509Certificate> LeafFirst(List<X509Certificate> certificates)
        {
            List<X509Certificate> left = new List<X509Certificate>(certificates), ordered = new List<X509Certificate>();
            while (left.Count > 0)
            {
                X509Certificate next = left.FirstOrDefault(c => !left.Any(o => o != c && o.IssuerDN.Equivalent(c.SubjectDN))) ?? left[0];
                while (next != null)
                {
                    ordered.Add(next);
                    left.Remove(next);
                    X509Certificate issued = next;
                    next = left.FirstOrDefault(o => issued.IssuerDN.Equivalent(o.SubjectDN));
                }
            }
            return ordered;
        }

        private static string Text(MemoryStream stream)
        {
            string text = Encoding.UTF8.GetString(stream.ToArray());
            return text.Length > 0 ? text : null;
        }
    }
}
