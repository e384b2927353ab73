/*
 * Extension helpers that grant access to CNG private keys in one of two ways: by editing the key's
 * security descriptor through CNG properties, or by editing the ACL of the key's file, which
 * FindKeyFile locates by the key's unique name. Failures are logged as warnings and the method
 * returns quietly, so callers get neither an exception nor a status.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;

namespace Valvivio.Cryptography
{
    internal static class KeyHelper
    {
        /// <summary>
        /// Passed as property options so that GetProperty and SetProperty act on the DACL part of
        /// the key's "Security Descr" property.
        /// </summary>
        private const CngPropertyOptions DaclSecurityInformation = (CngPropertyOptions)4;

        /// <summary>
        /// Single-identity form of the CryptoKeyRights overload below.
        /// </summary>
        internal static void SetFileAccess(this CngKey key, IdentityReference identity, CryptoKeyRights rights, AccessControlType type)
        {
            key.SetFileAccess(new IdentityReference[] { identity }, rights, type);
        }

        internal static void SetFileAccess(this CngKey key, IEnumerable<IdentityReference> identities, CryptoKeyRights rights, AccessControlType type)
        {
            try
            {
                // Reads the current descriptor, adds one rule per identity, then writes it back
                // with Persist so the change is stored with the key, not only on this handle.
                CngProperty property = key.GetProperty("Security Descr", DaclSecurityInformation);
                CryptoKeySecurity cryptoKeySecurity = new CryptoKeySecurity();
                cryptoKeySecurity.SetSecurityDescriptorBinaryForm(property.GetValue());
                foreach(IdentityReference identityReference in identities)
                {
                    cryptoKeySecurity.AddAccessRule(new CryptoKeyAccessRule(identityReference, rights, type));
                }
                CngProperty property2 = new CngProperty(property.Name, cryptoKeySecurity.GetSecurityDescriptorBinaryForm(), CngPropertyOptions.Persist | DaclSecurityInformation);
                key.SetProperty(property2);
            }
            catch(Exception ex)
            {
                Logging.WriteWarning(string.Format("Could not access the security description property for the provided key.{0}Key: {1}{0}Exception caught was: {2}", Environment.NewLine, key.KeyName, ex.ToString()));
            }
        }

        /// <summary>
        /// Returns the user SID of the Windows identity the current code runs as.
        /// </summary>
        internal static SecurityIdentifier GetLogonUserSID()
        {
            return WindowsIdentity.GetCurrent().User;
        }

        internal static void SetFileAccess(this CngKey key, IEnumerable<IdentityReference> identities, FileSystemRights rights, AccessControlType type)
        {
            // Enum.IsDefined accepts only a value equal to a single named member, so a combination
            // of flags that matches no member is logged and ignored. FileSystemRights.Read, which
            // the key helpers pass, is accepted.
            if(!Enum.IsDefined(typeof(FileSystemRights), rights))
            {
                Logging.WriteWarning(string.Format("The FileSystemRights value specified was invalid.{0}Key: {1}{0}Exception caught was: {2}", Environment.NewLine, key.UniqueName, "ArguementException"));
                return;
            }
            if(!Enum.IsDefined(typeof(AccessControlType), type))
            {
                Logging.WriteWarning(string.Format("The AccessControlType value specified was invalid.{0}Key: {1}{0}Exception caught was: {2}", Environment.NewLine, key.UniqueName, "ArguementException"));
                return;
            }

            // The key's UniqueName is its file name in the CNG key folders. If no file is found,
            // the method returns without writing a log entry.
            FileInfo keyFile = FindKeyFile(key.UniqueName);
            if(keyFile == null)
            {
                return;
            }

            FileSecurity fileSecurity;
            try
            {
                fileSecurity = keyFile.GetAccessControl();
            }
            catch(Exception ex)
            {
                Logging.WriteWarning(string.Format("Could not access the ACL for the private key.{0}Key: {1}{0}Exception caught was: {2}", Environment.NewLine, key.UniqueName, ex.ToString()));
                return;
            }
            foreach(IdentityReference identityReference in identities)
            {
                // Rules go into the ACL read above, which is written back once, so a write failure
                // leaves none of the identities added.
                fileSecurity.AddAccessRule(new FileSystemAccessRule(identityReference, rights, type));
            }
            try
            {
                keyFile.SetAccessControl(fileSecurity);
            }
            catch(Exception ex)
            {
                Logging.WriteWarning(string.Format("Could not write to the ACL for the private key.{0}Key: {1}{0}Exception caught was: {2}", Environment.NewLine, key.UniqueName, ex.ToString()));
            }
        }

        /// <summary>
        /// Uses keyfilename as a search pattern and checks the Shared folder before the User
        /// folder, returning the first hit. No match or an access error gives null.
        /// </summary>
        internal static FileInfo FindKeyFile(string keyfilename)
        {
            try
            {
                string[] files = Directory.GetFiles(CNGPrivateKeyDirectory.Shared, keyfilename);
                if(files.Length != 0)
                {
                    return new FileInfo(files[0]);
                }
                files = Directory.GetFiles(CNGPrivateKeyDirectory.User, keyfilename);
                if(files.Length != 0)
                {
                    return new FileInfo(files[0]);
                }
            }
            catch(Exception ex)
            {
                Logging.WriteWarning(string.Format("Could not access the private key storage.{0}Key: {1}{0}Exception caught was: {2}", Environment.NewLine, keyfilename, ex.ToString()));
            }
            return null;
        }

        /// <summary>
        /// Folder paths, built from Windows special folders, where persisted CNG key files may be
        /// stored; FindKeyFile probes Shared, then User.
        /// </summary>
        internal static class CNGPrivateKeyDirectory
        {
            public static readonly string User = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Microsoft\\Crypto\\Keys";
            public static readonly string LocalSystem = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Application Data\\Microsoft\\Crypto\\SystemKeys";
            public static readonly string LocalService = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\ServiceProfiles\\LocalService";
            public static readonly string NetworkService = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\ServiceProfiles\\NetworkService";
            public static readonly string Shared = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Application Data\\Microsoft\\Crypto\\Keys";
        }
    }
}
