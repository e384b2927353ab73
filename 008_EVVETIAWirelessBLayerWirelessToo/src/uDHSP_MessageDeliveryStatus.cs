/*
 * Holds one delivery status report from the gateway: a one-byte delivery status, the gateway MAC
 * bytes and the inherited TransactionID. MapFromAttributs takes one attribute ID with its raw
 * bytes per call and decodes it into these fields. MapToAttributs hands each field back with its
 * ZCL attribute type. ClassAttributeEnumType supplies the attribute IDs, and GetMessageItemCT
 * reports a single item. The object also converts to and from JSON through
 * DataContractJsonSerializer, and any failure comes back as an Exception that names this class.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Runtime.Serialization.Json;
using System.IO;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    /// <summary>
    /// This File define the structure for the message delivery status sent from the Gateway.
    /// </summary>
    [Serializable]
    [DataContract(Name = "uDHSP_MessageDeliveryStatus")]
    [SuppressMessage("Microsoft.Usage", "CA2237:MarkISerializableTypesWithSerializable")] 
    public class uDHSP_MessageDeliveryStatus : uDHSP
    {
        #region Messaage Enum Handling

        /// <summary>
        /// Attribute IDs for this message. Both mappers cast the incoming UInt16 to this enum, so
        /// any other number falls to their default branch. ESGIP_GWYCONNNONE is listed by
        /// ClassAttributeEnumType, but neither mapper handles it.
        /// </summary>
        public enum eMessageDeliveryStatus
        {
            ESGIP_GWYMAC = 0x2801,  //Target of gateway. 
            ESGIP_MSGDELIVSTATUS = 0x2802, //Message Delivery Status
            ESGIP_MSGTRANSID = 0x2803, //Message Transaction ID
            ESGIP_GWYCONNNONE = 0x2000 //DEFAULT VALUE 
        }

        #endregion

        #region Wire Format

        #region ESGIP_MSGDELIVSTATUS

        /// <summary>
        /// Values of the one-byte status field, which is stored as the byte itself, so
        /// MSG_ACKFAILED travels as 0x04. A received byte that matches no member, such as 0x03,
        /// still casts into this type and is kept as that number.
        /// </summary>
        public enum eDeliveryStatus
        {
            DELIVEREDTOHUB = 0x00, //Message delivered to hub
            HUB_OFFLINE = 0x01, //Message was not delivered before hub went offline/dead/invalid
            MSG_EXPIRED = 0x02, //Message expired before delivery
            MSG_ACKFAILED = 0x04, //Message acknowledgement failed
            UNDEFINED = 0x99 //Undefined. 
        }

        /// <summary>
        /// Starts as UNDEFINED only for objects built by the constructor. JsonDeserialization does
        /// not run field initializers, so JSON without DeliveryStatus leaves this at 0, which reads
        /// as DELIVEREDTOHUB.
        /// </summary>
        private eDeliveryStatus m_eDeliveryStatus = eDeliveryStatus.UNDEFINED; //Member variable holding delivery status.

        [DataMember(Name = "DeliveryStatus")]
        public eDeliveryStatus DeliveryStatus
        {
            set { m_eDeliveryStatus = value; }
            get { return (m_eDeliveryStatus); }
        }

        #endregion //ESGIP_MSGDELIVSTATUS

        #region ESGIP_GWYMAC

        /// <summary>
        /// This is an 6 byte character array member.
        /// </summary>
        private Byte[] m_GWYMAC = new Byte[6]; //Keeps track of MAC ID

        /// <summary>
        /// The setter keeps the caller's array itself and does not check its length. An array of
        /// any length, or null, is accepted, and later changes to that array show up here and in
        /// MapToAttributs.
        /// </summary>
        [DataMember(Name = "GWYMAC")]
        public Byte[] GWYMAC
        {
            set { m_GWYMAC = value; }
            get { return (m_GWYMAC); }
        }

        #endregion //ESGIP_GWYMAC

        #endregion //Wire Format

        #region overrides

        /// <summary>
        /// Passes the message class and the wireless technology to the base constructor, then runs
        /// Init with the same technology.
        /// </summary>
        public uDHSP_MessageDeliveryStatus(eMultiSegmentMessageClass eMessageID, eWirelessTechnology eWTech)
            : base(eMessageID, eWTech)
        {
            Init(eWTech);
        }

        protected override void Init(eWirelessTechnology eWTech)
        {
            base.Init(eWTech);
        }

        #endregion

        #region JSON Handling

        /// <summary>
        /// Serialize the Current Object.
        /// </summary>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Security", "CA2116:AptcaMethodsShouldOnlyCallAptcaMethods", Justification = "Morgan Reyes - Code is Stable")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Morgan Reyes - Code is Stable")]
        [SuppressMessage("Microsoft.Performance", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Text.Encoding.GetString(System.Byte[])", Justification = "Morgan Reyes - Code is Stable")]
        [SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.Text.Encoding.GetString(System.Byte[])", Justification = "Morgan Reyes - Code is Stable")]
        public string JsonSerialization()
        {
            // Builds the serializer for the runtime type, so only DataMember members appear:
            // DeliveryStatus as a number and GWYMAC as an array of numbers. The output is decoded
            // as UTF-8, the encoding the serializer writes, and any failure is rethrown with the
            // original as InnerException.
            string sJsonString = String.Empty;
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    DataContractJsonSerializer ojsSerializer = new DataContractJsonSerializer(this.GetType());
                    ojsSerializer.WriteObject(ms, this);
                    // ToArray returns only the bytes written, not the stream's spare capacity, so
                    // the text has no trailing zero characters.
                    sJsonString = Encoding.UTF8.GetString(ms.ToArray());
                }
            }
            catch(Exception ex)
            {
                throw new Exception("uDHSP_MessageDeliveryStatus:JsonSerialization failed: ",ex);
            }
            return sJsonString;
        }

        /// <summary>
        /// DeSerialize the Json string to MemoryStream
        /// </summary>
        /// <param name="jsonString"></param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Security", "CA2116:AptcaMethodsShouldOnlyCallAptcaMethods", Justification = "Morgan Reyes - Code is Stable")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Morgan Reyes - Code is Stable")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "EVVETIA.Wireless.BLayer.WirelessTools.uDHSP_Schedule.#JsonDeserialization(System.String)", Justification = "Morgan Reyes - Code is Stable")]
        [SuppressMessage("Microsoft.Performance", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Text.Encoding.GetBytes(System.String,System.Int32,System.Int32,System.Byte[],System.Int32)", Justification = "Morgan Reyes - Code is Stable")]
        [SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.Text.Encoding.GetBytes(System.String,System.Int32,System.Int32,System.Byte[],System.Int32)", Justification = "Morgan Reyes - Code is Stable")]
        public static uDHSP_MessageDeliveryStatus JsonDeserialization(string jsonString)
        {
            // Reverses JsonSerialization by encoding the text to UTF-8 and reading it back as this
            // exact type. A null string makes GetByteCount throw, and that error, like every other
            // failure, is rethrown wrapped.
            uDHSP_MessageDeliveryStatus oMessageDeliveryStatus = null;
            try
            {
                // GetByteCount sizes the buffer exactly, so a two-byte character such as é takes
                // two slots and GetBytes fills the array completely.
                Byte[] btJson = new Byte[Encoding.UTF8.GetByteCount(jsonString)];
                Encoding.UTF8.GetBytes(jsonString, 0, jsonString.Length, btJson, 0);

                using (MemoryStream ms = new MemoryStream(btJson))
                {
                    DataContractJsonSerializer ojsSerializer = new DataContractJsonSerializer(typeof(uDHSP_MessageDeliveryStatus));
                    // The serializer creates the object without calling the constructor, so Init
                    // does not run and fields missing from the JSON keep their type defaults.
                    oMessageDeliveryStatus = (uDHSP_MessageDeliveryStatus)ojsSerializer.ReadObject(ms);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("uDHSP_MessageDeliveryStatus:JsonDeserialization failed: ", ex);
            }

            return oMessageDeliveryStatus;
        }

        #endregion

        #region Protected Overrides

        protected override System.Array ClassAttributeEnumType()
        {
            // The local value serves only to name the enum type. Enum.GetValues sorts by value,
            // giving 0x2000, 0x2801, 0x2802, 0x2803.
            eMessageDeliveryStatus testEnum = eMessageDeliveryStatus.ESGIP_GWYCONNNONE;
            return (Array)Enum.GetValues(testEnum.GetType());
        }

        protected override int GetMessageItemCT()
        {
            // Only one set of fields exists, and both mappers ignore iIndex.
            return 1;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Morgan Reyes - Code is Stable")]
        protected override bool MapFromAttributs(UInt16 ID, object oData, UInt16 iIndex)
        {
            // Decodes one received attribute into this object and returns true, also for IDs it
            // ignores. oData must be a byte array; any other type, or a decode error, surfaces as
            // a wrapped exception rather than a return value.
            bool iReturnStatus = true;
            try
            {
                eMessageDeliveryStatus eCmdId = (eMessageDeliveryStatus)ID;
                switch (eCmdId)
                {
                    case eMessageDeliveryStatus.ESGIP_MSGDELIVSTATUS:
                        {
                            byte[] tById = (byte[])oData;
                            // The zero byte only supplies the target type and size. Marshal.SizeOf
                            // of a byte is 1, so one byte is read from tById.
                            byte tByVal = (byte)(0);
                            object tByVal2 = (object)tByVal;
                            uDHSP.DeSerialize(ref tById, (int)Marshal.SizeOf(tByVal), tByVal.GetType(), ref tByVal2);
                            tByVal = (byte)Convert.ToByte(tByVal2);
                            // The cast does not check the range; see eDeliveryStatus.
                            DeliveryStatus = (eDeliveryStatus)tByVal;
                            break;
                        }
                    case eMessageDeliveryStatus.ESGIP_GWYMAC:
                        {
                            this.GWYMAC = new byte[6];
                            // The received array replaces the one allocated on the line before,
                            // and it is kept without any check against six bytes.
                            this.GWYMAC =  (Byte[])oData;
                            break;
                        }
                    case eMessageDeliveryStatus.ESGIP_MSGTRANSID:
                        {
                            byte[] tById = (byte[])oData;
                            // The current TransactionID is boxed so that DeSerialize gets the type
                            // and size to read. The decoded value comes back through tByVal2.
                            object tByVal2 = (object)TransactionID;
                            uDHSP.DeSerialize(ref tById, (int)Marshal.SizeOf(TransactionID), TransactionID.GetType(), ref tByVal2);
                            TransactionID = (uint)Convert.ToUInt32(tByVal2);
                            break;
                        }
                    // Unknown IDs, and ESGIP_GWYCONNNONE, leave the object unchanged and still
                    // return true.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                iReturnStatus = false;
                throw new Exception("eDHSP_GatewayConnectionStatus:MapFromAttributs failed: ", ex);
            }

            return (iReturnStatus);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Morgan Reyes - Code is Stable")]
        protected override bool MapToAttributs(UInt16 ID, ref object oData, ref eAttributeTypes AType, UInt16 iIndex)
        {
            // Returns the value and ZCL type for one ID, or false for IDs outside the three
            // fields. iIndex is not used.
            bool iReturnStatus = true;
            try
            {
                switch ((eMessageDeliveryStatus)ID)
                {
                    case eMessageDeliveryStatus.ESGIP_GWYMAC:
                        // Hands out the stored array itself, not a copy.
                        oData = (object)this.m_GWYMAC;
                        AType = eAttributeTypes.ZCL_OCTET_STRING_ATTRIBUTE_TYPE;
                        break;
                    case eMessageDeliveryStatus.ESGIP_MSGDELIVSTATUS:
                        AType = eAttributeTypes.ZCL_BITMAP8_ATTRIBUTE_TYPE;
                        // The enum goes out as its byte value, for example HUB_OFFLINE as 0x01 and
                        // UNDEFINED as 0x99.
                        byte bDeliveryStatus = (byte)this.DeliveryStatus;
                        oData = (object)bDeliveryStatus;
                        break;
                    case eMessageDeliveryStatus.ESGIP_MSGTRANSID:
                        AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                        uint iTransId = (uint)TransactionID;
                        oData = (object)iTransId;
                        break;
                    default:
                        // ESGIP_GWYCONNNONE and unknown IDs return false and leave oData and AType
                        // as passed in.
                        iReturnStatus = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                iReturnStatus = false;
                throw new Exception("uDHSP_MessageDeliveryStatus:MapToAttributs failed: ", ex);
            }
            return (iReturnStatus);
        }

        # endregion
 
    }
}
