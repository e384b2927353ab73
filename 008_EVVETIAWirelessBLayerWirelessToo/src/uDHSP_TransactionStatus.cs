/*
 * Carries the outcome of a transaction (a status, an error code and an error text) between
 * attribute form and JSON. MapFromAttributs decodes one attribute at a time into these properties,
 * plus the transaction ID under 0xF000. MapToAttributs reads one property back with its ZCL type,
 * and the message always counts as a single item. Two private converters translate between the
 * local status enum and the namespace-level eTransactionStatus.
 */
using EVVETIA.Wireless.BLayer.WirelessTools;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    [DataContract(Name = "uDHSP_TransactionStatus")]
    [Serializable]
    public class uDHSP_TransactionStatus : uDHSP
    {
        /// <summary>
        /// Enumeration for Transaction Response
        /// </summary>
        public enum eTransactionResponse
        {
            /// <summary>
            /// ClassAttributeEnumType hands out all five of these. ESGIP_TRANSID is decoded before
            /// the switch, and ESGIP_NODE_ID falls to the default branch in both mapping methods.
            /// </summary>
            ESGIP_TRANSID = 0xF000,
            ESGIP_TRANSSTATUS = 0x8000,
            ESGIP_ERRORCODE = 0x8001,
            ESGIP_ERRORSTRING = 0x8002,
            ESGIP_NODE_ID = 0x8003,
        };

        /// <summary>
        /// Enumeration for Transaction Status
        /// </summary>
        public enum eTransactionStatus
        {
            /// <summary>
            /// Decoded from a single byte, so an unlisted byte such as 5 becomes an unnamed value.
            /// Undefined (99) is also the field's initial value.
            /// </summary>
            Success = 0x00,
            Timeout,
            Failed,
            Undefined = 99
        };

        /// <summary>
        /// Enumeration for Error Code
        /// </summary>
        public enum eErrorCode
        {
            /// <summary>
            /// The members after TRANS_ERROR_NONE take 1 through 7 in order. Decoding casts any
            /// 32-bit number into this type, so unlisted codes pass through unnamed.
            /// </summary>
            TRANS_ERROR_NONE = 0,
            TRANS_TIMEOUT,
            TRANS_INVALID_DEVICE,
            TRANS_INVALID_REQUEST,
            TRANS_NO_ZIGBEE_NETWORK,
            TRANS_CONFIG_ERROR,
            TRANS_INVALID_PARAMETERS,
            TRANS_FIRMWARE_DOWNLOAD_ERROR,
            UNDEFINED = 99,
        }

        #region Class properties
        /// <summary>
        /// The initializer does not run on JsonDeserialization, which skips constructors. This
        /// member has no EmitDefaultValue = false, though, so JSON written by JsonSerialization
        /// always contains it.
        /// </summary>
        private eTransactionStatus m_eTransactionStatus = eTransactionStatus.Undefined;
        [DataMember(Name = "TransactionStatus")]
        public eTransactionStatus TransactionStatus
        {
            get
            {
                return m_eTransactionStatus;
            }
            set
            {
                m_eTransactionStatus = value;
            }
        }

        private eErrorCode m_ErrorCode;
        [DataMember(Name = "ErrorCode")]
        public eErrorCode ErrorCode
        {
            get
            {
                return m_ErrorCode;
            }
            set
            {
                m_ErrorCode = value;
            }
        }

        /// <summary>
        /// Starts as empty text. EmitDefaultValue = false omits only null, so an empty string is
        /// still written. A deserialized instance whose JSON lacks this member keeps null, and
        /// Encoding.GetBytes in MapToAttributs then throws on it.
        /// </summary>
        private string m_ErrorString = string.Empty;
        [DataMember(Name = "ErrorString", EmitDefaultValue = false)]
        public string ErrorString
        {
            get
            {
                return m_ErrorString;
            }
            set
            {
                m_ErrorString = value;
            }
        }
        #endregion

        /// <summary>
        /// DHSP-TRANS constructor
        /// </summary>
        /// <param name="eMessageID"></param>
        /// <param name="eWTech"></param>
        public uDHSP_TransactionStatus(eMultiSegmentMessageClass eMessageID, eWirelessTechnology eWTech)
            : base(eMessageID, eWTech)
        {
            Init(eWTech);
        }

        /// <summary>
        /// Initialize the transaction class property
        /// </summary>
        /// <param name="eWTech"></param>
        protected override void Init(eWirelessTechnology eWTech)
        {
            base.Init(eWTech);
        }

        /// <summary>
        /// JSON Serialize the instance
        /// </summary>
        /// <returns></returns>
        public string JsonSerialization()
        {
            string jsonString = String.Empty;

            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    // Uses the runtime type, so only DataMember properties are written, then
                    // decodes the UTF-8 bytes to a string. Any failure is wrapped with the
                    // original as InnerException.
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(GetType());
                    ser.WriteObject(stream, this);
                    jsonString = Encoding.UTF8.GetString(stream.ToArray());
                }
            }
            catch (Exception e)
            {
                throw new Exception("uDHSP_TransactionStatus:JsonSerialization failed: ", e);
            }

            return jsonString;
        }

        /// <summary>
        /// JSON Deserialization to instance object
        /// </summary>
        /// <param name="jsonString"></param>
        /// <returns></returns>
        public static uDHSP_TransactionStatus JsonDeserialization(string jsonString)
        {
            uDHSP_TransactionStatus mytemp = null;
            try
            {
                // A null string makes GetByteCount throw, and the error is reported through the
                // wrapped exception.
                var requestBytes = new byte[Encoding.UTF8.GetByteCount(jsonString)];
                Encoding.UTF8.GetBytes(jsonString, 0, jsonString.Length, requestBytes, 0);

                using (MemoryStream stream = new MemoryStream(requestBytes))
                {

                    DataContractJsonSerializer obj = new DataContractJsonSerializer(typeof(uDHSP_TransactionStatus));
                    mytemp = ((uDHSP_TransactionStatus)obj.ReadObject(stream));
                }

            }
            catch (Exception e)
            {
                throw new Exception("uDHSP_TransactionStatus:JsonDeserialization failed: ", e);
            }
            return mytemp;
        }


        /// <summary>
        /// Returns all five eTransactionResponse values sorted by value, so 0x8000 through 0x8003
        /// come before 0xF000.
        /// </summary>
        protected override Array ClassAttributeEnumType()
        {
            eTransactionResponse eValue = eTransactionResponse.ESGIP_TRANSSTATUS;

            return Enum.GetValues(eValue.GetType());
        }


        /// <summary>
        /// Internal method to retrieve number of elements in the collection
        /// </summary>
        /// <returns></returns>
        protected override int GetMessageItemCT()
        {
            // Always one item, since there is no list of records.
            return 1;
        }

        /// <summary>
        /// Internal method to map all the messages
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="oData"></param>
        /// <param name="iIndex"></param>
        /// <returns></returns>
        protected override bool MapFromAttributs(ushort ID, object oData, ushort iIndex)
        {
            bool bret = true;

            try
            {
                // Returns true or throws. Unlisted IDs, ESGIP_NODE_ID among them, are ignored.
                if (ID == 0xF000)
                {
                    var vTemp = (byte[])oData;
                    object ctemp = TransactionID;
                    DeSerialize(ref vTemp, Marshal.SizeOf(TransactionID), TransactionID.GetType(), ref ctemp);
                    TransactionID = Convert.ToUInt32(ctemp);
                    bret = true;
                }
                else
                {
                    eTransactionResponse eType = (eTransactionResponse)ID;
                    switch (eType)
                    {
                        case eTransactionResponse.ESGIP_TRANSSTATUS:
                            Byte[] pTempData = (Byte[])oData;
                            Byte cTemp = 0;
                            object itemp1 = cTemp;
                            // Exactly one byte is read. For example, 0x02 casts to Failed and 0x63
                            // to Undefined.
                            DeSerialize(ref pTempData, 1, cTemp.GetType(), ref itemp1);
                            cTemp = Convert.ToByte(itemp1);
                            TransactionStatus = (eTransactionStatus)cTemp;
                            break;

                        case eTransactionResponse.ESGIP_ERRORCODE:
                            pTempData = (Byte[])oData;
                            UInt32 ctemp = 0;
                            object itemp2 = ctemp;
                            // Four bytes are read as a UInt32 and cast to eErrorCode; for example,
                            // 6 becomes TRANS_INVALID_PARAMETERS.
                            DeSerialize(ref pTempData, 4, ctemp.GetType(), ref itemp2);
                            ErrorCode = (eErrorCode)Convert.ToUInt32(itemp2);
                            break;

                        case eTransactionResponse.ESGIP_ERRORSTRING:
                            // account for terminator char and offset
                            // strip off all the padding
                            byte[] SA_Ascii = (byte[])oData;
                            // Scans back from the last byte past zero bytes, so only trailing
                            // zeros are dropped and zeros inside the text stay. Example:
                            // 'O','K',0,0 starts iLen at 3, stops at 1, then reaches 2 after the
                            // increment, so two bytes are kept. An all-zero or empty buffer ends
                            // at 0 and yields an empty string.
                            int iLen = SA_Ascii.Length - 1;

                            while (iLen >= 0 && SA_Ascii[iLen] == 0)
                                iLen--;

                            // Turns the index of the last non-zero byte into a length.
                            iLen++;

                            byte[] buf = new byte[iLen];
                            for (int i = 0; i < buf.Length; i++)
                            {
                                buf[i] = SA_Ascii[i];
                            }
                            // Decoded as UTF-8, which reads plain ASCII bytes unchanged.
                            ErrorString = Encoding.UTF8.GetString(buf);
                            break;

                        default:
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                bret = false;
                throw new Exception("uDHSP_TransactionStatus:MapFromAttributs failed: ", e);
            }
            return bret;
        }

        /// <summary>
        /// Internal method to map all the attribute values
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="oData"></param>
        /// <param name="AType"></param>
        /// <param name="iIndex"></param>
        /// <returns></returns>
        protected override bool MapToAttributs(ushort ID, ref object oData, ref eAttributeTypes AType, ushort iIndex)
        {
            bool bret = true;

            try
            {
                // Unlisted IDs, ESGIP_TRANSID and ESGIP_NODE_ID among them, return false with
                // oData and AType unchanged.
                eTransactionResponse eAttrib = (eTransactionResponse)ID;
                switch (eAttrib)
                {
                    case eTransactionResponse.ESGIP_TRANSSTATUS:
                        // The status goes out as a one-byte bitmap holding the enum's number; for
                        // example, Undefined is sent as 99.
                        AType = eAttributeTypes.ZCL_BITMAP8_ATTRIBUTE_TYPE;
                        byte B = (byte)TransactionStatus;
                        oData = B;
                        break;
                    case eTransactionResponse.ESGIP_ERRORCODE:
                        // The enum is widened to a UInt32, matching the 32-bit width read on
                        // decode.
                        oData = Convert.ToUInt32(ErrorCode);
                        AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                        break;
                    case eTransactionResponse.ESGIP_ERRORSTRING:
                        // ASCII fill
                        byte[] bb = Encoding.UTF8.GetBytes(ErrorString);
                        oData = bb;
                        AType = eAttributeTypes.ZCL_CHAR_STRING_ATTRIBUTE_TYPE;
                        break;
                    default:
                        bret = false;
                        break;
                }
            }
            catch (Exception e)
            {
                bret = false;
                throw new Exception("uDHSP_TransactionStatus:MapToAttributs failed: ", e);
            }
            return bret;
        }

        /// <summary>
        /// Method to convert the local copy of TransactionStatus to the wireless tools TransactionStatus.
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        private EVVETIA.Wireless.BLayer.WirelessTools.eTransactionStatus WirelessToolsStatusConverter(uDHSP_TransactionStatus.eTransactionStatus status)
        {
            // Maps the three named outcomes across, with Timeout becoming TimeOut. Undefined and
            // any unnamed value become None.
            switch (status)
            {
                case eTransactionStatus.Success:
                    return EVVETIA.Wireless.BLayer.WirelessTools.eTransactionStatus.Success;
                case eTransactionStatus.Timeout:
                    return EVVETIA.Wireless.BLayer.WirelessTools.eTransactionStatus.TimeOut;
                case eTransactionStatus.Failed:
                    return EVVETIA.Wireless.BLayer.WirelessTools.eTransactionStatus.Failed;
                default:
                    return EVVETIA.Wireless.BLayer.WirelessTools.eTransactionStatus.None;
            }
        }

        /// <summary>
        /// Method to convert the wireless tools TransactionStatus to the local copy of TransactionStatus
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        private eTransactionStatus StatusConverter(EVVETIA.Wireless.BLayer.WirelessTools.eTransactionStatus status)
        {
            // Inverse mapping: anything other than Success, TimeOut and Failed, None included,
            // becomes Undefined. So Undefined passed through both converters comes back as
            // Undefined.
            switch (status)
            {
                case EVVETIA.Wireless.BLayer.WirelessTools.eTransactionStatus.Success:
                    return eTransactionStatus.Success;
                case EVVETIA.Wireless.BLayer.WirelessTools.eTransactionStatus.TimeOut:
                    return eTransactionStatus.Timeout;
                case EVVETIA.Wireless.BLayer.WirelessTools.eTransactionStatus.Failed:
                    return eTransactionStatus.Failed;
                default:
                    return eTransactionStatus.Undefined;
            }
        }
    }
}
