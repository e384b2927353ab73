/*
 * Represents a ZAC request message carrying a 32-bit ZAC code, a 16-bit lock ID, a node ID and a
 * Zigbee MAC byte array, each tied to an attribute ID in eZACRequestAttributes. MapFromAttributs
 * decodes incoming attribute bytes into these properties, plus TransactionID for ID 0xF000.
 * MapToAttributs returns the value and ZCL type for one attribute ID. JsonSerialization and
 * JsonDeserialization convert the object to and from JSON, using the data members declared here:
 * ZigbeeMAC, LockZACID and LockID.
 */
namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    using System;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Json;
    using System.Runtime.InteropServices;
    using System.IO;
    using System.Text;

    [DataContract(Name = "XDHSP_ZACRequest")]
    [Serializable]
    public class XDHSP_ZACRequest : XDHSP
    {
        #region ENUMERATIONS
        public enum eZACRequestAttributes
        {
            ESGIP_LOCK_ZAC_CODE = 0x3100,
            ESGIP_LOCK_STATUS_LOCK_ID = 0x3101,
            ESGIP_LOCK_NODEID = 0x3102,
            ESGIP_LOCK_ZMAC = 0x3103,
            /// <summary>
            /// 0xFFFF serves as the placeholder member; neither translation method has a case for
            /// it.
            /// </summary>
            ESPIG_ZAC_NONE = 0xFFFF
        };
        #endregion ENUMERATIONS

        /// <summary>
        /// Returns all five eZACRequestAttributes members as an Array; the chosen local value only
        /// supplies the type.
        /// </summary>
        protected override Array ClassAttributeEnumType()
        {
            eZACRequestAttributes eType = eZACRequestAttributes.ESPIG_ZAC_NONE;
            return Enum.GetValues(eType.GetType());
        }
        private UInt32 m_LockZACID;
        private UInt16 m_LockID;
        /// <summary>
        /// With EmitDefaultValue false, a null ZigbeeMAC, a LockZACID of 0 and a LockID of 0 are
        /// all left out of the JSON.
        /// </summary>
        [DataMemberAttribute(Name = "ZigbeeMAC", EmitDefaultValue = false)]
        public byte[] ZigbeeMAC
        {
            get { return m_ZigbeeMAC; }
            set { m_ZigbeeMAC = value; }
        }
        private byte[] m_ZigbeeMAC;

        [DataMemberAttribute(Name = "LockZACID", EmitDefaultValue = false)]
        public UInt32 LockZACID
        {
            get { return m_LockZACID; }
            set { m_LockZACID = value; }
        }
        [DataMemberAttribute(Name = "LockID", EmitDefaultValue = false)]
        public UInt16 LockID
        {
            get { return m_LockID; }
            set { m_LockID = value; }
        }

        #region Constructors
        //!*******************************************************************************
        //!**
        //!** @brief XDHSP constructor.
        //!**
        //!** This constructor is used to create XDHSP objects on the PC.
        //!**
        //!** @param eMessageID. One of the enumerated XDHSP Message IDs. (Not
        //!**        the same as b-layer message IDs.)
        //!**
        //!*******************************************************************************
        public XDHSP_ZACRequest(eLegacyMessageClass eMessageID) : base(eMessageID)
        {
            //! Device Specific object - initialize translator to EPlex protocol.
            Init(eWirelessTechnology.EPlex);
        }

        protected override void Init(eWirelessTechnology eWTech)
        {
            //! In the base class merely set the technology translator
            base.Init(eWTech);
        }
        #endregion

        /// <summary>
        /// Serialize this object into a JSON string
        /// </summary>
        /// <returns></returns>
        public string JsonSerialization()
        {
            string strRsp = string.Empty;
            try
            {
                // Serializes with the runtime type and returns the stream contents decoded as
                // UTF-8. Any failure is wrapped, with the original as InnerException.
                using (MemoryStream stream1 = new MemoryStream())
                {
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(this.GetType());
                    ser.WriteObject(stream1, this);
                    strRsp = Encoding.UTF8.GetString(stream1.ToArray());
                }
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("XDHSP_ZACRequest:JsonSerialization failed: ", ex);
            }

            return strRsp;
        }


        /// <summary>
        /// Deserialize JSON string into an object instance
        /// </summary>
        /// <param name="jsonString"></param>
        /// <returns></returns>
        public static XDHSP_ZACRequest JsonDeserialization(string jsonString)
        {
            XDHSP_ZACRequest eClass = null;
            try
            {
                // Converts the string to its exact UTF-8 bytes before reading, and a null string
                // throws and is wrapped like other failures. The serializer builds the object
                // without running the constructor.
                byte[] bytes = new byte[Encoding.UTF8.GetByteCount(jsonString)];
                Encoding.UTF8.GetBytes(jsonString,
                                          0,
                                          jsonString.Length,
                                          bytes,
                                          0);
                using (MemoryStream ms = new MemoryStream(bytes))
                {
                    DataContractJsonSerializer deserializer = new DataContractJsonSerializer(typeof(XDHSP_ZACRequest));
                    eClass = (XDHSP_ZACRequest)deserializer.ReadObject(ms);
                }
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("XDHSP_ZACRequest:JsonDeserialization failed: ", ex);
            }
            return eClass;
        }


        /// <summary>
        /// Reports a fixed item count of one for this message.
        /// </summary>
        protected override int GetMessageItemCT()
        {
            return 1;
        }

        #region ATTRIBUTE TRANSLATION METHODS
        /// <summary>
        /// Decodes one incoming attribute into the matching property. ID 0xF000 is handled before
        /// the enum cast because it is not an eZACRequestAttributes member. IDs with no case,
        /// including ESPIG_ZAC_NONE, change nothing, and the method still returns true.
        /// </summary>
        protected override Boolean MapFromAttributs(ushort ID, object oData, UInt16 iIndex)
        {
            Boolean bStatus = true;

            try
            {
                if (ID == 0xF000) //DataType  Attrib ID 15:00
                {
                    byte[] by = (byte[])oData;
                    object x5 = this.TransactionID;
                    // Reads as many bytes as the marshalled size of TransactionID and converts the
                    // boxed result back to UInt32.
                    DeSerialize(ref by, Marshal.SizeOf(this.TransactionID), this.TransactionID.GetType(), ref x5);
                    this.TransactionID = Convert.ToUInt32(x5);
                    bStatus = true;
                }
                else
                {
                    // Casting any ushort to the enum succeeds even for unlisted values; those
                    // simply match no case below.
                    eZACRequestAttributes eAttribID = (eZACRequestAttributes)(ID);
                    switch (eAttribID)
                    {
                        case eZACRequestAttributes.ESGIP_LOCK_STATUS_LOCK_ID:
                            {// INT16U
                                byte[] by = (byte[])oData;
                                object x5 = this.LockID;
                                // LockID is a UInt16, so exactly 2 bytes (its marshalled size) are
                                // deserialized and converted back.
                                DeSerialize(ref by, Marshal.SizeOf(this.LockID), this.LockID.GetType(), ref x5);
                                this.LockID = Convert.ToUInt16(x5);
                            } 
                            break;

                        case eZACRequestAttributes.ESGIP_LOCK_NODEID:
                            {// INT16U
                                byte[] by = (byte[])oData;
                                object x5 = this.NodeID;
                                // NodeID's boxed current value supplies both the size and the
                                // target type, and the result is converted to UInt16.
                                DeSerialize(ref by, Marshal.SizeOf(this.NodeID), this.NodeID.GetType(), ref x5);
                                this.NodeID = Convert.ToUInt16(x5);
                            } 
                            break;

                        case eZACRequestAttributes.ESGIP_LOCK_ZAC_CODE:
                            {// INT32U
                                byte[] by = (byte[])oData;
                                object x5 = this.LockZACID;
                                // LockZACID is a UInt32, so 4 bytes are deserialized.
                                DeSerialize(ref by, Marshal.SizeOf(this.LockZACID), this.LockZACID.GetType(), ref x5);
                                this.LockZACID = Convert.ToUInt32(x5);
                            } 
                            break;

                        case eZACRequestAttributes.ESGIP_LOCK_ZMAC:
                            {// OCTET_STRING
                                byte[] ziMACArray = (byte[])oData;
                                // The received array is stored by reference with no length check,
                                // so later changes to that array show through ZigbeeMAC.
                                this.ZigbeeMAC = ziMACArray;
                            }
                            break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                bStatus = false;
                throw new System.Exception("XDHSP_ZACRequest:MapFromAttributs failed: ", ex);
            }
            return bStatus;
        }

        /// <summary>
        /// Returns the property value and its ZCL type for one attribute ID. Unlike
        /// MapFromAttributs, there is no case for 0xF000, so a TransactionID request returns false,
        /// as does any unlisted ID. In those cases oData and AType are left unchanged.
        /// </summary>
        protected override Boolean MapToAttributs(UInt16 ID, ref object oData, ref eAttributeTypes AType, UInt16 iIndex)
        {
            Boolean bStatus = true;
            try
            {
                eZACRequestAttributes eAttribID = (eZACRequestAttributes)(ID);
                switch (eAttribID)
                {
                    case eZACRequestAttributes.ESGIP_LOCK_STATUS_LOCK_ID:
                        {// INT16U
                            oData = this.LockID;
                            AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                        } break;

                    case eZACRequestAttributes.ESGIP_LOCK_NODEID:
                        {// INT16U
                            oData = this.NodeID;
                            AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                        } break;

                    case eZACRequestAttributes.ESGIP_LOCK_ZAC_CODE:
                        {// INT32U
                            oData = this.LockZACID;
                            AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                        } break;

                    case eZACRequestAttributes.ESGIP_LOCK_ZMAC:
                        {// OCTET_STRING
                            // If ZigbeeMAC was never set, oData becomes null while the type is
                            // still reported as an octet string.
                            oData = this.ZigbeeMAC;
                            AType = eAttributeTypes.ZCL_OCTET_STRING_ATTRIBUTE_TYPE;
                        } break;

                    default:
                        {
                            bStatus = false;
                        } break;
                }
            }
            catch (System.Exception ex)
            {
                bStatus = false;
                throw new System.Exception("XDHSP_ZACRequest:MapToAttributs failed: ", ex);
            }
            return bStatus;
        }
        #endregion ATTRIBUTE TRANSLATION METHODS
    }
}
