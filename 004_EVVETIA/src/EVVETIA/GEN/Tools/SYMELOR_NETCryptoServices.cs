/*
 * Encrypts and decrypts a string with TripleDES through a stateful object. Callers set
 * EncryptMode, the three 8-byte key parts, UseUTF8 and IncomingData, call Encrypt or Decrypt, then
 * read OutgoingDataArray, OutgoingDataString and StatusMessage. Both public calls run
 * ValidateAttributes and dispatch on the mode to a private 3DES routine. That routine joins the
 * key parts into one 24-byte key, transforms in ECB mode with PKCS7 padding, stores the result in
 * shared fields, writes a hex dump through WriteResultToDebugFile and disposes the providers in a
 * finally block. Failures inside these routines are caught and reported as a false return plus
 * StatusMessage text, not thrown.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace EVVETIA.GEN.Tools
{
    /// <summary>
    /// Encryption/Decryption utilities    
    /// </summary>
    public class SYMELOR_NETCryptoServices
    {
        #region Private Constants ...

        /// <summary>
        /// Used in StatusMessage
        /// </summary>
        private const string m_ClassNameDot = "CKABAVIPCryptoServices.";
        private const string m_ExceptCaughtMesg = " Exception caught, Message: ";


        #endregion Private Constants

        #region Private Members ...

        /// <summary>
        /// Only TRIPLEDES is handled by CryptoModeSupported, ValidateAttributes, Encrypt and
        /// Decrypt. None (set by Init) or any other value makes both public calls return false.
        /// </summary>
        private eEncryptMode m_eEncryptMode;
        /// <summary>
        /// Key parts are copied in order into bytes 0-7, 8-15 and 16-23 of the 24-byte key built by
        /// each 3DES routine, so swapping two parts gives a different key.
        /// </summary>
        private byte[] m_3DESKey1;
        private byte[] m_3DESKey2;
        private byte[] m_3DESKey3;
        private byte[] m_EncryptionKey;

        private string m_sEncryptionKey;
        private bool m_bUseKeyHashing;

        /// <summary>
        /// Picks UTF-8 over ASCII both when IncomingData is turned into bytes before encrypting and
        /// when decrypted bytes are turned back into OutgoingDataString. ASCII turns non-ASCII
        /// characters into '?'.
        /// </summary>
        private bool m_UseUTF8 = false;
        /// <summary>
        /// Plain text for Encrypt, Base64 cipher text for Decrypt (unless TestInputToDecrypt is
        /// set). An empty string fails validation in both directions.
        /// </summary>
        private string m_IncomingData;
        private byte[] m_OutgoingDataArray;
        private string m_OutgoingDataString;
        private string m_StatusMessage;
        /// <summary>
        /// When non-null, DecryptData_3DES decrypts these bytes instead of decoding IncomingData.
        /// The class never clears the field, so it stays in effect for later Decrypt calls, and
        /// IncomingData must still be non-empty to pass validation.
        /// </summary>
        private byte[] m_TestInputToDecrypt;

        private byte[] m_EncryptedDataArray;
        private byte[] m_DecryptedDataArray;
        /// <summary>
        /// Filled by Init with a fixed 13-byte table. EncryptData_3DES passes it to
        /// WriteResultToDebugFile as the input section of the encrypt dump.
        /// </summary>
        private byte[] m_HardCodedInputValue = null;

        /// <summary>
        /// Created on demand: MD5 in ComputeHash, the 3DES provider and transform per call. They
        /// are released by DisposeCryptoProviders, which nulls both providers so the next call
        /// builds fresh ones.
        /// </summary>
        private MD5CryptoServiceProvider m_objMD5CryptoProvider = null;
        private TripleDESCryptoServiceProvider m_obj3DESCryptoProvider = null;
        private ICryptoTransform m_objICryptoTransform = null;
        /// <summary>
        /// Created once in Init and used for every string/byte conversion when UseUTF8 is false.
        /// </summary>
        private ASCIIEncoding objASCIIEncoding = null;


        #endregion Private Members

        #region Public Properties ...

        /// <summary>
        /// The encryption key used in 3DEC encryption
        /// return {byte[]}        
        /// </summary>
        public byte[] EncryptionKey
        {
            get { return (m_EncryptionKey); }
        }

        /// <summary>
        /// The encrypted/decrypted data
        /// </summary>
        public byte[] OutgoingDataArray
        {
            // Null until a transform succeeds. Holds cipher bytes after Encrypt and plain bytes
            // after Decrypt.
            get { return (m_OutgoingDataArray); }
        }

        /// <summary>
        /// The encrypted/decrypted data
        /// return {string}
        /// </summary>
        public string OutgoingDataString
        {
            // Base64 text of the cipher bytes after Encrypt; after Decrypt, the plain text decoded
            // with the UseUTF8 choice.
            get { return (m_OutgoingDataString); }
        }

        /// <summary>
        /// Provides any error or success messages
        /// return {string}
        /// </summary>
        public string StatusMessage
        {
            // Set to "Success" after a successful call. It is not cleared when a call starts, so
            // otherwise it holds the last error text written by any step.
            get { return (m_StatusMessage); }
        }

        /// <summary>
        /// Sets/gets the CrytoMode to use; DES, RC2, Rijndael, TripleDES
        /// </summary>
        public eEncryptMode EncryptMode
        {
            get { return (m_eEncryptMode); }
            set { m_eEncryptMode = value; }
        }

        /// <summary>
        /// Sets/gets the encryption key passed in for hash encryption
        /// return {string}
        /// </summary>
        public string sEncryptionKey
        {
            get { return (m_sEncryptionKey); }
            set { m_sEncryptionKey = value; }
        }

        /// <summary>
        /// Checks whether KeyHashing is to be used in encryption
        /// return {bool}
        /// </summary>
        public bool UseKeyHashing
        {
            get { return (m_bUseKeyHashing); }
            set { m_bUseKeyHashing = value; }
        }

        /// <summary>
        /// True to use UTF8 Encoding
        /// </summary>
        public bool UseUTF8
        {
            get { return m_UseUTF8; }
            set { m_UseUTF8 = value; }
        }

        /// <summary>
        /// The incoming data to encrypt or decrypt
        /// </summary>
        public string IncomingData
        {
            get { return (m_IncomingData); }
            set { m_IncomingData = value; }
        }

        /// <summary>
        /// Verify the decrypt transposition
        /// </summary>
        public byte[] TestInputToDecrypt
        {
            set { m_TestInputToDecrypt = value; }
        }

        /// <summary>
        /// Key 1 for 3DES encryption
        /// </summary>
        public byte[] DESKey1
        {
            get { return (m_3DESKey1); }
            set
            {
                // This rule holds for all three key setters. A length other than 8 throws a plain
                // Exception and keeps the previous key part; a null value throws
                // NullReferenceException from the Length check before the message is built.
                if (value.Length == 8)
                    m_3DESKey1 = value;
                else
                    throw new Exception("DESKey1 value must be 8 bytes long.");
            }
        }

        /// <summary>
        /// Key 2 for 3DES encryption
        /// </summary>
        public byte[] DESKey2
        {
            get { return (m_3DESKey2); }
            set
            {
                if (value.Length == 8)
                    m_3DESKey2 = value;
                else
                    throw new Exception("DESKey2 value must be 8 bytes long.");
            }
        }

        /// <summary>
        /// Key 3 for 3DES encryption
        /// </summary>
        public byte[] DESKey3
        {
            get { return (m_3DESKey3); }
            set
            {
                if (value.Length == 8)
                    m_3DESKey3 = value;
                else
                    throw new Exception("DESKey3 value must be 8 bytes long.");
            }
        }

        #endregion Public Properties

        #region Constructor .

        /// <summary>
        /// Constructor
        /// </summary>
        public SYMELOR_NETCryptoServices()
        {
            Init();
        }

        #endregion Constructor

        #region Public Functions ...

        /// <summary>
        /// Function that provides public access to the Encrypt function
        /// </summary>
        /// <returns>(bool)</returns>
        public bool Encrypt()
        {
            bool bSuccess = false;

            // A false from ValidateAttributes leaves its own error text in StatusMessage.
            if (ValidateAttributes())
            {
                switch (m_eEncryptMode)
                {
                    case eEncryptMode.TRIPLEDES:
                        bSuccess = EncryptData_3DES();
                        break;

                    default:
                        break;
                }
            }
            else
                bSuccess = false;

            // Only success overwrites StatusMessage. On failure the text from validation or
            // EncryptData_3DES stays for the caller to read.
            if (bSuccess)
                m_StatusMessage = "Success";

            return (bSuccess);
        }

        /// <summary>
        /// Function that provides public access to the Decrypt function
        /// </summary>
        /// <returns>(bool)</returns>
        public bool Decrypt()
        {
            // Same flow as Encrypt, dispatching to DecryptData_3DES. IncomingData must then hold
            // Base64 cipher text unless TestInputToDecrypt is set.
            bool bSuccess = false;

            if (ValidateAttributes())
            {
                switch (m_eEncryptMode)
                {
                    case eEncryptMode.TRIPLEDES:
                        bSuccess = DecryptData_3DES();
                        break;

                    default:
                        break;
                }
            }
            else
                bSuccess = false;

            if (bSuccess)
                m_StatusMessage = "Success";

            return (bSuccess);
        }

        #endregion Public Functions

        #region Private Functions ...

        /// <summary>
        /// Initialize all private data members
        /// </summary>
        private void Init()
        {
            try
            {
                uint HardCodedInputValueLength = 13;
                m_HardCodedInputValue = new byte[HardCodedInputValueLength];

                m_HardCodedInputValue[0] = 0x1;
                m_HardCodedInputValue[1] = 0x2;
                m_HardCodedInputValue[2] = 0x3;
                m_HardCodedInputValue[3] = 0x4;
                m_HardCodedInputValue[4] = 0x5;
                m_HardCodedInputValue[5] = 0x6;
                m_HardCodedInputValue[6] = 0x7;
                m_HardCodedInputValue[7] = 0x8;
                m_HardCodedInputValue[8] = 0x9;
                m_HardCodedInputValue[9] = 0x0;
                m_HardCodedInputValue[10] = 0x1;
                m_HardCodedInputValue[11] = 0x2;
                m_HardCodedInputValue[12] = 0x3;

                EVVETIATools oTools = new EVVETIATools();

                // Mode None fails validation until a caller sets EncryptMode to TRIPLEDES.
                m_eEncryptMode = eEncryptMode.None;
                m_EncryptionKey = null;
                m_IncomingData = String.Empty;
                m_OutgoingDataArray = null;
                m_OutgoingDataString = String.Empty;
                m_StatusMessage = String.Empty;
                objASCIIEncoding = new ASCIIEncoding();

                m_objMD5CryptoProvider = null;
                m_obj3DESCryptoProvider = null;
                m_objICryptoTransform = null;

                // Fresh 8-byte arrays keep the length checks in ValidateAttributes and the key
                // copy loops from meeting null before any key is assigned. The setters never store
                // null.
                m_3DESKey1 = new byte[8];
                m_3DESKey2 = new byte[8];
                m_3DESKey3 = new byte[8];
            }
            catch (Exception ex)
            {
                // An exception during initialisation is only recorded in StatusMessage, so the
                // constructor does not throw.
                m_StatusMessage = m_ClassNameDot + "Inti()" + m_ExceptCaughtMesg + ex.Message;
            }
        }

        /// <summary>
        /// Checks that the encryption has a successful implementation
        /// </summary>
        /// <returns>(bool)</returns>
        private bool CryptoModeSupported()
        {
            // Gate for ValidateAttributes: true only for TRIPLEDES.
            bool bSupported = false;

            switch (m_eEncryptMode)
            {
                case eEncryptMode.TRIPLEDES:
                    bSupported = true;
                    break;

                default:
                    break;

            }

            return (bSupported);
        } 

        /// <summary>
        /// Check that the needed parameters are valid preconditions for encrypting
        /// /// </summary>
        /// <returns>(bool)</returns>
        private bool ValidateAttributes()
        {
            // Shared precondition check for both directions: the mode must be supported,
            // IncomingData non-empty and each key part exactly 8 bytes. For example, IncomingData
            // "" gives false with the "Could not validate attributes" text.
            bool bValid = false;
            try
            {
                if (CryptoModeSupported())
                {
                    switch (m_eEncryptMode)
                    {
                        case eEncryptMode.TRIPLEDES:

                            // A null IncomingData throws here. The catch below turns that into
                            // false with the exception text instead of the generic message.
                            if (!m_IncomingData.Equals(String.Empty))
                            {
                                if (m_3DESKey1.Length == 8)
                                {
                                    if (m_3DESKey2.Length == 8)
                                    {
                                        if (m_3DESKey3.Length == 8)
                                            bValid = true;
                                    }
                                }
                            }
                            break;

                        default:
                            break;
                    }

                }

                if (!bValid)
                    m_StatusMessage = m_ClassNameDot + "ValidateAttributes(): Could not validate attributes";
            }
            catch (Exception ex)
            {
                m_StatusMessage = m_ClassNameDot + "ValidateAttributes()" + m_ExceptCaughtMesg + ex.Message;
            }
            return bValid;
        }

        /// <summary>
        /// Compute MD5CSP hash for byte array
        /// </summary>
        /// <param name="inData">The data to encrypt</param>
        /// <returns>(byte[])</returns>
        private byte[] ComputeHash(byte[] inData)
        {
            // Lazily creates one MD5 provider shared with the string overload and returns its
            // 16-byte digest, or null with StatusMessage set if hashing throws.
            byte[] bTemp = null;

            try
            {
                if (m_objMD5CryptoProvider == null)
                    m_objMD5CryptoProvider = new MD5CryptoServiceProvider();

                bTemp = m_objMD5CryptoProvider.ComputeHash(inData);
            }
            catch (Exception ex)
            {
                m_StatusMessage = m_ClassNameDot + "ComputeHash()" + m_ExceptCaughtMesg + ex.Message;
            }

            return bTemp;
        }

        /// <summary>
        /// Compute MD5CSP hash for string
        /// </summary>
        /// <param name="inData">The data to encrypt</param>
        /// <returns>(byte[])</returns>
        private byte[] ComputeHash(string inData)
        {
            byte[] bTemp = null;

            try
            {
                if (m_objMD5CryptoProvider == null)
                    m_objMD5CryptoProvider = new MD5CryptoServiceProvider();

                // The encoding follows UseUTF8, so a string with non-ASCII characters hashes
                // differently under each setting.
                if (m_UseUTF8)
                    bTemp = m_objMD5CryptoProvider.ComputeHash(UTF8Encoding.UTF8.GetBytes(inData));
                else
                    bTemp = m_objMD5CryptoProvider.ComputeHash(objASCIIEncoding.GetBytes(inData));
            }
            catch (Exception ex)
            {
                m_StatusMessage = m_ClassNameDot + "ComputeHash()" + m_ExceptCaughtMesg + ex.Message;
            }

            return bTemp;
        }

        /// <summary>
        /// Dispose of any crypto providers created during execution
        /// </summary>
        private void DisposeCryptoProviders()
        {
            // Called from the finally block of both 3DES routines, so it runs after success and
            // failure alike. Its own exceptions only overwrite StatusMessage.
            try
            {
                if (m_objICryptoTransform != null)
                    m_objICryptoTransform.Dispose();

                if (m_objMD5CryptoProvider != null)
                {
                    m_objMD5CryptoProvider.Clear();
                    // Nulling lets ComputeHash and the next 3DES call create new providers instead
                    // of reusing cleared ones.
                    m_objMD5CryptoProvider = null;
                }

                if (m_obj3DESCryptoProvider != null)
                {
                    m_obj3DESCryptoProvider.Clear();
                    m_obj3DESCryptoProvider = null;
                }
            }
            catch (Exception ex)
            {
                m_StatusMessage = m_ClassNameDot + "DisposeCryptoProviders()" + m_ExceptCaughtMesg + ex.Message;
            }
        }

        /// <summary>
        /// Encrypt using Triple DES CSP the byte array passed in as input
        /// </summary>
        /// <returns>(bool)</returns>
        private bool EncryptData_3DES()
        {
            bool bSuccess = false;
            byte[] myInputBytes = null;
            byte[] bKeyVector = null;

            try
            {
                // Decrypt must use the same UseUTF8 setting, or non-ASCII text will not
                // round-trip.
                if (m_UseUTF8)
                    myInputBytes = UTF8Encoding.UTF8.GetBytes(m_IncomingData);
                else
                    myInputBytes = objASCIIEncoding.GetBytes(m_IncomingData);

                // Key assembly: DESKey1 fills bytes 0-7, DESKey2 bytes 8-15, DESKey3 bytes 16-23.
                // For example, i = 10 copies m_3DESKey2[2] and i = 17 copies m_3DESKey3[1].
                bKeyVector = new byte[24];

                for (int i = 0; i < 24; i++)
                {
                    if (i < 8)
                    {
                        bKeyVector[i] = m_3DESKey1[i];
                    }
                    else if (i >= 8 && i < 16)
                    {
                        bKeyVector[i] = m_3DESKey2[i - 8];
                    }
                    else if (i >= 16 && i < 24)
                    {
                        bKeyVector[i] = m_3DESKey3[i - 16];
                    }
                }

                try
                {
                    // 3DES step, #1, create crypto provider
                    m_obj3DESCryptoProvider = new TripleDESCryptoServiceProvider();

                    // #2, set key size
                    m_obj3DESCryptoProvider.KeySize = bKeyVector.Length * 8;

                    // #3, pass encryption key
                    m_obj3DESCryptoProvider.Key = bKeyVector;

                    // #4 set mode, electronic codebook
                    m_obj3DESCryptoProvider.Mode = System.Security.Cryptography.CipherMode.ECB;

                    // #5 set padding, PKCS7
                    m_obj3DESCryptoProvider.Padding = System.Security.Cryptography.PaddingMode.PKCS7;

                    try
                    {
                        m_objICryptoTransform = m_obj3DESCryptoProvider.CreateEncryptor();

                        // #6 provide source, tie to encryption provider (3DES)

                        m_OutgoingDataArray = m_objICryptoTransform.TransformFinalBlock(
                                myInputBytes, 0, myInputBytes.Length);

                        m_obj3DESCryptoProvider.Clear();

                    }
                    catch (ArgumentException ae)
                    {
                        m_StatusMessage = m_ClassNameDot + "EncryptData_3DES() TransformFinalBlock " +
                            m_ExceptCaughtMesg + ae.Message;
                    }

                    if (m_OutgoingDataArray != null)
                    {
                        // Base64 maps each 3 bytes to 4 characters with padding, so 16 cipher
                        // bytes become 24 characters. Decrypt expects this text back in
                        // IncomingData.
                        m_OutgoingDataString = Convert.ToBase64String(m_OutgoingDataArray,
                            0, m_OutgoingDataArray.Length);

                        m_EncryptedDataArray = m_OutgoingDataArray;

                        // The dump runs before bSuccess is set. An exception from it reaches the
                        // catch below, and the call returns false even though the output fields
                        // are already filled.
                        WriteResultToDebugFile("Encrypt Data", m_HardCodedInputValue, bKeyVector, m_EncryptedDataArray);

                        bSuccess = true;
                    }
                    else
                    {
                        // Appends with += so earlier StatusMessage text stays in front of this
                        // line.
                        m_StatusMessage += "\r\n" + m_ClassNameDot + "EncryptData_3DES() ResultArray is null";
                    }
                }
                catch (Exception ex)
                {
                    m_StatusMessage = m_ClassNameDot + "EncryptData_3DES() inner" + m_ExceptCaughtMesg + ex.Message;
                }
            }
            catch (Exception ex)
            {
                m_StatusMessage = m_ClassNameDot + "EncryptData_3DES()" + m_ExceptCaughtMesg + ex.Message;
            }
            finally
            {
                DisposeCryptoProviders();
            }

            return bSuccess;
        }

        /// <summary>
        /// Decrypt using Triple DES CSP the byte array passed in as input
        /// </summary>
        /// <returns>(bool)</returns>
        private bool DecryptData_3DES()
        {
            bool bSuccess = false;
            byte[] myInputBytes = null;
            byte[] bKeyVector = null;

            try
            {
                // TestInputToDecrypt takes precedence over IncomingData. Otherwise IncomingData
                // must be valid Base64; a FormatException goes to the outer catch and a false
                // return.
                myInputBytes = m_TestInputToDecrypt ?? Convert.FromBase64String(m_IncomingData);

                bKeyVector = new byte[24];

                for (int i = 0; i < 24; i++)
                {
                    if (i < 8)
                    {
                        bKeyVector[i] = m_3DESKey1[i];
                    }
                    else if (i >= 8 && i < 16)
                    {
                        bKeyVector[i] = m_3DESKey2[i - 8];
                    }
                    else if (i >= 16 && i < 24)
                    {
                        bKeyVector[i] = m_3DESKey3[i - 16];
                    }
                }

                try
                {
                    // 3DES step, #1, create crypto provider
                    m_obj3DESCryptoProvider = new TripleDESCryptoServiceProvider();


                    // #2, set key size
                    m_obj3DESCryptoProvider.KeySize = bKeyVector.Length * 8;


                    // #3, pass encryption key
                    m_obj3DESCryptoProvider.Key = bKeyVector;


                    // #4 set mode, electronic codebook
                    m_obj3DESCryptoProvider.Mode = System.Security.Cryptography.CipherMode.ECB;


                    // #5 set padding, PKCS7
                    m_obj3DESCryptoProvider.Padding = System.Security.Cryptography.PaddingMode.PKCS7;


                    // #6 provide source, tie to encryption provider (3DES)
                    m_objICryptoTransform =
                        m_obj3DESCryptoProvider.CreateDecryptor();


                    // Input whose length is not a multiple of 8, or whose last block does not
                    // unpad under PKCS7 (as usually happens with a wrong key), throws
                    // CryptographicException, which the inner catch handles.
                    m_OutgoingDataArray =
                        m_objICryptoTransform.TransformFinalBlock(
                            myInputBytes, 0, myInputBytes.Length);

                    m_obj3DESCryptoProvider.Clear();

                    if (m_OutgoingDataArray != null)
                    {
                        // Uses the same UseUTF8 choice as encryption to turn the plain bytes back
                        // into text.
                        if (m_UseUTF8)
                            m_OutgoingDataString = UTF8Encoding.UTF8.GetString(m_OutgoingDataArray);
                        else
                            m_OutgoingDataString = objASCIIEncoding.GetString(m_OutgoingDataArray);

                        m_DecryptedDataArray = m_OutgoingDataArray;

                        // Unlike the encrypt path, the dump here lists the actual cipher bytes as
                        // input.
                        WriteResultToDebugFile("Decrypt Data", myInputBytes, bKeyVector, m_DecryptedDataArray);

                        bSuccess = true;
                    }
                    else
                    {
                        m_StatusMessage = m_ClassNameDot + "DecryptData_3DES() ResultArray is null";
                    }
                }
                catch (Exception ex)
                {
                    m_StatusMessage = m_ClassNameDot + "DecryptData_3DES() inner" + m_ExceptCaughtMesg + ex.Message;
                }
            }
            catch (Exception ex)
            {
                m_StatusMessage = m_ClassNameDot + "DecryptData_3DES()" + m_ExceptCaughtMesg + ex.Message;
            }
            finally
            {
                DisposeCryptoProviders();
            }

            return bSuccess;
        }

        /// <summary>
        /// Builds one text block listing each input and output byte in hex, with the key shown only
        /// by its length, then hands it to EVVETIATools.WriteToDebugFile. Null arrays would throw;
        /// both callers pass filled arrays.
        /// </summary>
        private void WriteResultToDebugFile(string calledFrom, byte[] inputData, byte[] keyData, byte[] outgoingData)
        {
            string dbgFileMsg = String.Empty;
            int index = 0;

            dbgFileMsg = "\r\n ***** Called From: " + calledFrom + " *****\r\n\r\n";
            dbgFileMsg = dbgFileMsg + "  - inputData byte array length: " + inputData.Length.ToString() + "\r\n";
            for (index = 0; index < inputData.Length; index++)
            {
                // {0:X} has no width, so byte 5 prints as 0x5 and byte 171 as 0xAB.
                dbgFileMsg = dbgFileMsg + "    - inputData[" + index.ToString() + "] = 0x" + String.Format("{0:X}", inputData[index]) + "\r\n";
            }
            dbgFileMsg = dbgFileMsg + "\r\n";

            index = 0;
            dbgFileMsg = dbgFileMsg + "  - keyData byte array length: " + keyData.Length.ToString() + "\r\n";
            dbgFileMsg = dbgFileMsg + "\r\n";

            index = 0;
            dbgFileMsg = dbgFileMsg + "  - outgoingData byte array length: " + outgoingData.Length.ToString() + "\r\n";
            for (index = 0; index < outgoingData.Length; index++)
            {
                dbgFileMsg = dbgFileMsg + "    - outgoingData[" + index.ToString() + "] = 0x" + String.Format("{0:X}", outgoingData[index]) + "\r\n";
            }

            dbgFileMsg = dbgFileMsg + "\r\n******************************************************************************";
            EVVETIATools.WriteToDebugFile(dbgFileMsg);
        }

        #endregion Private Functions 
    }
}
