/*
 * Creates persisted machine RSA CNG keys sized by SecurityStrength, exports them as PKCS#8 blobs,
 * and wraps or unwraps symmetric keys with RSA-OAEP using a certificate's keys. Key creation
 * follows the ECDsa helper: keys are exportable in plaintext, named by a GUID, and readable by
 * Authenticated Users through their key file. Each method logs failures and returns null instead
 * of throwing.
 */
using System;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Threading.Tasks;

namespace Valvivio.Cryptography.KeyEstablishment
{
    public static class RSA
    {
        public static CngKey CreateKey(SecurityStrength strength)
        {
            CngKey cngKey = null;
            // The key usage is decryption and key agreement only, so these keys are not marked for
            // signing.
            CngKeyCreationParameters cngKeyCreationParameters = new CngKeyCreationParameters
            {
                ExportPolicy = new CngExportPolicies?(CngExportPolicies.AllowExport | CngExportPolicies.AllowPlaintextExport),
                KeyUsage = new CngKeyUsages?(CngKeyUsages.Decryption | CngKeyUsages.KeyAgreement),
                KeyCreationOptions = CngKeyCreationOptions.MachineKey
            };
            // The enum value is the modulus size in bits, passed as the 4-byte "Length" property;
            // for example, ComparableTo192Bits gives a 7680-bit key.
            CngProperty cngProperty = new CngProperty("Length", BitConverter.GetBytes((int)strength), CngPropertyOptions.None);
            cngKeyCreationParameters.Parameters.Add(cngProperty);
            try
            {
                cngKey = CngKey.Create(CngAlgorithm.Rsa, Guid.NewGuid().ToString("B").ToUpper(), cngKeyCreationParameters);
            }
            catch(Exception ex)
            {
                Logging.WriteWarning(ex.ToString());
            }

            if(cngKey != null)
            {
                SecurityIdentifier[] identities = { new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null) };
                cngKey.SetFileAccess(identities, FileSystemRights.Read, AccessControlType.Allow);
            }
            return cngKey;
        }

        public static RSACng CreateKeyPair(SecurityStrength strength)
        {
            RSACng rsaCng = null;
            try
            {
                using(CngKey key = CreateKey(strength))
                {
                    rsaCng = new RSACng(key);
                }
            }
            catch(Exception ex)
            {
                Logging.WriteWarning(ex.ToString());
            }
            return rsaCng;
        }

        /// <summary>
        /// Exports the private key as a PKCS#8 blob on the thread pool, which the
        /// AllowPlaintextExport policy set in CreateKey permits. Returns null on failure.
        /// </summary>
        public static async Task<byte[]> CreateKeyPairBlobAsync(SecurityStrength strength)
        {
            byte[] keyBytes = null;
            try
            {
                using(RSACng rsaKey = CreateKeyPair(strength))
                {
                    keyBytes = await Task.Run(() => {
                        return rsaKey.Key.Export(CngKeyBlobFormat.Pkcs8PrivateBlob);
                    });
                }
            }
            catch(Exception ex)
            {
                Logging.WriteWarning(ex.ToString());
            }
            return keyBytes;
        }

        /// <summary>
        /// Wraps aesKey with RSA-OAEP under the certificate's public key and returns Base64, or
        /// null on failure. DecryptExchangeKey, given a certificate holding the matching private
        /// key, recovers the same bytes.
        /// </summary>
        public static string EncryptExchangeKey(X509Certificate2 certificate, byte[] aesKey)
        {
            string base64 = null;
            try
            {
                RSAOAEPKeyExchangeFormatter rSAOAEPKeyExchangeFormatter = new RSAOAEPKeyExchangeFormatter(certificate.PublicKey.Key);
                byte[] array = rSAOAEPKeyExchangeFormatter.CreateKeyExchange(aesKey);
                base64 = Convert.ToBase64String(array);
            }
            catch(Exception ex)
            {
                Logging.WriteWarning(ex.ToString());
            }
            return base64;
        }

        public static byte[] DecryptExchangeKey(X509Certificate2 certificate, string data)
        {
            byte[] array = null;
            try
            {
                byte[] rgbData = Convert.FromBase64String(data);
                // Needs the certificate's RSA private key. Bad Base64, a missing key and a wrong
                // key all end in a logged warning and a null result.
                RSAOAEPKeyExchangeDeformatter deformatter = new RSAOAEPKeyExchangeDeformatter(certificate.GetRSAPrivateKey());
                array = deformatter.DecryptKeyExchange(rgbData);
            }
            catch(Exception ex)
            {
                Logging.WriteWarning(ex.ToString());
            }
            return array;
        }

        /// <summary>
        /// The values are RSA modulus lengths in bits, and the names give the comparable
        /// symmetric-key strength.
        /// </summary>
        public enum SecurityStrength: int
        {
            ComparableTo80Bits = 1024,
            ComparableTo112Bits = 2048,
            ComparableTo128Bits = 3072,
            ComparableTo192Bits = 7680,
            ComparableTo256Bits = 15360
        }
    }
}
