using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace privoLio.AIIntegration.Service
{
    /// <summary>
    /// The service's https certificate: self-signed, subject and issuer CN=localhost, which is what
    /// the status app accepts.
    /// </summary>
    public class Cert
    {
        public X509Certificate2 GetLocalhostCertificate()
        {
            using RSA rsa = RSA.Create(2048);
            var request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var san = new SubjectAlternativeNameBuilder();
            san.AddDnsName("localhost");
            san.AddDnsName(Environment.MachineName);
            request.CertificateExtensions.Add(san.Build());
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));

            using X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(10));
            // Exported and loaded again so the private key is not ephemeral, which TLS on Windows refuses.
            return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
        }
    }
}
