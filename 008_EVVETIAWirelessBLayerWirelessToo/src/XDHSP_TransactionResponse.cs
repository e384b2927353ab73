/*
 * Represents the response that reports how a transaction ended: a transaction ID plus a one-byte
 * status from eTransactionStatus. MapFromAttributs decodes incoming attribute bytes, ID 0xF000
 * into TransactionID and ID 0x2800 into TransactionStatus. MapToAttributs encodes only the status
 * back out. JsonSerialization and JsonDeserialization convert the object to and from JSON with
 * DataContractJsonSerializer, and TransactionStatus is the data member declared here.
 */
namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Json;
    using System.Text;

    [DataContract(Name = "XDHSP_TransactionResponse")]
    [Serializable]
    public class XDHSP_TransactionResponse : XDHSP
    {

    /// <summary>
    /// Builds the response for the given message ID, then selects the EPlex translator through
    /// Init.
    /// </summary>
    public XDHSP_TransactionResponse(eLegacyMessageClass eMessageID) : base(eMessageID)
        { Init(eWirelessTechnology.EPlex); }//! Construct this base class object with the supplied message ID and mapping

        protected override void Init(eWirelessTechnology eWTech)
        {
            base.Init(eWTech);
        }

        /// <summary>
        /// Serialize this object into a JSON string
        /// </summary>
        /// <returns></returns>
        public string JsonSerialization()
        {
            string strRsp = string.Empty;
            try
            {
                using (MemoryStream stream1 = new MemoryStream())
                {
                    // Serializes with the runtime type and returns the UTF-8 text of the stream.
                    // Failures come back wrapped, with the original as InnerException.
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(this.GetType());
                    ser.WriteObject(stream1, this);
                    strRsp = Encoding.UTF8.GetString(stream1.ToArray());
                }
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("XDHSP_TransactionResponse:JsonSerialization failed: ", ex);
            }

            return strRsp;
        }


        /// <summary>
        /// Deserialize JSON string into an object instance
        /// </summary>
        /// <param name="jsonString"></param>
        /// <returns></returns>
        public static XDHSP_TransactionResponse JsonDeserialization(string jsonString)
        {
            XDHSP_TransactionResponse eClass = null;
            try
            {
                // The byte buffer is sized from the UTF-8 byte count of the whole string. A null
                // argument throws and is rewrapped like any other failure.
                byte[] bytes = new byte[Encoding.UTF8.GetByteCount(jsonString)];
                Encoding.UTF8.GetBytes(jsonString,
                                          0,
                                          jsonString.Length,
                                          bytes,
                                          0);
                using (MemoryStream ms = new MemoryStream(bytes))
                {
                    // Deserialization does not run the constructor or field initializers. So JSON
                    // without TransactionStatus yields COMPLETED_OK (0), not UNDEFINED.
                    DataContractJsonSerializer deserializer = new DataContractJsonSerializer(typeof(XDHSP_TransactionResponse));
                    eClass = (XDHSP_TransactionResponse)deserializer.ReadObject(ms);
                }
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("XDHSP_TransactionResponse:JsonDeserialization failed: ", ex);
            }
            return eClass;
        }


        #region ENUMERATIONS
        /// <summary>
        /// Attribute IDs this message handles. Neither translation method matches ESGIP_TRANSNONE.
        /// </summary>
        public enum eTransactionResponse
        {
            ESGIP_TRANSID = 0xF000,
            ESGIP_TRANSSTATUS = 0x2800,
            ESGIP_TRANSNONE = 0x2000
        };
        #endregion ENUMERATIONS

        /// <summary>
        /// Returns all three eTransactionResponse members as an Array; the local only supplies the
        /// enum type.
        /// </summary>
        protected override Array ClassAttributeEnumType()
        {
            eTransactionResponse eType = eTransactionResponse.ESGIP_TRANSNONE;
            return Enum.GetValues(eType.GetType());
        }

        #region Transaction status
        public enum eTransactionStatus
        {                        /*VALUE ==      DESCRIPTION*/
           COMPLETED_OK =           0,        /**< @brief Completed OK.                                               */
           EXPIRED =                1,        /**< @brief Request expired, no response.                              */
           NO_END_DEVICE =          2,        /**< @brief End device not available.                                  */
           TX_FAILURE =             3,        /**< @brief Transmission error.                                        */
           BUSY =                   4,        /**< @brief Busy, try later.                                           */
           CMD_REJECTED =           5,        /**< @brief Device rejected command.                                   */
           LOW_BATT =               6,        /**< @brief End device low batt - programing may be inhibited.         */
           UNDEFINED =             99,        /**< @brief Transaction Not yet complete.                              */
        };
        #endregion Transaction status

        #region ATTRIBUTES
        /// <summary>
        /// Without EmitDefaultValue false, the status is always written to JSON as its numeric
        /// value; for example, BUSY is written as 4.
        /// </summary>
        [DataMemberAttribute(Name = "TransactionStatus")]
        public eTransactionStatus TransactionStatus
        {
            get { return m_eTransactionStatus; }
            set { m_eTransactionStatus = value; }
        }
        /// <summary>
        /// New instances start as UNDEFINED (99) until a status attribute is decoded or the
        /// property is set.
        /// </summary>
        private eTransactionStatus m_eTransactionStatus = eTransactionStatus.UNDEFINED;

        #endregion ATTRIBUTES


        protected override int GetMessageItemCT()
        {
            return 1;
        }

        #region ATTRIBUTE TRANSLATION METHODS
        /// <summary>
        /// Decodes one incoming attribute. Other IDs are ignored, and the method still returns
        /// true.
        /// </summary>
        protected override Boolean MapFromAttributs(ushort ID, object oData, UInt16 iIndex)
        {
            Boolean bStatus = true;
            try
            {
                if (ID == (ushort)(eTransactionResponse.ESGIP_TRANSID)) //DataType  Attrib ID 15:00
                {
                    byte[] by = (byte[])oData;
                    object x5 = this.TransactionID;
                    // Reads as many bytes as the marshalled size of TransactionID and converts the
                    // boxed result back to UInt32.
                    DeSerialize(ref by, Marshal.SizeOf(this.TransactionID), this.TransactionID.GetType(), ref x5);
                    this.TransactionID = Convert.ToUInt32(x5);
                    bStatus = true;
                }
                else if (ID == (ushort)(eTransactionResponse.ESGIP_TRANSSTATUS))
                {
                    byte[] by = (byte[])oData;
                    byte n = 0;
                    object x5 = n;
                    // The status is read as exactly one byte and cast to eTransactionStatus
                    // without a range check. So byte 4 becomes BUSY, and an unlisted byte such as
                    // 7 is stored as that number.
                    DeSerialize(ref by, 1, n.GetType(), ref x5);
                    n = Convert.ToByte(x5);
                    this.TransactionStatus = ((XDHSP_TransactionResponse.eTransactionStatus)n);
                }
            }
            catch (Exception Excpt)
            {
                bStatus = false;
                throw new Exception("XDHSP_TransactionResponse:MapFromAttributs failed: ", Excpt);
            }
            return bStatus;
        }

        /// <summary>
        /// Only the status is encoded, as an 8-bit bitmap holding the enum's numeric value; for
        /// example, LOW_BATT goes out as byte 6. Every other ID, including ESGIP_TRANSID, returns
        /// false and leaves oData and AType untouched.
        /// </summary>
        protected override Boolean MapToAttributs(UInt16 ID, ref object oData, ref eAttributeTypes AType, UInt16 iIndex)
        {
            Boolean bStatus = true;
            try
            {

                switch (ID)
                {
                    case ((ushort)(eTransactionResponse.ESGIP_TRANSSTATUS)):
                        {//BITMAP
                            AType = eAttributeTypes.ZCL_BITMAP8_ATTRIBUTE_TYPE;
                            byte eValue = (byte)this.TransactionStatus;
                            oData = eValue;
                        }break;
                    default:
                        {
                            bStatus = false;
                        }break;
                }
            }
            catch (Exception Excpt)
            {
                bStatus = false;
                throw new Exception("XDHSP_TransactionResponse:MapToAttributs failed: ", Excpt);
            }
            return bStatus;
        }
        #endregion ATTRIBUTE TRANSLATION METHODS

    }//class
}
