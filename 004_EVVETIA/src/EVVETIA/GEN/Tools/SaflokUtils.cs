/*
 * Finds and reads a chain of configuration files. It takes a service's executable path from the
 * registry, derives the folder holding the ini named by SaflokIniFileName, and reads that ini's
 * Database LinkPath to locate the network info ini. From that second file it reads ports and an
 * active flag. Most lookups swallow exceptions and return an empty string, null, false or a
 * default port. The class also stores a database security key as two registry values under another
 * service key, with the first half reversed. EncryptData and DecryptData wrap that storage with
 * Encryptor.Protect/Unprotect and hex text.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace EVVETIA.GEN.Tools
{
    public class SaflokUtils
    {
        private const string SaflokIniFileName = "saflok.ini";
        private const string NetworkInfoIniFileName = "NetworkInfo.ini";
        
        /// <summary>
        /// Reads the ImagePath value of a service key under HKLM. A missing key gives an empty
        /// string, and any exception, such as a null ImagePath reaching FileInfo, is swallowed into
        /// an empty string too.
        /// </summary>
        public static string GetSaflokIniPathFromRegistry()
        {
            try
            {
                string saflokIniPath = string.Empty;

                Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine;
                rk = rk.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\RenraRaAdminAuthService\\");

                if (rk != null)
                {
                    //extract the folder path from the server exe path
                    //formats possible: C:\RenraRaSuite\RenraRaAdminAuthService.exe
                    //else C:\RenraRaSuite\RenraRaServerApi\RenraRaAdminAuthService.exe for UL_CLIENT path
                    string folderPath = (string) rk.GetValue("ImagePath");
                    rk.Close();

                    DirectoryInfo directoryInfo = new FileInfo(folderPath).Directory;
                    // the suite folder holds the ini: the exe's own folder in the first format, its parent in the other
                    DirectoryInfo parentDir = directoryInfo == null ? null :
                        File.Exists(Path.Combine(directoryInfo.FullName, SaflokIniFileName)) ? directoryInfo : directoryInfo.Parent;

                    if (parentDir != null)
                    {
                        string parentPath = parentDir.FullName;
                        // For example, with X:\Suite\Api\svc.exe and no ini in X:\Suite\Api, this
                        // becomes X:\Suite\ followed by the ini name.
                        saflokIniPath = parentPath + "\\" + SaflokIniFileName;
                    }
                }

                return saflokIniPath;

            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static string GetSaflokNetworkInfoFromRegistry()
        {
            try
            {
                string fileName = GetSaflokIniPathFromRegistry();
                IniFile iniFile = new IniFile(fileName);
                // If ReadValue returns the null default, concatenation treats null as empty and
                // the path below is just a backslash and the file name.
                string linkpath = iniFile.ReadValue("Database", "LinkPath", null);
                string networkInfoPath = linkpath + "\\" + NetworkInfoIniFileName;

                return networkInfoPath;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static string GetAdminAuthServicePort()
        {
            try
            {
                string fileName = GetSaflokNetworkInfoFromRegistry();

                IniFile iniFile = new IniFile(fileName);

                string port = iniFile.ReadValue("DATABASE", "AdminAuthServicePort", null);

                // A missing or empty value falls back to 9003, but an exception returns an empty
                // string. GetServerAuthServicePort instead returns its default in both cases.
                if (string.IsNullOrEmpty(port))
                    port = "9003";

                return port;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static IniFile GetNetworkInfoIniFile()
        {
            try
            {
                string filePath = GetSaflokNetworkInfoFromRegistry();
                if (filePath != null)
                {
                    IniFile networkInfo = new IniFile(filePath);
                    return networkInfo;
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static IniFile GetSaflokIniFile()
        {
            try
            {
                string filePath = GetSaflokIniPathFromRegistry();
                if (filePath != null)
                {
                    IniFile saflokInfo = new IniFile(filePath);
                    return saflokInfo;
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static bool IsAuthServiceActive()
        {
            try
            {
                string fileName = GetSaflokNetworkInfoFromRegistry();

                IniFile iniFile = new IniFile(fileName);

                if (iniFile != null)
                {
                    string authServiceActive = iniFile.ReadValue("DATABASE", "AuthServiceActive", null); 
                    // Case-insensitive match: "true" or "TRUE" give true; a missing, empty or any
                    // other value gives false.
                    if (!string.IsNullOrEmpty(authServiceActive) && authServiceActive.ToUpper().Equals("TRUE"))
                        return true;
                    return false;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static string GetServerAuthServicePort()
        {
            try
            {
                string fileName = GetSaflokNetworkInfoFromRegistry();

                IniFile iniFile = new IniFile(fileName);

                string port = iniFile.ReadValue("DATABASE", "ServerAuthServicePort", null);

                if (string.IsNullOrEmpty(port))
                    port = "9007";

                return port;
            }
            catch (Exception)
            {
                //returning default port 9007 in case of exception
                return "9007";
            }
        }

        /// <summary>
        /// Splits at Length/2 and stores the first half reversed. "ABCDEF" stores "CBA" and "DEF";
        /// an odd length like "ABCDEFG" splits 3/4, giving "CBA" and "DEFG".
        /// </summary>
        public static void SetDatabaseSecurityKey(string databaseSecurityKey)
        {
            try
            {
                //split the key into two
                string part1 = databaseSecurityKey.Substring(0, databaseSecurityKey.Length/2);
                string part2 = databaseSecurityKey.Substring(databaseSecurityKey.Length/2);

                //reverse part1
                char[] charArray = part1.ToCharArray();
                Array.Reverse(charArray);
                string reversed = new string(charArray);

                Microsoft.Win32.Registry.SetValue("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\renraraServerAuthService",
                                                  "DatabaseSecurityKey1", reversed);
                Microsoft.Win32.Registry.SetValue("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\renraraServerAuthService",
                                                  "DatabaseSecurityKey2", part2);
            }
            catch (Exception ex)
            {
                // Any failure, including a null key or a refused registry write, is rethrown as
                // CryptographicException with the method name prefixed.
                throw new CryptographicException("SetDatabaseSecurityKey(): " + ex.Message);
            }
        }

        /// <summary>
        /// Undoes SetDatabaseSecurityKey: reversing value 1 and appending value 2 turns "CBA" +
        /// "DEF" back into "ABCDEF". If the service key is missing, GetValue returns null, the
        /// reversal throws and the method returns an empty string.
        /// </summary>
        public static string GetDatabaseSecurityKey()
        {
            try
            {
                string dsk1 = (string)Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\renraraServerAuthService",
                                                  "DatabaseSecurityKey1", string.Empty);
                string dsk2 = (string)Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\renraraServerAuthService",
                                                  "DatabaseSecurityKey2", string.Empty);

                //reverse the key 1
                char[] charArray = dsk1.ToCharArray();
                Array.Reverse(charArray);
                string reversed = new string(charArray);

                return reversed + dsk2;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static string DecryptData()
        {
            try
            {
                string hexEncrypted = GetDatabaseSecurityKey();
                if (string.IsNullOrEmpty(hexEncrypted))
                    return string.Empty;

                // Each pair of hex characters becomes one byte, so "0AFF" gives {0x0A, 0xFF}.
                // Length/2 rounds down, so a trailing odd character is ignored, and a non-hex pair
                // throws FormatException, which is rethrown as CryptographicException.
                byte[] encryptedBytes = Enumerable.Range(0, hexEncrypted.Length/2)
                                                  .Select(x => Convert.ToByte(hexEncrypted.Substring(x*2, 2), 16))
                                                  .ToArray();
                // The bytes go to Encryptor.Unprotect and the result is read as ASCII. An empty
                // stored key returns early without calling it.
                byte[] decryptedBytes = Symelor.Lodging.Encryption.Settings.Encryptor.Unprotect(encryptedBytes);
                string dbPassword = Encoding.ASCII.GetString(decryptedBytes);
                return dbPassword;
            }
            catch (Exception ex)
            {
                throw new CryptographicException("DecryptData(): " + ex.Message);
            }
        }

        public static void EncryptData(string strSecurityKey)
        {
            try
            {
                // Reverse of DecryptData: ASCII bytes (non-ASCII characters become '?') go to
                // Encryptor.Protect. BitConverter's "A1-0F" form with the dashes removed gives
                // uppercase hex such as "A10F", which SetDatabaseSecurityKey stores split in two.
                byte[] passwordBytes = Encoding.ASCII.GetBytes(strSecurityKey);
                byte[] encryptedBytes = Symelor.Lodging.Encryption.Settings.Encryptor.Protect(passwordBytes);
                string strEncrypted = BitConverter.ToString(encryptedBytes).Replace("-", "");

                SetDatabaseSecurityKey(strEncrypted);
            }
            catch (Exception ex)
            {
                throw new CryptographicException("EncryptData(): " + ex.Message);
            }
        }
    }
}
