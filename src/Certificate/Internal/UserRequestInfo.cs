namespace Zebra.Sdk.Certificate.Internal
{
    /// <summary>
    /// The user's request to the signing server: the common name and the certificate signing request.
    /// </summary>
    public class UserRequestInfo
    {
        public UserRequestInfo(string commonName, string csr)
        {
            CommonName = commonName;
            Csr = csr;
        }

        public string CommonName { get; }

        /// <summary>The certificate signing request, in PEM.</summary>
        public string Csr { get; }
    }
}
