/*
 * Declares the certificate operations over BouncyCastle types: taking a client certificate,
 * private key and CA chain out of a PKCS#12 store into streams, converting DER to PEM, reading PEM
 * keys and certificates, and building a PKCS#12 file from a key and chain.
 */
using System.IO;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Pkcs;

namespace Zebra.Sdk.Certificate.Internal
{
    /// <summary>
    /// The PKCS#12, PEM and DER steps of <see cref="CertUtilities"/>.
    /// </summary>
    public interface CertUtilitiesI
    {
        void Save(CertificateInfo signingServerResponseData, AsymmetricCipherKeyPair keyPair, string tomcatConfigurationDirectory,
            string p12Passphrase, string privatekeyPassphrase, int serverPort, string dbUrl, string dbUsername, string dbPassword);

        /// <summary>
        /// CertificateParser passes a fresh MemoryStream to the CertUtilities method of this name
        /// and reads what was written to it back as the private key text.
        /// </summary>
        void GetPrivateKeyFromPkcs12Keystore(string alias, string privateKeyPassphrase, Stream keyStream, Pkcs12Store keyStore);

        void GetCaFromPkcs12Keystore(string alias, Stream caStream, Pkcs12Store keyStore);

        X509CertificateEntry[] GetCertificateChain(string alias, Pkcs12Store keyStore);

        AsymmetricKeyParameter GetPrivateKey(string alias, Pkcs12Store keyStore);

        void GetCertificateFromPkcs12Keystore(string alias, Stream certificateStream, Pkcs12Store keyStore);

        string ConvertDerKeyToPemKey(byte[] derContents);

        string ConvertDerCertToPemCert(byte[] derContents);

        /// <summary>
        /// CertificateParser treats a null result as a wrong or missing password.
        /// </summary>
        PrivateKeyInfo GetKeyFile(string pemContents, string passKey);

        PrivateKeyInfo GetKeyFileFromStream(Stream keyStream, string passKey);

        AsymmetricCipherKeyPair GetKeyPair();

        X509CertificateEntry[] CreateCertChain(string certificateContents);

        void CreateP12File(AsymmetricKeyParameter privateKey, X509CertificateEntry[] chain, string p12FileName, string p12Password);

        X509CertificateEntry GetCertificate(string pemFileContents);
    }
}
