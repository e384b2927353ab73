/*
 * Wraps one RijndaelManaged instance to encrypt and decrypt byte arrays, single bytes, 32-bit
 * integers and strings with the Key and IV held on the object. The encryptor and decryptor
 * transforms are built from Key and IV on first use and then cached for every later call, so Key
 * and IV must be set before the first encrypt or decrypt. Each string format has its own matching
 * pair: encrypt(string) uses ASCII and pairs with decryptToString(byte[]), while encryptToString
 * uses UTF-16 plus Base64 and pairs with decryptToString(string). The Lite methods only convert
 * between UTF-16 text and Base64 and use no cipher state.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace EVVETIA.GEN.Server.Tools
{
    public class Encryptor
    {
        /// <summary>
        /// Sized for a 256-bit key; the Key setter swaps in a whole new array, and its length is
        /// only checked when a transform is created from it.
        /// </summary>
        byte[] m_oKey = new byte[32];
        /// <summary>
        /// 16 bytes matches the 128-bit default block size of RijndaelManaged, which is the IV
        /// length the cipher expects.
        /// </summary>
        byte[] m_oIv = new byte[16];
        /// <summary>
        /// Null until the first encrypt call; initializeEncryptor creates it once, and all encrypt
        /// overloads then share it.
        /// </summary>
        ICryptoTransform m_oEncryptor;
        ICryptoTransform m_oDecryptor;
        RijndaelManaged m_oRij;
        ASCIIEncoding m_oTextEncoder;
        #region Variables
        public byte[] IV
        {
            get { return m_oIv; }
            set { m_oIv = value; }
        }

        public byte[] Key
        {
            get { return m_oKey; }
            set { m_oKey = value; }
        }
        #endregion


        /// <summary>
        /// constructor of the class
        /// </summary>
        public Encryptor()
        {
            // Left with its default settings (CBC mode, PKCS7 padding), so every ciphertext is a
            // whole number of 16-byte blocks.
            m_oRij = new RijndaelManaged();
            m_oTextEncoder = new ASCIIEncoding();
            m_oEncryptor = null;
            m_oDecryptor = null;
        }

        /// <summary>
        /// decryption of binary data
        /// </summary>
        /// <param name="data">Binary data to decrypt</param>
        /// <returns>byte[], Decrypted data</returns>
        public byte[] decrypt(byte[] data)
        {
            try
            {
                // The decryptor is created on the first call only; the whole buffer is then
                // decrypted and unpadded in one TransformFinalBlock, and any exception, such as
                // bad padding or a null buffer, is passed on to the caller.
                initializeDecryptor();

                // decrypt the data
                byte[] plainbuf = m_oDecryptor.TransformFinalBlock(data, 0, data.Length);

                return plainbuf;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// decryption of previously encrypted 4-byte integer
        /// </summary>
        /// <param name="data">Binary data to decrypt</param>
        /// <returns>int, Decrypted data</returns>
        public int decryptToInt(byte[] data)
        {
            try
            {
                initializeDecryptor();

                byte[] plainbuf;

                // Expects the 4 plaintext bytes written by encrypt(int), least significant byte
                // first.
                plainbuf = m_oDecryptor.TransformFinalBlock(data, 0, data.Length);

                int iret = 0;

                // convert integer 
                for (int i = 0; i < plainbuf.Length; i++)
                {
                    // Rebuilds the value little-endian: for bytes {0x78, 0x56, 0x34, 0x12} the
                    // shifts are 0, 8, 16 and 24, giving 0x12345678, and a top byte of 0x80 or
                    // more lands in the sign bit, so negative values come back negative. The &
                    // 0x1F keeps every shift count below 32.
                    iret += (plainbuf[i] << ((i * 8) & 0x1F));  // shift without Warnung (<<32 gibt Warnung)
                }

                return iret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// decryption of previously encrypted string (Decryption on server)
        /// </summary>
        /// <param name="data">Binary data to decrypt</param>
        /// <returns>string, Decrypted data</returns>
        public string decryptToString(byte[] data)
        {
            try
            {
                initializeDecryptor();

                byte[] plainbuf;

                plainbuf = m_oDecryptor.TransformFinalBlock(data, 0, data.Length);

                // Decodes as ASCII to mirror encrypt(string).
                return (m_oTextEncoder.GetString(plainbuf));
            }
            catch
            {
                // Any failure, such as a wrong key or damaged input, yields String.Empty instead
                // of an exception.
                return String.Empty;
            }
        }

        /// <summary>
        /// decryption of previously encrypted string
        /// </summary>
        /// <param name="data">string</param>
        /// <returns>Decryption as one string</returns>
        public string decryptToString(string data)
        {
            // Null or empty input returns String.Empty before any Base64 or cipher work.
            if (String.IsNullOrEmpty(data) == true)
            {
                return String.Empty;
            }

            try
            {
                initializeEncryptor();

                String sRet = "";
                byte[] result = { };
                // Reverses encryptToString: Base64 text back to ciphertext bytes, then decrypt,
                // then UTF-16 decoding; malformed Base64 lands in the catch and also yields
                // String.Empty.
                byte[] crypto = Convert.FromBase64String(data);
                result = decrypt(crypto);

                sRet = Encoding.Unicode.GetString(result);

                return sRet;

            }
            catch
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// encryption of 1-byte value
        /// </summary>
        /// <param name="data">data to encrypt</param>
        /// <returns>byte[], Encrypted data</returns>
        public byte[] encrypt(byte data)
        {
            try
            {
                initializeEncryptor();

                // Wraps the byte in a one-element array; with PKCS7 padding the result is a single
                // 16-byte block.
                return encrypt(new byte[] { data });
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// encryption of binary data
        /// </summary>
        /// <param name="data">Binary data to encrypt</param>
        /// <returns>byte[], Encrypted data</returns>
        public byte[] encrypt(byte[] data)
        {
            try
            {
                initializeEncryptor();

                // Empty input is accepted and still produces one full 16-byte block of padding.
                return m_oEncryptor.TransformFinalBlock(data, 0, data.Length);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// encryption of string data
        /// </summary>
        /// <param name="data">String to encrypt</param>
        /// <returns>byte[], Encrypted data</returns>
        public byte[] encrypt(string data)
        {
            try
            {
                // The string is turned into ASCII bytes, one per character, which
                // decryptToString(byte[]) decodes back.
                initializeEncryptor();

                // get bytes from string
                byte[] inbuf = m_oTextEncoder.GetBytes(data);

                // encrypt the data
                byte[] encbuf = m_oEncryptor.TransformFinalBlock(inbuf, 0, inbuf.Length);


                return encbuf;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// encryption of integer data
        /// </summary>
        /// <param name="data">Value to encrypt</param>
        /// <returns>byte[], Encrypted data</returns>
        public byte[] encrypt(int data)
        {
            try
            {
                initializeEncryptor();

                // Splits the value little-endian to match decryptToInt, so 0x12345678 becomes
                // {0x78, 0x56, 0x34, 0x12}. Because 0xFF000000 is a uint constant, that step runs
                // in long arithmetic, and the top byte of a negative value is still extracted
                // correctly.
                byte[] inbuf = {(byte)(data  & 0xFF),
                                (byte)((data & 0xFF00) >> 8),
                                (byte)((data & 0xFF0000) >> 16),
                                (byte)((data & 0xFF000000) >> 24)};

                // encrypt the data
                byte[] encbuf = m_oEncryptor.TransformFinalBlock(inbuf, 0, inbuf.Length);

                return encbuf;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// encryption of string data (Encryption on client)
        /// </summary>
        /// <param name="data">string</param>
        /// <returns>Encrypted string</returns>
        public string encryptToString(string data)
        {
            initializeEncryptor();

            // UTF-16 doubles the byte count: "ab" gives 4 bytes, which pad to one 16-byte block
            // and become 24 Base64 characters.
            byte[] b = Encoding.Unicode.GetBytes(data);
            return Convert.ToBase64String(encrypt(b));
        }

        /// <summary>
        /// inits decryptor
        /// </summary>
        private void initializeDecryptor()
        {
            // Built once; later changes to Key or IV do not reach this cached transform.
            if (m_oDecryptor == null)
            {
                m_oDecryptor = m_oRij.CreateDecryptor(m_oKey, m_oIv);
            }
        }

        /// <summary>
        /// inits encryptor
        /// </summary>
        private void initializeEncryptor()
        {
            // if the encryptor has not been created yet, create it
            if (m_oEncryptor == null)
            {
                // Same caching as initializeDecryptor, so encryption keeps the Key and IV that
                // were set at its first call.
                m_oEncryptor = m_oRij.CreateEncryptor(m_oKey, m_oIv);
            }
        }

        /// <summary>
        /// lite decryption of previously encrypted string
        /// </summary>
        /// <returns>Decrypted string</returns>
        public string LiteDecryption(string val)
        {
            string strRet = string.Empty;

            try
            {
                // Only reverses LiteEncryption: Base64 to bytes, read as UTF-16, with no key
                // involved; malformed Base64 throws a FormatException to the caller.
                byte[] bData = Convert.FromBase64String(val);
                strRet = Encoding.Unicode.GetString(bData);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return strRet;
        }

        /// <summary>
        /// lite encryption of string 
        /// </summary>
        /// <returns>Encrypted string</returns>
        public string LiteEncryption(string val)
        {
            string strRet = string.Empty;

            try
            {
                // "A" becomes the bytes 0x41 0x00 and then the Base64 text QQA=; no cipher is
                // applied, so LiteDecryption alone restores it.
                byte[] bData = Encoding.Unicode.GetBytes(val);
                strRet = Convert.ToBase64String(bData);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return strRet;
        }
    }
}
