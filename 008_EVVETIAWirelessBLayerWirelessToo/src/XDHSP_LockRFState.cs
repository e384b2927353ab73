/*
 * Converts one lock's radio state message between attribute-level wire data and properties, and to
 * and from JSON. MapFromAttributs takes one attribute ID and its raw byte buffer per call, decodes
 * the buffer with the inherited DeSerialize helper, and stores the result in LockID or
 * LockRFState. MapToAttributs does the reverse for one ID, returning the value together with its
 * ZCL attribute type. ClassAttributeEnumType tells the base class which IDs exist, and
 * GetMessageItemCT tells it that the message carries one record. Of this class's own members, JSON
 * covers only the two DataMember properties.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;


namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    /// <summary>
    /// The data contract limits JSON output to members marked DataMember, so the private field is
    /// written and read only through the LockRFState property.
    /// </summary>
    [Serializable]
    [DataContract(Name = "XDHSP_LockRFState")]
    public class XDHSP_LockRFState : XDHSP
    {
        /// <summary>
        /// These are names for the LockRFState byte. The property stores a raw byte, so nothing
        /// stops a value other than 0, 1, 2 or 99 from being held or sent.
        /// </summary>
        public enum eLockRFState
        {
            OFFLINE     = 0,
            ONLINE      = 1,
            DELETE      = 2,
            UNDEFINED   = 99
        }

        /// <summary>
        /// These are the attribute IDs the mapping methods handle: LOCKID is 0x2900 and LOCK_ONLINE
        /// is 0x2900 + 0x0001 = 0x2901. ESGIP_TRANSNONE is also a member, so it appears in
        /// ClassAttributeEnumType's result, but neither mapping method has a case for it.
        /// </summary>
        public enum eLockRFStateAttributs
        {
            LOCKID                = 0x2900 + 0x0000 + 0x0000,
            LOCK_ONLINE           = 0x2900 + 0x0001 + 0x0000,
            ESGIP_TRANSNONE		  = 0xFFFF,
        }

        private byte m_LockRFState;
        
        [DataMember(Name = "LockRFState")]
        public byte LockRFState { get => m_LockRFState; set => m_LockRFState = value; }
        /// <summary>
        /// LockID has no field of its own: it reads and writes the inherited m_DeviceID, and the
        /// cast narrows that value to 16 bits on read.
        /// </summary>
        [DataMember(Name = "LockID")]
        public ushort LockID { get => (ushort)m_DeviceID; set => m_DeviceID = value; }

        public XDHSP_LockRFState(eLegacyMessageClass eMessageID)
            : base(eMessageID)
        {
            // Init is overridden in this class, so the constructor runs this class's version,
            // which only forwards to the base with the EPlex technology.
            Init(eWirelessTechnology.EPlex);
        }
        protected override void Init(eWirelessTechnology eWTech)
        {
            base.Init(eWTech);            
        }

        public string JsonSerialization()
        {
            string Message = string.Empty;
            try
            {
                var ms = new MemoryStream();
                // GetType() gives the runtime type, so a subclass instance would be written using
                // its own contract.
                var ser = new DataContractJsonSerializer(GetType());
                ser.WriteObject(ms, this);
                Message = System.Text.Encoding.UTF8.GetString(ms.ToArray());
                ms.Close();
            }
            catch (Exception ex)
            {
                // The serializer's error is kept as the inner exception.
                throw new Exception("XDHSP_LockRFState:JsonSerialization failed: ", ex);
            }
            return Message;
        }

        public static XDHSP_LockRFState JsonDeserialization(string jsonString)
        {
            XDHSP_LockRFState obj = null;
            try
            {
                // A null jsonString makes GetByteCount throw, which surfaces as the wrapped
                // exception below.
                byte[] data = new byte[Encoding.UTF8.GetByteCount(jsonString)];
                Encoding.UTF8.GetBytes(jsonString, 0, jsonString.Length, data, 0);
                MemoryStream ms = new MemoryStream(data);
                DataContractJsonSerializer deSerializer = new DataContractJsonSerializer(typeof(XDHSP_LockRFState));
                obj = (XDHSP_LockRFState)deSerializer.ReadObject(ms);
                ms.Close();
            }
            catch (Exception ex)
            {
                throw new Exception("XDHSP_LockRFState:JsonDeserialization failed: ", ex);
            }
            return obj;
        }


        protected override System.Array ClassAttributeEnumType()
        {
            XDHSP_LockRFState.eLockRFStateAttributs value = new XDHSP_LockRFState.eLockRFStateAttributs();
            System.Array dataArray = System.Enum.GetValues(value.GetType());
            return dataArray;
        }

        protected override int GetMessageItemCT()
        {
            return 1;
        }

        protected override bool MapFromAttributs(ushort ID, object oData, ushort iIndex)
        {
            bool bRet = true;
            try
            {
                // ID 0xF000 is tested before the enum cast and fills TransactionID. The number of
                // bytes read is Marshal.SizeOf of TransactionID's type.
                if (ID == 0xF000)
                {
                    byte[] pbuff = (byte[])oData;
                    object oValue = TransactionID;
                    DeSerialize(ref pbuff, Marshal.SizeOf(TransactionID), TransactionID.GetType(), ref oValue);
                    TransactionID = Convert.ToUInt32(oValue);
                    bRet = true;
                }
                else
                {
                    // The cast never fails. Any ID with no case below, ESGIP_TRANSNONE included,
                    // is ignored, and the method still returns true.
                    XDHSP_LockRFState.eLockRFStateAttributs eID = (XDHSP_LockRFState.eLockRFStateAttributs)ID;
                    switch (eID)
                    {
                        case XDHSP_LockRFState.eLockRFStateAttributs.LOCKID:
                            {
                                byte[] pbuff = (byte[])oData;
                                object oValue = LockID;
                                // Marshal.SizeOf of a ushort is 2, so two bytes of the buffer are
                                // decoded.
                                DeSerialize(ref pbuff, Marshal.SizeOf(LockID), LockID.GetType(), ref oValue);
                                LockID = Convert.ToUInt16(oValue);
                                break;
                            }
                        case XDHSP_LockRFState.eLockRFStateAttributs.LOCK_ONLINE:
                            {
                                byte[] pbuff = (byte[])oData;
                                object oValue = LockRFState;
                                // A byte has size 1, so only the first byte of the buffer is
                                // decoded.
                                DeSerialize(ref pbuff, Marshal.SizeOf(LockRFState), LockRFState.GetType(), ref oValue);
                                LockRFState = Convert.ToByte(oValue);
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                bRet = false;
                throw new Exception("XDHSP_LockRFState:MapFromAttributs failed: ", ex);
            }
            return bRet;
        }

        protected override bool MapToAttributs(ushort ID, ref object oData, ref eAttributeTypes AType, ushort iIndex)
        {
            bool bRet = true;
            try
            {
                // Unlike MapFromAttributs, an unknown ID here reaches the default case and returns
                // false, leaving oData and AType unchanged.
                XDHSP_LockRFState.eLockRFStateAttributs eID = (XDHSP_LockRFState.eLockRFStateAttributs)ID;
                switch (eID)
                {
                    case XDHSP_LockRFState.eLockRFStateAttributs.LOCK_ONLINE:
                        {
                            AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE;
                            oData = LockRFState;
                            break;
                        }
                    case XDHSP_LockRFState.eLockRFStateAttributs.LOCKID:
                        {
                            AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                            oData = LockID;
                            break;
                        }
                    default:
                        {
                            bRet = false;
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                bRet = false;
                throw new Exception("XDHSP_LockRFState:MapToAttributs failed: ", ex);
            }
            return bRet;
        }
    }
}
