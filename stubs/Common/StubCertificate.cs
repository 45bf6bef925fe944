// Part of the stand-ins in stubs/: the self-signed certificate (CN=localhost, 127.0.0.1) the https
// stand-ins serve with. It is written as PEM to the given path (key beside it, ".key"), so a run can
// trust it with SSL_CERT_FILE=<path>; an existing pair is reused, so several stand-ins share one.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Stubs;

public static class StubCertificate
{
    public static X509Certificate2 LoadOrCreate(string pemPath)
    {
        string keyPath = pemPath + ".key";
        if (!File.Exists(pemPath) || !File.Exists(keyPath))
        {
            using var rsa = RSA.Create(2048);
            var request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var san = new SubjectAlternativeNameBuilder();
            san.AddDnsName("localhost");
            san.AddIpAddress(IPAddress.Loopback);
            request.CertificateExtensions.Add(san.Build());
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            using var cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5));
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(pemPath))!);
            File.WriteAllText(keyPath + ".tmp", rsa.ExportPkcs8PrivateKeyPem());
            File.WriteAllText(pemPath + ".tmp", cert.ExportCertificatePem());
            File.Move(keyPath + ".tmp", keyPath, true);
            File.Move(pemPath + ".tmp", pemPath, true);
        }
        return X509Certificate2.CreateFromPemFile(pemPath, keyPath);
    }
}
