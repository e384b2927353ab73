/*
 * Creates, stores, loads and removes X.509 certificates: a self-signed ECDSA P-384 root, and
 * end-entity certificates with ECDSA or RSA keys that the root signs. Keys come from the ECDsa and
 * RSA helpers, which create persisted machine keys, and each builder attaches the new private key
 * to the signed result. Every store operation uses LocalMachine. Export picks Root for self-issued
 * certificates and My otherwise, while Import and the string-based RemoveFromStore accept only a
 * single valid match, retrying by distinguished name when searching by subject name. Export and
 * removal log failures as warnings instead of throwing, but Import lets store exceptions reach the
 * caller.
 */
using Valvivio.Cryptography.KeyEstablishment;
using System;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Valvivio.Cryptography.Certificates
{
    public static class X509Certificate
    {
        /// <summary>
        /// Returns the root already in the LocalMachine Root store when exactly one matches.
        /// Otherwise it builds a new one and does not store it, so Export must run before a later
        /// call can find it. Until then, each call creates another root and another persisted key.
        /// </summary>
        public static X509Certificate2 CreateRootCertificate()
        {
            string subjectName = "CN=renrara .Net Root CA, OU=MGS, O=renrara, L=Lakeview, S=ON, C=CA";
            // Null means either no match or several matches, so an ambiguous store also leads to a
            // new root.
            X509Certificate2 certificate = X509Certificate.Import(subjectName, StoreName.Root);
            if(certificate != null)
            {
                return certificate;
            }

            // CA usage makes the CNG key signing-only, which is all a root needs to sign
            // certificates and CRLs. The value 384 selects curve P-384.
            ECDsaCng cng = KeyEstablishment.ECDsa.CreateKeyPair(KeyEstablishment.ECDsa.KeyUsage.CertifiateAuthority, 384);
            CertificateRequest request = new CertificateRequest(subjectName, cng, HashAlgorithmName.SHA256);
            // Marks a CA with no path-length limit; the 0 is ignored because the second argument
            // is false. The extension is critical.
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.CrlSign | X509KeyUsageFlags.KeyCertSign, false));
            // The self-signed result is valid for 100 years from now and carries its private key,
            // so it can be passed straight to the end-entity builders as the issuer.
            return request.CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddYears(100));
        }

        /// <summary>
        /// Issues a two-year ECDSA P-384 non-CA certificate signed by caCertificate, which must
        /// hold its private key and whose validity must cover the new two-year window.
        /// </summary>
        public static X509Certificate2 CreateEndEntityCertificate(X509Certificate2 caCertificate, string subjectName)
        {
            // Unknown usage gives a key allowed for all CNG usages, unlike the signing-only root
            // key.
            ECDsaCng cng = KeyEstablishment.ECDsa.CreateKeyPair(KeyEstablishment.ECDsa.KeyUsage.Unknown, 384);
            CertificateRequest request = new CertificateRequest(subjectName, cng, HashAlgorithmName.SHA256);
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
            request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.DigitalSignature, false));
            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
            byte[] serialNumber = new byte[20];
            rng.GetBytes(serialNumber);
            // A serial number is a DER INTEGER, so clearing the top bit of the first byte keeps
            // the 20-byte value positive; for example, a first byte of 0xC3 becomes 0x43.
            serialNumber[0] &= 127;
            // This overload takes both the issuer name and the signing key from caCertificate.
            X509Certificate2 certificate = request.Create(caCertificate, DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddYears(2), serialNumber);
            // The signed certificate holds only the public key. CopyWithPrivateKey returns a new
            // instance bound to the generated key.
            return certificate.CopyWithPrivateKey(cng);
        }

        /// <summary>
        /// Uses a 7680-bit RSA key (ComparableTo192Bits) and, through the next overload, a two-year
        /// lifetime.
        /// </summary>
        public static async Task<X509Certificate2> CreateRSACertificateAsync(X509Certificate2 caCertificate, string commonName)
        {
            X509Certificate2 certificate = await CreateRSACertificateAsync(caCertificate, commonName, KeyEstablishment.RSA.SecurityStrength.ComparableTo192Bits);
            return certificate;
        }

        /// <summary>
        /// Creates a certificate that will be used to secure the egress channel of the Valvivio Core Software Platform.
        /// </summary>
        /// <param name="caCertificate">The signing root certificate used to secure the software platform.</param>
        /// <param name="subjectName">The subjeect name to be used to create the certificate.</param>
        /// <returns>A certificate signed by the root certificate, including its private key.</returns>
        public static async Task<X509Certificate2> CreateRSACertificateAsync(X509Certificate2 caCertificate, string subjectName, KeyEstablishment.RSA.SecurityStrength strength)
        {
            // Fixes the lifetime at two years.
            X509Certificate2 certificate = await CreateRSACertificateAsync(caCertificate, subjectName, strength, 2);
            return certificate;
        }

        /// <summary>
        /// Creates a certificate that will be used to secure the egress channel of the Valvivio Core Software Platform.
        /// </summary>
        /// <param name="caCertificate">The signing root certificate used to secure the software platform.</param>
        /// <param name="subjectName">The subjeect name to be used to create the certificate.</param>
        /// <param name="strength">The strength of the RSA key used for the certificate.</param>
        /// <returns>A certificate signed by the root certificate, including its private key.</returns>
        public static async Task<X509Certificate2> CreateRSACertificateAsync(X509Certificate2 caCertificate, string subjectName, KeyEstablishment.RSA.SecurityStrength strength, int expirationYears)
        {
            // Setup our RSA key, request, and extensions
            RSACng rsaKey = KeyEstablishment.RSA.CreateKeyPair(strength);
            // The RSA key and PKCS#1 padding describe the subject key only. The signature comes
            // from the issuer's ECDSA generator built below.
            CertificateRequest certificateRequest = new CertificateRequest(subjectName, rsaKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            certificateRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
            certificateRequest.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(certificateRequest.PublicKey, false));
            // Key usage allows key agreement and encipherment but not digital signatures, which
            // matches the RSA CNG key, created for decryption and key agreement only.
            certificateRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyAgreement | X509KeyUsageFlags.DataEncipherment | X509KeyUsageFlags.KeyEncipherment, false));
            
            // Prepare the serial number for the certificate by clearing the high bit of the first byte.
            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
            // 20 octets is the longest serial number the X.509 certificate profile permits.
            byte[] serialNumberBytes = new byte[20];
            rng.GetBytes(serialNumberBytes);
            serialNumberBytes[0] &= 127;

            // Create the certificate
            var publicCertificateGenerator = X509SignatureGenerator.CreateForECDsa(caCertificate.GetECDsaPrivateKey());
            // caCertificate must be an ECDSA certificate with an accessible private key, such as
            // one from CreateRootCertificate, because the generator comes from GetECDsaPrivateKey;
            // the issuer name is its subject. Signing runs on the thread pool, and the certificate
            // is valid for expirationYears from now.
            X509Certificate2 x509certificate = await Task.Run(() => 
            {
                return certificateRequest.Create(caCertificate.SubjectName, publicCertificateGenerator, DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddYears(expirationYears), serialNumberBytes); 
            });
            // Attaching the RSA private key lets the returned certificate unwrap keys, for example
            // through RSA.DecryptExchangeKey.
            return x509certificate.CopyWithPrivateKey(rsaKey);
        }

        public static void Export(X509Certificate2 certificate)
        {
            X509Certificate.Export(certificate, true);
        }

        /// <summary>
        /// Adds the certificate to the LocalMachine store unless one with the same subject
        /// distinguished name is already there. OpenExistingOnly requires the store to exist. Any
        /// error, such as missing rights to the machine store, is logged and swallowed, so the
        /// caller cannot tell whether the add happened.
        /// </summary>
        public static void Export(X509Certificate2 certificate, bool includePrivateKey)
        {
            StoreName storeName = StoreName.My;
            // Self-issued certificates, whose issuer text equals their subject text, go to Root
            // and all others go to My. A root from CreateRootCertificate therefore lands where
            // that method looks for it.
            if (certificate.Issuer == certificate.Subject)
            {
                storeName = StoreName.Root;
            }

            X509Certificate2 exportCertificate;
            if(certificate.HasPrivateKey && !includePrivateKey)
            {
                // Reloading only the DER bytes gives a public-only copy, so the private key never
                // reaches the store.
                exportCertificate = new X509Certificate2(certificate.RawData, string.Empty, X509KeyStorageFlags.EphemeralKeySet);
            }
            else
            {
                exportCertificate = certificate;
            }

            try
            {
                using(X509Store x509Store = new X509Store(storeName, StoreLocation.LocalMachine))
                {
                    x509Store.Open(OpenFlags.ReadWrite | OpenFlags.OpenExistingOnly);
                    // With validOnly set to true, only certificates that pass chain validation
                    // count as already present.
                    if(x509Store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, certificate.SubjectName.Name, true).Count == 0)
                    {
                        x509Store.Add(exportCertificate);
                    }
                }
            }
            catch(Exception ex)
            {
                Logging.WriteWarning(ex.ToString());
            }
        }

        /// <summary>
        /// Writes only the public certificate in DER form. FileMode.Create overwrites an existing
        /// file, and errors are logged, not thrown.
        /// </summary>
        public static void Export(X509Certificate2 certificate, string file)
        {
            try
            {
                byte[] array = certificate.Export(X509ContentType.Cert);
                using(FileStream fileStream = new FileStream(file, FileMode.Create))
                {
                    fileStream.Write(array, 0, array.Length);
                }
            }
            catch(Exception ex)
            {
                Logging.WriteWarning(ex.ToString());
            }
        }

        /// <summary>
        /// Writes a password-protected PKCS#12 (PFX) file that includes the private key when the
        /// certificate has an exportable one. An existing file is overwritten, and errors are only
        /// logged.
        /// </summary>
        public static void Export(X509Certificate2 certificate, string file, string password)
        {
            try
            {
                byte[] array = certificate.Export(X509ContentType.Pfx, password);
                using(FileStream fileStream = new FileStream(file, FileMode.Create))
                {
                    fileStream.Write(array, 0, array.Length);
                }
            }
            catch(Exception ex)
            {
                Logging.WriteWarning(ex.ToString());
            }
        }

        /// <summary>
        /// Produces the same PFX output as the string-password overload, taking the password as a
        /// SecureString.
        /// </summary>
        public static void Export(X509Certificate2 certificate, string file, SecureString password)
        {
            try
            {
                byte[] array = certificate.Export(X509ContentType.Pfx, password);
                using(FileStream fileStream = new FileStream(file, FileMode.Create))
                {
                    fileStream.Write(array, 0, array.Length);
                }
            }
            catch(Exception ex)
            {
                Logging.WriteWarning(ex.ToString());
            }
        }

        public static X509Certificate2 Import(string subjectName)
        {
            X509Certificate2 certificate = X509Certificate.Import(subjectName, StoreName.My);
            return certificate;
        }
        /// <summary>
        /// Defaulting to FindBySubjectName turns on the distinguished-name retry in the full
        /// overload.
        /// </summary>
        public static X509Certificate2 Import(string subjectName, StoreName storeName)
        {
            X509Certificate2 certificate = X509Certificate.Import(subjectName, storeName, X509FindType.FindBySubjectName);
            return certificate;
        }

        public static X509Certificate2 Import(string subjectValue, X509FindType findType)
        {
            X509Certificate2 certificate = X509Certificate.Import(subjectValue, StoreName.My, findType);
            return certificate;
        }

        /// <summary>
        /// Opens the LocalMachine store read-only. There is no catch, so a missing store or an
        /// access failure throws to the caller. Zero or several valid matches both return null.
        /// </summary>
        public static X509Certificate2 Import(string subjectValue, StoreName storeName, X509FindType findType)
        {
            X509Certificate2 certificate = null;
            using(X509Store x509Store = new X509Store(storeName, StoreLocation.LocalMachine))
            {
                x509Store.Open(OpenFlags.OpenExistingOnly);
                X509Certificate2Collection certificates = x509Store.Certificates.Find(findType, subjectValue, true);
                if(certificates.Count == 1)
                {
                    certificate = certificates[0];
                }

                // Only for FindBySubjectName, a second search treats the value as a full subject
                // distinguished name, such as the one CreateRootCertificate passes.
                if (certificate == null && findType == X509FindType.FindBySubjectName)
                {
                    certificates = x509Store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, subjectValue, true);
                    if(certificates.Count == 1)
                    {
                        certificate = certificates[0];
                    }
                }
            }
            return certificate;
        }

        /// <summary>
        /// Removes the certificate from the LocalMachine My store, which is the store this
        /// constructor opens. True only means no exception occurred, not that the certificate was
        /// present; a logged exception gives false.
        /// </summary>
        public static bool RemoveFromStore(X509Certificate2 certificate)
        {
            bool result = false;
            try
            {
                using(X509Store x509Store = new X509Store(StoreLocation.LocalMachine))
                {
                    x509Store.Open(OpenFlags.ReadWrite | OpenFlags.OpenExistingOnly);
                    x509Store.Remove(certificate);
                }
                result = true;
            }
            catch(Exception ex)
            {
                Logging.WriteWarning(ex.ToString());
            }
            return result;
        }

        public static bool RemoveFromStore(string subjectValue)
        {
            bool result = X509Certificate.RemoveFromStore(subjectValue, X509FindType.FindBySubjectName);
            return result;
        }

        /// <summary>
        /// Uses the same single-valid-match lookup as Import, but always in LocalMachine My, opened
        /// read-write. When there are zero or several matches nothing is removed, yet the result is
        /// still true.
        /// </summary>
        public static bool RemoveFromStore(string subjectValue, X509FindType findType)
        {
            bool result = false;
            try
            {
                using(X509Store x509Store = new X509Store(StoreLocation.LocalMachine))
                {
                    x509Store.Open(OpenFlags.ReadWrite | OpenFlags.OpenExistingOnly);
                    X509Certificate2Collection documents = x509Store.Certificates.Find(findType, subjectValue, true);
                    X509Certificate2 certificate = documents.Count == 1 ? documents[0] : null;
                    if(certificate == null && findType == X509FindType.FindBySubjectName)
                    {
                        documents = x509Store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, subjectValue, true);
                        certificate = documents.Count == 1 ? documents[0] : null;
                    }

                    if(certificate != null)
                    {
                        x509Store.Remove(certificate);
                    }
                }
                result = true;
            }
            catch(Exception ex)
            {
                Logging.WriteWarning(ex.ToString());
            }
            return result;
        }
    }
}
