using System.IO;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.X509;

namespace Zebra.Sdk.Certificate.Internal
{
    /// <summary>
    /// The certificate name and PEM writing steps of <see cref="CertificateHelper"/>.
    /// </summary>
    public interface CertificateHelperI
    {
        string GetCommonNameHelper(X509Certificate x509Certificate);

        void PemWriterHelper(X509Certificate thisCert, StringWriter strWriter);

        void PemWriterHelper(PrivateKeyInfo privateKey, StringWriter strWriter);
    }
}
