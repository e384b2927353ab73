/*
 * Represents a small hub request message whose meaning is carried by one attribute ID from
 * eMiscellaneousRequestAttributes: time sync, lock programming readiness, or the internal gateway
 * going offline or online. MapFromAttributs decodes incoming attribute data and records which
 * request arrived, plus a busy flag for the lock readiness attribute. MapToAttributs does the
 * reverse, and only yields data for the ID that matches the stored request. The object can also
 * round-trip through JSON with DataContractJsonSerializer; the data members declared here are the
 * request kind and the busy flag. Setting IsLockBusyProg also switches the stored request to lock
 * readiness.
 */
namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    using System;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Json;
    using System.Runtime.InteropServices;
    using System.IO;
    using System.Text;

    [DataContract(Name = "XDHSP_MiscellaneousRequest")]
    [Serializable]
    public class XDHSP_MiscellaneousRequest : XDHSP
    {
        /// <summary>
        /// Holds which request this message carries. It starts at 0, which is
        /// ESGIP_HUB_MISC_TIMESYNC_NONE, until an attribute is decoded or a property is set.
        /// </summary>
        private eMiscellaneousRequestAttributes m_eMiscellaneousRequestAttributes;

        /// <summary>
        /// Returns every member of eMiscellaneousRequestAttributes as an Array. The local value
        /// only supplies the enum type, so which member it holds makes no difference.
        /// </summary>
        protected override Array ClassAttributeEnumType()
        {
            eMiscellaneousRequestAttributes eType = eMiscellaneousRequestAttributes.ESGIP_HUB_MISC_TIMESYNC_NONE;
            return Enum.GetValues(eType.GetType());
        }

        public bool IsInternalGatewayOffline()
        {
            return MiscellaneousRequestAttributes == eMiscellaneousRequestAttributes.ESGIP_HUB_MISC_INTERNAL_GATEWAY_OFFLINE;
        }


        public bool IsInternalGatewayOnline()
        {
            return MiscellaneousRequestAttributes == eMiscellaneousRequestAttributes.ESGIP_HUB_MISC_INTERNAL_GATEWAY_ONLINE;
        }


        /// <summary>
        /// With EmitDefaultValue false, a value of 0 (ESGIP_HUB_MISC_TIMESYNC_NONE) is left out of
        /// the JSON, and a missing member deserializes back to 0.
        /// </summary>
        [DataMemberAttribute(Name = "MiscellaneousRequest", EmitDefaultValue = false)]
        public eMiscellaneousRequestAttributes MiscellaneousRequestAttributes
        {
            get { return m_eMiscellaneousRequestAttributes; }
            set { m_eMiscellaneousRequestAttributes = value; }
        }

        private bool m_bIsLockBusyProg;
        /// <summary>
        /// Busy flag for lock programming. Its default, false, is omitted from the JSON output.
        /// </summary>
        [DataMemberAttribute(Name = "IsLockBusyProgramming", EmitDefaultValue = false)]
        public bool IsLockBusyProg
        {
            get { return m_bIsLockBusyProg; }
            set
            {
                m_bIsLockBusyProg = value;
                // Assigning the flag forces the request kind to lock readiness, so MapToAttributs
                // will emit the flag for ID 0x2701. If another kind is wanted, set
                // MiscellaneousRequestAttributes after this property.
                MiscellaneousRequestAttributes = eMiscellaneousRequestAttributes.ESGIP_HUB_MISC_LOCK_PROG_READY;
            }
        }



        /// <summary>
        /// Attribute IDs for this message. Each nonzero member doubles as the ushort ID matched in
        /// MapFromAttributs and MapToAttributs.
        /// </summary>
        public enum eMiscellaneousRequestAttributes
        {
            ESGIP_HUB_MISC_TIMESYNC_REQUEST          = 0x2700,
            ESGIP_HUB_MISC_LOCK_PROG_READY           = 0x2701,
            ESGIP_HUB_MISC_INTERNAL_GATEWAY_OFFLINE  = 0x2702,
            ESGIP_HUB_MISC_INTERNAL_GATEWAY_ONLINE   = 0x2703,
            ESGIP_HUB_MISC_TIMESYNC_NONE             = 0,
        };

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
        public XDHSP_MiscellaneousRequest( eLegacyMessageClass eMessageID ) : base( eMessageID )
        {
            //! Device Specific object - initialize translator to EPlex protocol.
            Init( eWirelessTechnology.EPlex );
        }

        protected override void Init( eWirelessTechnology eWTech )
        {
            //! In the base class merely set the technology translator
            base.Init( eWTech );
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
                // Writes the object into a memory stream using its runtime type, then decodes the
                // buffer as UTF-8 text. Any failure is rethrown with the original kept as
                // InnerException.
                using (MemoryStream stream1 = new MemoryStream())
                {
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(this.GetType());
                    ser.WriteObject(stream1, this);
                    strRsp = Encoding.UTF8.GetString(stream1.ToArray());
                }
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("XDHSP_MiscellaneousRequest:JsonSerialization failed: ", ex);
            }

            return strRsp;
        }

        
        /// <summary>
        /// Deserialize JSON string into an object instance
        /// </summary>
        /// <param name="jsonString"></param>
        /// <returns></returns>
        public static XDHSP_MiscellaneousRequest JsonDeserialization(string jsonString)
        {
            XDHSP_MiscellaneousRequest eClass = null;
            try
            {
                // Sizes the buffer to the exact UTF-8 length of the string. A null string throws
                // here and is reported through the wrapping exception below.
                byte[] bytes = new byte[Encoding.UTF8.GetByteCount(jsonString)];
                Encoding.UTF8.GetBytes(jsonString,
                                          0,
                                          jsonString.Length,
                                          bytes,
                                          0);
                using (MemoryStream ms = new MemoryStream(bytes))
                {
                    // Reads with the fixed class type, and JSON that does not fit this contract
                    // fails in ReadObject. The serializer builds the object without running the
                    // constructor, so Init is not called for deserialized instances.
                    DataContractJsonSerializer deserializer = new DataContractJsonSerializer(typeof(XDHSP_MiscellaneousRequest));
                    eClass = (XDHSP_MiscellaneousRequest)deserializer.ReadObject(ms);
                }
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("XDHSP_MiscellaneousRequest:JsonDeserialization failed: ", ex);
            }
            return eClass;
        }


        /// <summary>
        /// Reports a fixed item count of one for this message type.
        /// </summary>
        protected override int GetMessageItemCT()
        {
            return 1;
        }

        #region ATTRIBUTE TRANSLATION METHODS
        /// <summary>
        /// Decodes one incoming attribute. ID 0xF000 fills TransactionID from its bytes, each of
        /// the four request IDs records that request kind, and the lock readiness ID also reads its
        /// first data byte. Any other ID leaves the object unchanged and still returns true. An
        /// exception, such as oData not being a byte array, is rethrown wrapped.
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
                    // Deserializes as many bytes as the marshalled size of TransactionID, using
                    // its current boxed value to supply the target type. The result is then
                    // converted back to UInt32.
                    DeSerialize(ref by, Marshal.SizeOf(this.TransactionID), this.TransactionID.GetType(), ref x5);
                    this.TransactionID = Convert.ToUInt32(x5);
                    bStatus = true;
                }
                else
                if (ID == (ushort)(eMiscellaneousRequestAttributes.ESGIP_HUB_MISC_TIMESYNC_REQUEST))
                {
                    // The time sync request carries no payload, so oData is not read.
                    this.MiscellaneousRequestAttributes = eMiscellaneousRequestAttributes.ESGIP_HUB_MISC_TIMESYNC_REQUEST;
                }
                else if (ID == (ushort)(eMiscellaneousRequestAttributes.ESGIP_HUB_MISC_LOCK_PROG_READY))
                {
                    byte[] RecValArr = (byte[])oData;
                    this.MiscellaneousRequestAttributes = eMiscellaneousRequestAttributes.ESGIP_HUB_MISC_LOCK_PROG_READY;
                    // A first byte of 0 is taken as busy and any other value as ready. For
                    // example, data {0x00} gives IsLockBusyProg true and {0x01} gives false. An
                    // empty array throws here.
                    if (Convert.ToInt32(RecValArr[0]) == 0)
                    {
                        m_bIsLockBusyProg = true; //Actually it is "not ready for prog"
                    }
                    else
                    {
                        m_bIsLockBusyProg = false; //Actually it is "ready for prog"
                    }
                }
                else if (ID == (UInt16)(eMiscellaneousRequestAttributes.ESGIP_HUB_MISC_INTERNAL_GATEWAY_OFFLINE))
                {
                    this.MiscellaneousRequestAttributes = eMiscellaneousRequestAttributes.ESGIP_HUB_MISC_INTERNAL_GATEWAY_OFFLINE;
                }
                else if (ID == (UInt16)(eMiscellaneousRequestAttributes.ESGIP_HUB_MISC_INTERNAL_GATEWAY_ONLINE))
                {
                    this.MiscellaneousRequestAttributes = eMiscellaneousRequestAttributes.ESGIP_HUB_MISC_INTERNAL_GATEWAY_ONLINE;
                }
            }
            catch (System.Exception ex)
            {
                bStatus = false;
                throw new System.Exception("XDHSP_TimeSynchRequest:MapFromAttributs failed: ", ex );
            }
            return bStatus;
        }

        /// <summary>
        /// Encodes the attribute named by ID, but only when it matches the stored request kind.
        /// Otherwise, and for unknown IDs, it returns false and leaves oData and AType as they
        /// were.
        /// </summary>
        protected override Boolean MapToAttributs(UInt16 ID, ref object oData, ref eAttributeTypes AType, UInt16 iIndex)
        {
            Boolean bStatus = true;
            try
            {
                switch (ID)
                {
                    case (UInt16)(eMiscellaneousRequestAttributes.ESGIP_HUB_MISC_LOCK_PROG_READY):
                        {
                            // The busy flag is sent as an inverted boolean. So decoding {0x00}
                            // into busy true and then encoding yields false, which matches the
                            // original zero byte.
                            if (this.MiscellaneousRequestAttributes == eMiscellaneousRequestAttributes.ESGIP_HUB_MISC_LOCK_PROG_READY)
                            {
                                AType = eAttributeTypes.ZCL_BOOLEAN_ATTRIBUTE_TYPE;
                                oData = (bool) ! m_bIsLockBusyProg; //Lock software expects opposite

                            }
                            else
                            {
                                bStatus = false;
                            }

                            break;
                        }
                    case (UInt16)(eMiscellaneousRequestAttributes.ESGIP_HUB_MISC_TIMESYNC_REQUEST):
                        {
                            // ID 0x2700 serves two states. A time sync request is sent with no
                            // data, and a stored lock readiness request is sent as the inverted
                            // busy flag, just as under 0x2701.
                            if (this.MiscellaneousRequestAttributes == eMiscellaneousRequestAttributes.ESGIP_HUB_MISC_TIMESYNC_REQUEST)
                            {
                                oData = null;
                                AType = eAttributeTypes.ZCL_NO_DATA_ATTRIBUTE_TYPE;
                            }
                            else if (this.MiscellaneousRequestAttributes == eMiscellaneousRequestAttributes.ESGIP_HUB_MISC_LOCK_PROG_READY)
                            {
                                AType = eAttributeTypes.ZCL_BOOLEAN_ATTRIBUTE_TYPE;
                                oData = (bool) ! m_bIsLockBusyProg; //Lock software expects opposite
                            }
                            else
                            {
                                bStatus = false;
                            }
                        }
                        break;
                    // The gateway offline and online IDs send no data, and only when the stored
                    // kind is that same notice.
                    case (UInt16)(eMiscellaneousRequestAttributes.ESGIP_HUB_MISC_INTERNAL_GATEWAY_OFFLINE):
                    {
                        if (this.MiscellaneousRequestAttributes == eMiscellaneousRequestAttributes.ESGIP_HUB_MISC_INTERNAL_GATEWAY_OFFLINE)
                            {
                                oData = null;
                                AType = eAttributeTypes.ZCL_NO_DATA_ATTRIBUTE_TYPE;
                            }
                            else
                            {
                                bStatus = false;
                            }
                        }
                        break;
                    case (UInt16)(eMiscellaneousRequestAttributes.ESGIP_HUB_MISC_INTERNAL_GATEWAY_ONLINE):
                        {
                            if (this.MiscellaneousRequestAttributes == eMiscellaneousRequestAttributes.ESGIP_HUB_MISC_INTERNAL_GATEWAY_ONLINE)
                            {
                                oData = null;
                                AType = eAttributeTypes.ZCL_NO_DATA_ATTRIBUTE_TYPE;
                            }
                            else
                            {
                                bStatus = false;
                            }
                        }
                        break;
                    default:
                        {
                            bStatus = false;
                        }
                        break;

                }
            }
            catch (System.Exception ex)
            {
                bStatus = false;
                throw new System.Exception("XDHSP_TimeSynchRequest:MapToAttributs failed: ", ex);
            }
            return bStatus;
        }
        #endregion
    }
}
