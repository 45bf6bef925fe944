/*
 * Supplies the server certificate. GetCertificate first looks in the current user's personal store
 * for a certificate that is valid now and whose subject matches the distinguished name set in the
 * constructor. If none is found, it generates a new RSA 2048 key and has a request signed by an
 * issuer certificate loaded from an embedded PKCS#12 resource. It then re-imports the result with
 * a persisted private key and adds it to the store, so later calls find it there. The x509 field
 * holds the latest result and is what _LogCertificateInfo reads, so logging works only after
 * GetCertificate has set it.
 */
namespace WSIG.Controllers
{
  using global::System;
  using Serilog;
  using global::System.IO;
  using global::System.Reflection;
  using global::System.Security.Cryptography;
  using global::System.Security.Cryptography.X509Certificates;
  using global::System.Text;

  internal class Certificate
  {
    /// <summary>
    /// Last certificate found or created; null until GetCertificate runs, and replaced on every
    /// call.
    /// </summary>
    X509Certificate2 x509;
    X500DistinguishedName distinguishedName;
    ILogger logger;

    public Certificate(ILogger _logger)
    {
      x509 = null;
      logger = _logger;
      distinguishedName = new X500DistinguishedName("CN=LorleVel privoLio WSIG service");
    }

    public X509Certificate2 GetCertificate()
    {
      SubjectAlternativeNameBuilder subjectAlternativeNameBuilder = new SubjectAlternativeNameBuilder();
      subjectAlternativeNameBuilder.AddIpAddress(System.Net.IPAddress.Any);
      subjectAlternativeNameBuilder.AddDnsName("localhost");
      subjectAlternativeNameBuilder.AddDnsName(Environment.MachineName);

      // A store hit skips generation entirely, so the subject alternative names built above only
      // reach a newly created certificate.
      x509 = _GetCertificateFromStore();

      if (x509 == null)
      {
        Log.Logger.Information("Self signed certificate {0} not found in store", distinguishedName.Name);

        using (RSA RSA = RSA.Create(2048))
        {
          // we create a self signed certificate by using a X509 certificate request and the distinguished name defined a priory
          Log.Logger.Information("Creating Self signed certificate {0}", distinguishedName.Name);
          CertificateRequest request = new CertificateRequest(distinguishedName, RSA, HashAlgorithmName.SHA512, RSASignaturePadding.Pkcs1);

          // define certificate extensions
          request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DataEncipherment | X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.DigitalSignature, false));
          // Extended key usage is the standard TLS server authentication OID, marked non-critical.
          request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection() { new Oid("1.3.6.1.5.5.7.3.1") }, false));

          // subject alternative names
          request.CertificateExtensions.Add(subjectAlternativeNameBuilder.Build());

          // load our valid Certificate Autority from assembly resources
          Assembly _assembly = Assembly.GetEntryAssembly();
          Stream _stream = _assembly.GetManifestResourceStream("WSIG.certificate.wsig-server.pkcs12");
          using (var certificateAssetRAW = new BinaryReader(_stream))
          {
            // The issuer must carry its private key, because request.Create signs with it; the
            // password unlocks the PKCS#12 data.
            X509Certificate2 certificate = new X509Certificate2(certificateAssetRAW.ReadBytes((int)_stream.Length), "<certificate-resource-password>") ;
            DateTime expiryDate;
            // The issuer's expiry string is in local time. If it cannot be parsed, the new
            // certificate instead runs 3650 days from now. CertificateRequest.Create rejects an
            // end date later than the issuer's NotAfter.
            if (!DateTime.TryParse(certificate.GetExpirationDateString(), out expiryDate))
            {
              expiryDate = DateTime.UtcNow.AddDays(3650);
            }
            // Validity starts one day back, so the certificate is already valid when checked. The
            // serial number is the UTF-8 bytes of a fixed string. CopyWithPrivateKey attaches the
            // RSA key, which is disposed when the enclosing using block ends.
            X509Certificate2 result = request.Create(certificate, new DateTimeOffset(DateTime.UtcNow.AddDays(-1)), new DateTimeOffset(expiryDate), Encoding.UTF8.GetBytes("EHTest")).CopyWithPrivateKey(RSA);
            if (OperatingSystem.IsWindows()) result.FriendlyName = distinguishedName.Name; // ensure the certificate friendlyname is set as distinguishedname. Not really required, but simplifies search in the store

            // we have to export and import the certificate after creation, otherwise the private key of the certificate (and thus our certificate) will later on be ephemeral and stay in memory 
            // the SSL framework will complain later that the key for your cert was ephemeral and therefore not useful....
            x509 = new X509Certificate2(result.Export(X509ContentType.Pfx, "<pfx-export-password>"), "<pfx-export-password>", X509KeyStorageFlags.MachineKeySet);
            _LogCertificateInfo();
            Log.Logger.Information("Self signed certificate {0} created successfully. Adding certificate to store.", distinguishedName.Name);

            // The parameterless store is the current user's personal store, the same one
            // _GetCertificateFromStore searches, so the next call finds this certificate.
            X509Store x509Store = new X509Store();
            x509Store.Open(OpenFlags.MaxAllowed);
            x509Store.Add(x509);
            x509Store.Close();
          }
        }
      }

      return x509;
    }


    X509Certificate2 _GetCertificateFromStore()
    {
      // default is user
      X509Store x509Store = new X509Store(StoreLocation.CurrentUser);
      try
      {
        x509Store.Open(OpenFlags.ReadOnly);
        
        X509Certificate2Collection _x509Certificate2Collection = x509Store.Certificates;
        // Time validity is filtered first, so an expired certificate with the right subject is
        // ignored and GetCertificate creates a new one.
        X509Certificate2Collection findX509Certificate2Collection = _x509Certificate2Collection.Find(X509FindType.FindByTimeValid, DateTime.Now, false);
        // Exact subject match with validOnly false, so no chain check is made and a certificate
        // signed by a non-trusted issuer still qualifies.
        X509Certificate2Collection selectedX509Certificate2Collection = findX509Certificate2Collection.Find(X509FindType.FindBySubjectDistinguishedName, distinguishedName.Name, false);

        if (selectedX509Certificate2Collection.Count == 0)
        {
          return null;
        }
        else
        {
          Log.Logger.Information("Self signed certificate {0} found in store", distinguishedName.Name);
        }

        // When several certificates match, the first in store order is returned.
        return selectedX509Certificate2Collection[0];
      }
      finally
      {
        x509Store.Close();
      }
    }

    public void _LogCertificateInfo()
    {
      logger.Information("Subject: {0}", x509.Subject);
      logger.Information("Issuer: {0}", x509.Issuer);
      logger.Information("Version: {0}", x509.Version);
      logger.Information("Valid Date: {0}", x509.NotBefore);
      logger.Information("Expiry Date: {0}", x509.NotAfter);
      logger.Information("Thumbprint: {0}", x509.Thumbprint);
      logger.Information("Serial Number: {0}", x509.SerialNumber);
      // This logs the public key algorithm's friendly name, not the certificate's FriendlyName
      // property.
      logger.Information("Friendly Name: {0}", x509.PublicKey.Oid.FriendlyName);
      logger.Information("Public Key Format: {0}", x509.PublicKey.EncodedKeyValue.Format(true));
      logger.Information("Raw Data Length: {0}", x509.RawData.Length);
      logger.Information("Certificate to string: {0}", x509.ToString(true));
    }
  }
}
