namespace Zebra.Sdk.Certificate
{
    /// <summary>
    /// The parts of a certificate file, in PEM, and the names of the printer files they are stored under.
    /// </summary>
    public class ZebraCertificateInfo
    {
        /// <summary>The printer file of the client certificate.</summary>
        public static readonly string CLIENT_CERT_NRD_PRINTER_FILE_NAME = "E:CLIENT.NRD";

        /// <summary>The printer file of the client's private key.</summary>
        public static readonly string CLIENT_PRIVATE_KEY_NRD_PRINTER_FILE_NAME = "E:CLIENTKEY.NRD";

        /// <summary>The printer file of the certificate authority chain.</summary>
        public static readonly string CA_CERT_NRD_PRINTER_FILE_NAME = "E:CACERT.NRD";

        private readonly string caChain;

        internal ZebraCertificateInfo(string clientCertificate, string privateKey, string caChain)
        {
            ClientCertificate = clientCertificate;
            PrivateKey = privateKey;
            this.caChain = caChain;
        }

        /// <summary>The client certificate in PEM, or null when the file has none.</summary>
        public string ClientCertificate { get; }

        /// <summary>The private key in PEM, or null when the file has none.</summary>
        public string PrivateKey { get; }

        /// <summary>
        /// The certificate authority certificates in PEM, the issuer of the client certificate first, or null
        /// when the file has none.
        /// </summary>
        public string GetCaChain()
        {
            return caChain;
        }
    }
}
