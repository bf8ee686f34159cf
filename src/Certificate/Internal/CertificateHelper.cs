using System.IO;

using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.OpenSsl;

namespace Zebra.Sdk.Certificate.Internal
{
    /// <summary>
    /// This class contains a set of logic used to make other classes more easily testable.
    /// </summary>
    class CertificateHelper : CertificateHelperI
    {
        /// <summary>
        /// Returns the simple name of the certificate by converting it to a .NET X509Certificate2,
        /// which does the name lookup.
        /// </summary>
        public string GetCommonNameHelper(Org.BouncyCastle.X509.X509Certificate x509Certificate)
        {

            // Convert from Bouncy Castle certificate to .NET certificate
            System.Security.Cryptography.X509Certificates.X509Certificate2 tempCert =
                new System.Security.Cryptography.X509Certificates.X509Certificate2(
               Org.BouncyCastle.Security.DotNetUtilities.ToX509Certificate(x509Certificate));

            // Get the simple name
            return tempCert.GetNameInfo(
                System.Security.Cryptography.X509Certificates.X509NameType.SimpleName, false);
        }

        /// <summary>
        /// Closing the PemWriter's writer also closes strWriter; its text can still be read with
        /// ToString afterwards.
        /// </summary>
        public void PemWriterHelper(Org.BouncyCastle.X509.X509Certificate thisCert, StringWriter strWriter)
        {
          
                PemWriter w = new PemWriter(strWriter);
                w.WriteObject(thisCert);
                w.Writer.Close();
           
            }

        /// <summary>
        /// The PKCS#8 info is turned back into its key, so the PEM type follows the key algorithm
        /// (for example RSA PRIVATE KEY) rather than a generic private key.
        /// </summary>
        public void PemWriterHelper(Org.BouncyCastle.Asn1.Pkcs.PrivateKeyInfo privateKey,  StringWriter strWriter)
        {
           
                PemWriter w = new PemWriter(strWriter);
                w.WriteObject(PrivateKeyFactory.CreateKey(privateKey));
                w.Writer.Close();
            
            
        }
        
    }

}
