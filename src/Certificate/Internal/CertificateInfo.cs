namespace Zebra.Sdk.Certificate.Internal
{
    /// <summary>
    /// The signing server's response: the request it answers and the signed certificate.
    /// </summary>
    public class CertificateInfo
    {
        public CertificateInfo(UserRequestInfo userRequestInfo, string certificate)
        {
            UserRequestInfo = userRequestInfo;
            Certificate = certificate;
        }

        public UserRequestInfo UserRequestInfo { get; }

        /// <summary>The signed certificate, in PEM.</summary>
        public string Certificate { get; }
    }
}
