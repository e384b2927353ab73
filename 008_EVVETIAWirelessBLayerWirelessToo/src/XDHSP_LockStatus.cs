/*
 * Collects status records for one or more locks from attribute-level wire data, keeps them in a
 * list, and converts the object to and from JSON. A set of scalar fields holds the record
 * currently being decoded. MapFromAttributs fills those fields one attribute per call; on a LOCKID
 * or 0xF0FF call with iIndex above 1, it first snapshots them into a ControllerInfo and appends it
 * to m_ControllerList. MapToAttributs works the other way: it loads the list item at iIndex back
 * into the same fields, then returns one attribute with its ZCL type. GetMessageItemCT reports the
 * list size as the record count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    /// <summary>
    /// Of this class's own members, only StatusList carries DataMember, so the scalar fields of the
    /// record in progress are not written to JSON.
    /// </summary>
    [Serializable]
    [DataContract(Name = "XDHSP_LockStatus")]
    public class XDHSP_LockStatus : XDHSP
    {
        // "Lock Status"

        public enum LockStatusAttributs
        {
            /// <summary>
            /// Attribute IDs run from 0x3000 for LOCKID to 0x3000 + 0x0009 = 0x3009 for LOCKMODEL.
            /// ESGIP_TRANSNONE (0xFFFF) is also a member, so ClassAttributeEnumType returns eleven
            /// values, but neither mapping method has a case for it.
            /// </summary>
            LOCKID				= 0x3000 + 0x0000 + 0x0000,	//   0 unsigned 16-bit integer     
            BATTERYLEVEL		= 0x3000 + 0x0001 + 0x0000,	//   1 unsigned 16-bit integer     
            BATTERYSTATE		= 0x3000 + 0x0002 + 0x0000,	//   2	Battery State Encoding: 
                                                            //      0 - Good 
                                                            //      1 - Low 
                                                            //      2 - Very Low 
                                                            //      3 - Disconnected 
                                                            //      4 - Unknown 
            LOCKHWFlags			= 0x3000 + 0x0003 + 0x0000,	//   3	Bit 0: If set, indicates a lock is attached. If cleared, indicates the 485 communications may be active. 
                                                            //   1	Bit 1: transistor active - if set indicates 3 wire latching electric lock that requires continuous BAT 
                                                            //      high for latching mechanism, if cleared, indicates either 1 wire locks, or 3 wire locks that are off. 
                                                            //   2	Bit 2: released state - if set, indicates lock (3 wire or 1 wire) is in/released open, if cleared, indicates 3 wire lock is off. 
                                                            //   3	Bit 3: Zone communications enabled - if set, indicates there are other locks on the communications, therefore 
                                                            //      sending a discovery message may cause a collision leading to lost communications - this locks communications 
                                                            //      are disabled. If cleared, communications with the lock is ok and are no other locks on the communications TLP 
            LOCKFUNCTION		= 0x3000 + 0x0004 + 0x0000,	//   4	Lock Function Encoding: 
                                                            //      0 - Controller 
                                                            //      1 - Lock 
                                                            //      2 - Remote Control 
            ODOMETER			= 0x3000 + 0x0005 + 0x0000,	//   5	unsigned 32-bit integer
            LASTKEYPRESS		= 0x3000 + 0x0006 + 0x0000,	//   6 Last Keypress Encoding:  
                                                            //      0 - Thumb Turn 
                                                            //      1 - Outside Key 
                                                            //      2 - Inside Key 
            OPENINGS            = 0x3000 + 0x0007 + 0x0000,	//   7	unsigned 32-bit integer	 
            /// <summary>
            /// The listed flags reach only bit 7, yet the value is decoded and sent as a 16-bit
            /// ushort, so the high byte is carried through as received.
            /// </summary>
            LOCKSTATE           = 0x3000 + 0x0008 + 0x0000,	//   8	Lock State: 
                                                            //	    Undefined 	0x0 
                                                            //	    Locked 	    0x1 << 0 
                                                            //	    Unlocked 	0x1 << 1 
                                                            //	    Latched 	0x1 << 2 
                                                            //	    Unlatched 	0x1 << 3 
                                                            //	    Bolt Thrown 0x1 << 4 
                                                            //	    Bolt Retract 0x1 << 5 
                                                            //	    Dead Bolt Thrown 0x1 << 6 
                                                            //	    Dead Bolt Retract 0x1 << 7 
            LOCKMODEL           = 0x3000 + 0x0009 + 0x0000, // 9	Models Supported By Lock: 
                                                            // Model Name	Model Type	Description
                                                            // EL99L		DLatch		Early production door lock version
                                                            // EL99L_002	TLatch		"OEM" Door Lock
                                                            // EL99S		Deadbolt	Deadbolt Version of EL99                   
            ESGIP_TRANSNONE     = 0xFFFF				
        }

        /// <summary>
        /// This class holds one lock's record as stored in the list. Its JSON contract name is
        /// LockStatusInfo rather than the C# class name. Its fields are public, so the mapping code
        /// copies them directly.
        /// </summary>
        [Serializable]
        [DataContract(Name = "LockStatusInfo")]
        public class ControllerInfo
        {
            [DataMember(Name = "LockID")]
            public ushort m_DeviceID;
            [DataMember(Name = "BatteryLevel")]
            public ushort m_BatteryLevel;
            [DataMember(Name = "BatteryState")]
            public byte m_BatteryState;
            [DataMember(Name = "HWFlags")]
            public byte m_LockHWFlags;
            /// <summary>
            /// The JSON key is spelled LockFuncation, so incoming JSON must use that exact key to
            /// fill m_LockFunction.
            /// </summary>
            [DataMember(Name = "LockFuncation")]
            public byte m_LockFunction;
            [DataMember(Name = "Odometer")]
            public uint m_Odometer;
            [DataMember(Name = "LastKeyPress")]
            public byte m_LastKeyPress;
            [DataMember(Name = "Openings")]
            public uint m_Openings;
            [DataMember(Name = "LockState")]
            public ushort m_LockState;
            /// <summary>
            /// This field holds whatever array reference it is given. AddToList() stores the
            /// current LockModel array here without copying it.
            /// </summary>
            [DataMember(Name = "LockModel")]
            public byte[] m_LockModel;
        }

        /// <summary>
        /// These scalar fields are the record in progress: MapFromAttributs writes them,
        /// AddToList() copies them into a list item, and MapToAttributs overwrites them from a list
        /// item.
        /// </summary>
        private ushort m_BatteryLevel;
        private byte m_BatteryState;
        private byte m_LockHWFlags;
        private byte m_LockFunction;
        private uint m_Odometer;
        private byte m_LastKeyPress;
        private uint m_Openings;
        private ushort m_LockState;

        /// <summary>
        /// Init creates this list empty. It can be replaced or set to null through StatusList, and
        /// JSON deserialization assigns it only from the LockStatusInfoList key.
        /// </summary>
        private List<ControllerInfo> m_ControllerList;
        [DataMember(Name = "LockStatusInfoList")]
        public List<ControllerInfo> StatusList { get => m_ControllerList; set => m_ControllerList = value; }
        /// <summary>
        /// Returns a read-only wrapper over the live list, so records added later show through it.
        /// If the list is null, AsReadOnly throws.
        /// </summary>
        public IList<ControllerInfo> GetControllerList()
        {
            return m_ControllerList.AsReadOnly();
        }

        private byte[] m_LockModel;
        /// <summary>
        /// The setter copies the incoming array, so later changes to the caller's buffer do not
        /// reach m_LockModel. A null value throws on value.Length, which is why MapToAttributs
        /// substitutes an empty array.
        /// </summary>
        public byte[] LockModel { get => m_LockModel; set { m_LockModel = new byte[value.Length]; value.CopyTo(m_LockModel, 0); } }
        /// <summary>
        /// DeviceID reads and writes the inherited m_DeviceID, narrowed to 16 bits.
        /// </summary>
        public ushort DeviceID { get => (ushort)m_DeviceID; set => m_DeviceID = value; }
        public ushort BatteryLevel { get => m_BatteryLevel; set => m_BatteryLevel = value; }
        public byte BatteryState { get => m_BatteryState; set => m_BatteryState = value; }
        public byte LockHWFlags { get => m_LockHWFlags; set => m_LockHWFlags = value; }
        public byte LockFunction { get => m_LockFunction; set => m_LockFunction = value; }
        public uint Odometer { get => m_Odometer; set => m_Odometer = value; }
        public byte LastKeyPress { get => m_LastKeyPress; set => m_LastKeyPress = value; }
        public uint Openings { get => m_Openings; set => m_Openings = value; }
        public ushort LockState { get => m_LockState; set => m_LockState = value; }
        
        public XDHSP_LockStatus(eLegacyMessageClass eMessageID)  : base(eMessageID)
        {
            // Init is virtual and overridden in this class, so this call also creates the empty
            // list.
            Init(eWirelessTechnology.EPlex);
        }
        protected override void Init(eWirelessTechnology eWTech)
        {
            base.Init(eWTech);
            // This line runs on every Init call, so calling Init again discards any records
            // already collected.
            m_ControllerList = new List<XDHSP_LockStatus.ControllerInfo>();
        }

        /// <summary>
        /// This field is static, so every instance shares it. DeviceIDExistInList writes it just
        /// before List.Find reads it through IsEqualDeviceID; another call between the two would
        /// change which ID is matched.
        /// </summary>
        static private ushort CurrentDeviceID;

        /// <summary>
        /// Snapshots the record in progress as a new list entry. There is no duplicate check, so
        /// the same DeviceID can appear more than once. The scalar fields are not reset afterwards.
        /// </summary>
        public void AddToList()
        {
            try
            {
                ControllerInfo newItem = new ControllerInfo();
                newItem.m_BatteryLevel = BatteryLevel;
                newItem.m_BatteryState = BatteryState;
                newItem.m_DeviceID = DeviceID;
                newItem.m_LastKeyPress = LastKeyPress;
                newItem.m_LockFunction = LockFunction;
                newItem.m_LockHWFlags = LockHWFlags;
                // The new item receives the same array reference as m_LockModel. The next
                // LockModel assignment installs a fresh copy, so this snapshot keeps its old
                // bytes.
                newItem.m_LockModel = LockModel;
                newItem.m_LockState = LockState;
                newItem.m_Odometer = Odometer;
                newItem.m_Openings = Openings;
                m_ControllerList.Add(newItem);
            }
            catch (Exception ex)
            {
                throw new Exception("XDHSP_GatewayRouterIdentification:AddToList2 failed:", ex);
            }
        }
        /// <summary>
        /// Adds an externally built record only if it is non-null and its DeviceID is not yet in
        /// the list; otherwise it returns false. The item is stored by reference, not copied.
        /// </summary>
        public bool AddToList(ControllerInfo AnItem)
        {
            bool bRet = true;
            try
            {
                if (AnItem == null)
                {
                    bRet = false;
                }
                else if (!DeviceIDExistInList(AnItem.m_DeviceID))
                {
                    m_ControllerList.Add(AnItem);
                }
                else
                {
                    bRet = false;
                }
            }
            catch (Exception ex)
            {
                bRet = false;
                throw new Exception("XDHSP_GatewayRouterIdentification:AddToList1 failed: ", ex);
            }
            return bRet;
        }

        public string JsonSerialization()
        {
            string Message = string.Empty;
            try
            {
                var ms = new MemoryStream();
                // StatusList is written as an array of LockStatusInfo objects, each using the keys
                // named in ControllerInfo's DataMember attributes.
                var ser = new DataContractJsonSerializer(GetType());
                ser.WriteObject(ms, this);
                Message = System.Text.Encoding.UTF8.GetString(ms.ToArray());
                ms.Close();
            }
            catch (Exception ex)
            {
                throw new Exception("XDHSP_LockStatus:JsonSerialization failed: ", ex);
            }
            return Message;
        }

        public static XDHSP_LockStatus JsonDeserialization(string jsonString)
        {
            XDHSP_LockStatus obj = null;
            try
            {
                // A null jsonString makes GetByteCount throw, and the exception is rethrown
                // wrapped.
                byte[] data = new byte[Encoding.UTF8.GetByteCount(jsonString)];
                Encoding.UTF8.GetBytes(jsonString, 0, jsonString.Length, data, 0);
                MemoryStream ms = new MemoryStream(data);
                DataContractJsonSerializer deSerializer = new DataContractJsonSerializer(typeof(XDHSP_LockStatus));
                // The data contract serializer builds this object without running its constructor,
                // so the list comes only from the JSON.
                obj = (XDHSP_LockStatus)deSerializer.ReadObject(ms);
                ms.Close();
            }
            catch (Exception ex)
            {
                throw new Exception("XDHSP_LockStatus:JsonDeserialization failed: ", ex);
            }
            return obj;
        }

       
        protected override System.Array ClassAttributeEnumType()
        {
            // Enum.GetValues lists every member, ESGIP_TRANSNONE included.
            XDHSP_LockStatus.LockStatusAttributs value = new XDHSP_LockStatus.LockStatusAttributs();
            System.Array dataArray = System.Enum.GetValues(value.GetType());
            return dataArray;
        }
        protected override int GetMessageItemCT()
        {
            // With three records in the list this returns 3. An empty list gives 0, and only a
            // null list falls back to 1.
            if(m_ControllerList != null)
                return m_ControllerList.Count;
            return 1;
        }

        /// <summary>
        /// Each overload decodes Marshal.SizeOf of its target type from the buffer: 2 bytes for
        /// ushort, 4 for uint and 1 for byte. C# picks the overload from the ref field's type, so
        /// changing a field's type changes how many bytes are read.
        /// </summary>
        private void AssignValue(object oDataSrc, ref ushort MyValue)
        {
            byte[] pbuff = (byte[])oDataSrc;
            object oValue = MyValue;
            DeSerialize(ref pbuff, Marshal.SizeOf(MyValue), MyValue.GetType(), ref oValue);
            MyValue = Convert.ToUInt16(oValue);
        }
        private void AssignValue(object oDataSrc, ref uint MyValue)
        {
            byte[] pbuff = (byte[])oDataSrc;
            object oValue = MyValue;
            DeSerialize(ref pbuff, Marshal.SizeOf(MyValue), MyValue.GetType(), ref oValue);
            MyValue = Convert.ToUInt32(oValue);
        }
        private void AssignValue(object oDataSrc, ref byte MyValue)
        {
            byte[] pbuff = (byte[])oDataSrc;
            object oValue = MyValue;
            DeSerialize(ref pbuff, Marshal.SizeOf(MyValue), MyValue.GetType(), ref oValue);
            MyValue = Convert.ToByte(oValue);
        }
        protected override bool MapFromAttributs(ushort ID, object oData, ushort iIndex)
        {
            bool bRet = true;
            try
            {
                // ID 0xF000 is matched before the enum cast and fills TransactionID, not a record
                // field.
                if (ID == 0xF000)
                {
                    byte[] pbuff = (byte[])oData;
                    object oValue = TransactionID;
                    DeSerialize(ref pbuff, Marshal.SizeOf(TransactionID), TransactionID.GetType(), ref oValue);
                    TransactionID = Convert.ToUInt32(oValue);
                    bRet = true;
                }
                else if (ID == 0xF0FF)
                {
                    // ID 0xF0FF carries no data of its own. With iIndex above 1 it pushes the
                    // record in progress onto the list; otherwise it does nothing.
                    if (iIndex > 1)
                    {
                        AddToList();
                    }
                 }
                else
                {
                    // Any ID with no case below, ESGIP_TRANSNONE included, is ignored, and the
                    // method returns true.
                    XDHSP_LockStatus.LockStatusAttributs eID = (XDHSP_LockStatus.LockStatusAttributs)ID;
                    switch (eID)
                    {
                        case XDHSP_LockStatus.LockStatusAttributs.LOCKID:
                            {
                                // LOCKID starts a new record, so for iIndex above 1 the previous
                                // record is saved first and only then is DeviceID overwritten. For
                                // example, LOCKID with iIndex 2 appends the fields decoded so far
                                // and then reads two bytes as the new ID; with iIndex 0 or 1,
                                // nothing is appended.
                                if (iIndex > 1)
                                {
                                    AddToList();
                                }
                                // Two bytes are decoded into a local copy, which is then written
                                // back to the inherited m_DeviceID.
                                ushort DeviceID = (ushort)m_DeviceID;
                                byte[] pbuff = (byte[])oData;
                                object oValue = DeviceID;
                                DeSerialize(ref pbuff, Marshal.SizeOf(DeviceID), DeviceID.GetType(), ref oValue);
                                m_DeviceID = Convert.ToUInt16(oValue);
                                break;
                            }
                        case XDHSP_LockStatus.LockStatusAttributs.BATTERYLEVEL:    //   1 unsigned 16-bit integer     
                            {
                                // A field not sent for a record keeps the value from the previous
                                // record, because nothing clears the fields after AddToList().
                                AssignValue(oData, ref m_BatteryLevel);
                                break;
                            }
                        case XDHSP_LockStatus.LockStatusAttributs.BATTERYSTATE:    //   2 ENUM 0..4
                            {
                                AssignValue(oData, ref m_BatteryState);
                                break;
                            }
                        case XDHSP_LockStatus.LockStatusAttributs.LOCKHWFlags: //   3 8bit
                            {
                                AssignValue(oData, ref m_LockHWFlags);
                                break;
                            }
                        case XDHSP_LockStatus.LockStatusAttributs.LOCKFUNCTION: //   4 8bit
                            {
                                AssignValue(oData, ref m_LockFunction);
                                break;
                            }
                        case XDHSP_LockStatus.LockStatusAttributs.ODOMETER: // 5 unsigned 32-bit integer
                            {
                                AssignValue(oData, ref m_Odometer);
                                break;
                            }
                        case XDHSP_LockStatus.LockStatusAttributs.LASTKEYPRESS:  //   6 8 bit ENUM 0..2
                            {
                                AssignValue(oData, ref m_LastKeyPress);
                                break;
                            }
                        case XDHSP_LockStatus.LockStatusAttributs.OPENINGS: // 7 unsigned 32-bit integer
                            {
                                AssignValue(oData, ref m_Openings);
                                break;
                            }
                        case XDHSP_LockStatus.LockStatusAttributs.LOCKSTATE: //   8 ENUM 16 bit
                            {
                                AssignValue(oData, ref m_LockState);
                                break;
                            }
                        case XDHSP_LockStatus.LockStatusAttributs.LOCKMODEL: // 9
                            {
                                byte[] pbuff = (byte[])oData;
                                // LOCKMODEL takes the whole buffer, of any length, instead of a
                                // fixed-size decode; the setter stores a copy of it.
                                LockModel = pbuff;
                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                bRet = false;
                // Any failure, such as oData not being a byte array, is rethrown here wrapped.
                throw new Exception("XDHSP_LockStatus:MapFromAttributs failed: ", ex);
            }
            return bRet;
        }

        protected override bool MapToAttributs(ushort ID, ref object oData, ref eAttributeTypes AType, ushort iIndex)
        {
            bool bRet = true;
            try
            {
                // Before answering, the item at iIndex is copied into the scalar fields, so the
                // switch below reads that record. For example, with three records and iIndex 1,
                // the second record's values are returned; with iIndex 3 or more, the fields keep
                // whatever they last held.
                if (m_ControllerList != null)
                {
                    if (m_ControllerList.Count > iIndex)
                    {
                        ControllerInfo ListItem = m_ControllerList[(int)iIndex];
                        BatteryLevel = ListItem.m_BatteryLevel;
                        BatteryState = ListItem.m_BatteryState;
                        DeviceID = ListItem.m_DeviceID;
                        LastKeyPress = ListItem.m_LastKeyPress;
                        LockFunction = ListItem.m_LockFunction;
                        LockHWFlags = ListItem.m_LockHWFlags;
                        // The LockModel setter throws on null, so a record with no model is sent
                        // as an empty octet string.
                        LockModel = ListItem.m_LockModel ?? new byte[0];
                        LockState = ListItem.m_LockState;
                        Odometer = ListItem.m_Odometer;
                        Openings = ListItem.m_Openings;
                    }
                }
                XDHSP_LockStatus.LockStatusAttributs eID = (XDHSP_LockStatus.LockStatusAttributs)ID;
                switch (eID)
                {
                    case XDHSP_LockStatus.LockStatusAttributs.LOCKID:
                        {
                            AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                            // LOCKID is sent as a 16-bit unsigned attribute taken from m_DeviceID,
                            // which the loaded record's DeviceID has just set.
                            oData = m_DeviceID;
                            break;
                        }
                    case XDHSP_LockStatus.LockStatusAttributs.BATTERYLEVEL:
                        {
                            AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                            oData = m_BatteryLevel;
                            break;
                        }
                    case XDHSP_LockStatus.LockStatusAttributs.BATTERYSTATE:    //   2 ENUM 0..4
                        {
                            AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE;
                            oData = m_BatteryState;
                            break;
                        }
                    case XDHSP_LockStatus.LockStatusAttributs.LOCKHWFlags: //   3 8bit
                        {
                            AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE;
                            oData = m_LockHWFlags;
                            break;
                        }
                    case XDHSP_LockStatus.LockStatusAttributs.LOCKFUNCTION: //   4 8bit
                        {
                            AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE;
                            oData = m_LockFunction;
                            break;
                        }
                    case XDHSP_LockStatus.LockStatusAttributs.ODOMETER: // 5 unsigned 32-bit integer
                        {
                            AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                            oData = m_Odometer;
                            break;
                        }
                    case XDHSP_LockStatus.LockStatusAttributs.LASTKEYPRESS:  //   6 8 bit ENUM 0..2
                        {
                            AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE;
                            oData = m_LastKeyPress;
                            break;
                        }
                    case XDHSP_LockStatus.LockStatusAttributs.OPENINGS: // 7 unsigned 32-bit integer
                        {
                            AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                            oData = m_Openings;
                            break;
                        }
                    case XDHSP_LockStatus.LockStatusAttributs.LOCKSTATE: //   8 ENUM 16 bit
                        {
                            AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                            oData = m_LockState;
                            break;
                        }
                    case XDHSP_LockStatus.LockStatusAttributs.LOCKMODEL: // 9
                        {
                            // The model bytes are sent as an octet string at their stored length.
                            AType = eAttributeTypes.ZCL_OCTET_STRING_ATTRIBUTE_TYPE;
                            oData = (byte[])LockModel;
                            break;
                        }
                    default:
                        {
                            // Unknown IDs, ESGIP_TRANSNONE included, return false and leave oData
                            // and AType unchanged, although the scalar fields may already have
                            // been overwritten above.
                            bRet = false;
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                bRet = false;
                throw new Exception("XDHSP_LockStatus:MapToAttributs failed: ", ex);
            }
            return bRet;
        }

        /// <summary>
        /// This is the match predicate for List.Find. It cannot take the ID as a parameter, so it
        /// compares against the static CurrentDeviceID.
        /// </summary>
        private static bool IsEqualDeviceID(ControllerInfo obj)
        {
            if (obj.m_DeviceID == CurrentDeviceID)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Returns true as soon as Find meets a record with the same DeviceID. A null list counts
        /// as not found.
        /// </summary>
        private bool DeviceIDExistInList(ushort uiDeviceID)
        {
            CurrentDeviceID = uiDeviceID;
            if (m_ControllerList != null)
            {
                ControllerInfo newControllerInfo = m_ControllerList.Find(IsEqualDeviceID);
                if (newControllerInfo != null)
                {
                    return true;
                }
                return false;
            }
            return false;
        }
    }
}
