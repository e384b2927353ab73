/*
 * Encrypts a string to bytes and decrypts it back with a caller-supplied AesCng, whose key, IV,
 * mode and padding must match in both directions. Errors are logged as warnings and then rethrown.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Valvivio.Cryptography.DataPrivacy
{
    public static class AES
    {
        public static byte[] Encrypt(AesCng aesCng, string input)
        {
            byte[] array = new byte[0];
            ICryptoTransform transform = aesCng.CreateEncryptor();
            try
            {
                using(MemoryStream memoryStream = new MemoryStream())
                {
                    using(CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write))
                    {
                        using(StreamWriter streamWriter = new StreamWriter(cryptoStream))
                        {
                            // StreamWriter encodes the text as UTF-8 without a byte-order mark.
                            streamWriter.Write(input);
                        }
                    }
                    // ToArray runs only after the inner usings close, because disposing the writer
                    // flushes and finalizes the CryptoStream, which writes the last padded block.
                    // Reading any earlier would miss that block.
                    array = memoryStream.ToArray();
                }
            }
            catch(Exception ex)
            {
                Logging.WriteWarning(ex.ToString());
                throw;
            }
            return array;
        }

        public static string Decrypt(AesCng aesCng, byte[] input)
        {
            string result = string.Empty;
            ICryptoTransform transform = aesCng.CreateDecryptor();
            try
            {
                using(MemoryStream memoryStream = new MemoryStream(input))
                {
                    using(CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Read))
                    {
                        using(StreamReader streamReader = new StreamReader(cryptoStream))
                        {
                            // The reader decodes UTF-8 unless a byte-order mark says otherwise,
                            // which matches Encrypt. A wrong key or IV usually fails at the final
                            // block, and that exception is rethrown.
                            result = streamReader.ReadToEnd();
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Logging.WriteWarning(ex.ToString());
                throw;
            }
            return result;
        }
    }
}
