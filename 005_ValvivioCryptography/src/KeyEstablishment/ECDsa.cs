/*
 * Creates persisted, machine-wide ECDSA CNG keys under fresh GUID names and wraps them in ECDsaCng
 * objects for certificate building. Each key is exportable in plaintext, and KeyHelper grants
 * Authenticated Users read access to its key file. Failures are logged and come back as null
 * instead of being thrown.
 */
using System;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;

namespace Valvivio.Cryptography.KeyEstablishment
{
    public static class ECDsa
    {
        public static CngKey CreateKey()
        {
            return CreateKey(KeyUsage.Unknown, 384);
        }

        public static CngKey CreateKey(KeyUsage usage)
        {
            return CreateKey(usage, 384);
        }

        public static CngKey CreateKey(int prime)
        {
            return CreateKey(KeyUsage.Unknown, prime);
        }

        /// <summary>
        /// usage only decides whether the key is signing-only (CertifiateAuthority or EndEntity) or
        /// allows all usages, and prime picks the curve.
        /// </summary>
        public static CngKey CreateKey(KeyUsage usage, int prime)
        {
            CngKey cngKey = null;
            CngKeyCreationParameters cngKeyCreationParameters = new CngKeyCreationParameters
            {
                ExportPolicy = new CngExportPolicies?(CngExportPolicies.AllowExport | CngExportPolicies.AllowPlaintextExport),
                KeyCreationOptions = CngKeyCreationOptions.MachineKey
            };
            switch(usage)
            {
                case KeyUsage.CertifiateAuthority:
                    cngKeyCreationParameters.KeyUsage = new CngKeyUsages?(CngKeyUsages.Signing);
                    break;
                case KeyUsage.EndEntity:
                    cngKeyCreationParameters.KeyUsage = new CngKeyUsages?(CngKeyUsages.Signing);
                    break;
                default:
                    cngKeyCreationParameters.KeyUsage = new CngKeyUsages?(CngKeyUsages.AllUsages);
                    break;
            }

            CngAlgorithm algorithm;
            // 256 gives P-256, 512 gives P-521, and 384 or any other value gives P-384; for
            // example, 521 yields P-384.
            switch(prime)
            {
                case 256:
                    algorithm = CngAlgorithm.ECDsaP256;
                    break;
                case 512:
                    algorithm = CngAlgorithm.ECDsaP521;
                    break;
                case 384:
                default:
                    algorithm = CngAlgorithm.ECDsaP384;
                    break;
            }

            try
            {
                // The name is a new upper-case braced GUID, so each call persists a separate key.
                // If creation fails, cngKey stays null and null is returned.
                cngKey = CngKey.Create(algorithm, Guid.NewGuid().ToString("B").ToUpper(), cngKeyCreationParameters);
            }
            catch(Exception ex)
            {
                Logging.WriteWarning(ex.ToString());
            }

            if (cngKey != null)
            {
                // Grants Authenticated Users read access to the key's file on disk.
                SecurityIdentifier[] identities = { new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null) };
                cngKey.SetFileAccess(identities, FileSystemRights.Read, AccessControlType.Allow);
            }
            return cngKey;
        }

        /// <summary>
        /// Wraps the new key in an ECDsaCng and disposes this CngKey handle. Any exception is
        /// logged and gives null.
        /// </summary>
        public static ECDsaCng CreateKeyPair(KeyUsage usage, int prime)
        {
            ECDsaCng eccCng = null;
            try
            {
                using(CngKey cngKey = CreateKey(usage, prime))
                {
                    eccCng = new ECDsaCng(cngKey);
                }
            }
            catch(Exception ex)
            {
                Logging.WriteWarning(ex.ToString());
            }
            return eccCng;
        }

        /// <summary>
        /// Only CertifiateAuthority and EndEntity change the CNG usage, both to signing; Unknown
        /// and any other value allow all usages.
        /// </summary>
        public enum KeyUsage : int
        {
            Unknown = 0,
            CertifiateAuthority = 1,
            EndEntity = 2
        }
    }
}
