/*
 * Carries one lock's status as flat properties. Deserialize fills them from a ZigBee lock status
 * payload: it splits the buffer into attribute records, checks the CRC32 record if there is one,
 * and hands every other record to MapFromAttributs. MapToAttributs maps the same properties back
 * to attribute ids and ZCL types. Attribute ids are the positions 0 to 17 of
 * eLockStatusAttributes, and id 0xF000 also sets the transaction id. JSON round trips use
 * DataContractJsonSerializer and leave out any property at its default value.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    // MESSAGE CODE: 0xF025 (ZigBee lock status cluster, tunnelled in OTA messages)
    // MESSAGE NAME: Lock Status
    [Serializable]
    [DataContract(Name = "uDHSP_LockStatus")]
    public class uDHSP_LockStatus : uDHSP
    {
        // Attribute ids of the ZigBee lock status cluster
        public enum eLockStatusAttributes : int
        {
            /// <summary>
            /// Values are numbered from 0 in declaration order, so inserting a member shifts every
            /// id after it.
            /// </summary>
            ESGIP_LOCK_STATUS_LOCK_ID = 0,
            ESGIP_LOCK_STATUS_ERROR,
            ESGIP_LOCK_STATUS_EVENT,
            ESGIP_LOCK_STATUS_TRANS_ID,
            ESGIP_LOCK_STATUS_BATTERY_LEVEL,
            ESGIP_LOCK_STATUS_BATTERY_STATE,
            ESGIP_LOCK_STATUS_LOCK_HW_FLAGS,
            ESGIP_LOCK_STATUS_LOCK_FUNCTIONS,
            ESGIP_LOCK_STATUS_ODOMETER,
            ESGIP_LOCK_STATUS_LAST_KEYPRESS,
            ESGIP_LOCK_STATUS_OPENINGS,
            ESGIP_LOCK_STATUS_LOCK_STATE,
            ESGIP_LOCK_STATUS_LOCK_MODEL,
            ESGIP_LOCK_STATUS_CURRENT_TIME,
            ESGIP_LOCK_STATUS_AUDIT_SEQ,
            ESGIP_LOCK_STATUS_AUDIT_DATA,
            ESGIP_LOCK_STATUS_AUDIT_CRC32,
            ESGIP_LOCK_STATUS_AUDIT_COUNT,
        }

        /// <summary>
        /// EmitDefaultValue is false on each member, so a zero or null value is left out of the
        /// JSON and reads back as the default.
        /// </summary>
        [DataMember(Name = "LockID", EmitDefaultValue = false)]
        public ushort LockID { get; set; }
        [DataMember(Name = "LockError", EmitDefaultValue = false)]
        public uint LockError { get; set; }
        [DataMember(Name = "LockEventCode", EmitDefaultValue = false)]
        public uint LockEventCode { get; set; }
        [DataMember(Name = "BatteryLevel", EmitDefaultValue = false)]
        public ushort BatteryLevel { get; set; }
        [DataMember(Name = "BatteryState", EmitDefaultValue = false)]
        public byte BatteryState { get; set; }
        [DataMember(Name = "LockHWFlags", EmitDefaultValue = false)]
        public byte LockHWFlags { get; set; }
        [DataMember(Name = "LockFunctions", EmitDefaultValue = false)]
        public uint LockFunctions { get; set; }
        [DataMember(Name = "Odometer", EmitDefaultValue = false)]
        public uint Odometer { get; set; }
        [DataMember(Name = "LastKeyPress", EmitDefaultValue = false)]
        public byte LastKeyPress { get; set; }
        [DataMember(Name = "Openings", EmitDefaultValue = false)]
        public uint Openings { get; set; }
        [DataMember(Name = "LockState", EmitDefaultValue = false)]
        public byte LockState { get; set; }
        [DataMember(Name = "LockModel", EmitDefaultValue = false)]
        public ushort LockModel { get; set; }
        [DataMember(Name = "LockCurrentTime", EmitDefaultValue = false)]
        public uint LockCurrentTime { get; set; }
        [DataMember(Name = "AuditSequence", EmitDefaultValue = false)]
        public uint AuditSequence { get; set; }
        // Raw audit records of the lock (AUDIT_DATA)
        [DataMember(Name = "LockEvent", EmitDefaultValue = false)]
        public byte[] LockEvent { get; set; }
        [DataMember(Name = "AuditCRC32", EmitDefaultValue = false)]
        public uint AuditCRC32 { get; set; }
        [DataMember(Name = "AuditCount", EmitDefaultValue = false)]
        public byte AuditCount { get; set; }

        public uDHSP_LockStatus(eMultiSegmentMessageClass eMessageID, eWirelessTechnology eWTech)
            : base(eMessageID, eWTech)
        {
            // Init only defers to the base, which makes sure the door list holder exists.
            Init(eWTech);
        }

        protected override void Init(eWirelessTechnology eWTech)
        {
            base.Init(eWTech);
        }

        // Audit text for the server: the audit records as hex
        public static string AssembleAudit(byte[] LockEvent)
        {
            return HexEncoder.ToString(LockEvent);
        }

        // Parse a ZigBee lock status payload: records [ID lo][ID hi][type][len][data]; a 0xF001
        // record holds the CRC32 of every byte before it
        public bool Deserialize(byte[] RecvBuf)
        {
            try
            {
                int index = 0;
                ushort Count = 0;
                // A record needs at least an id and a type, three bytes in all; one or two bytes
                // left at the end are ignored.
                while (index + 3 <= RecvBuf.Length)
                {
                    int iRecordStart = index;
                    // The id is little-endian: the bytes 0x0F 0x00 give id 15.
                    ushort ID = (ushort)(RecvBuf[index] | (RecvBuf[index + 1] << 8));
                    byte dType = RecvBuf[index + 2];
                    index += 3;

                    // GetAttributeLength gives either a fixed size or a negative code. The codes
                    // -1, -2 and -3 mean a length prefix of 1, 4 or 2 bytes comes before the data,
                    // and -4 makes the whole payload fail.
                    int tLen = ZigbeeAttribute.GetAttributeLength((eAttributeTypes)dType);
                    int iPrefix = tLen == -1 ? 1 : (tLen == -2 ? 4 : (tLen == -3 ? 2 : 0));
                    if (tLen == -4)
                        return false;
                    if (iPrefix > 0)
                    {
                        if (index + iPrefix > RecvBuf.Length)
                            return false;
                        tLen = 0;
                        // The prefix is little-endian. Example: the 2-byte prefix 0x10 0x00 gives
                        // 16 data bytes.
                        for (int i = 0; i < iPrefix; i++)
                            tLen |= RecvBuf[index + i] << (8 * i);
                        index += iPrefix;
                    }
                    // The length, fixed or read, must fit in what remains of the buffer. A 4-byte
                    // prefix whose top byte is 0x80 or more reads as negative and fails here too.
                    if (tLen < 0 || tLen > RecvBuf.Length - index)
                        return false;

                    byte[] data = null;
                    // Zero-length data leaves data null, which ToUInt reads as 0 and AUDIT_DATA
                    // stores as null.
                    if (tLen > 0)
                    {
                        data = new byte[tLen];
                        Array.Copy(RecvBuf, index, data, 0, tLen);
                        index += tLen;
                    }
                    // Count numbers every record, the CRC record included, and is passed on as
                    // iIndex.
                    Count++;

                    if (ID == 0xF001)
                    {
                        if (data == null || data.Length < 4)
                            return false;
                        // The CRC covers every byte from the start of the buffer up to the start
                        // of this record. It is compared with the first four data bytes, read in
                        // the byte order BitConverter uses on this platform.
                        byte[] byCRCBuffer = new byte[iRecordStart];
                        Array.Copy(RecvBuf, byCRCBuffer, iRecordStart);
                        // A malformed layout returns false, but a CRC mismatch throws, and the
                        // catch below wraps it.
                        if (CRCFirmware32.computeCRC32(0, ref byCRCBuffer) != BitConverter.ToUInt32(data, 0))
                            throw new Exception("uDHSP_LockStatus:CRC32 does not match");
                    }
                    else
                    {
                        // The return value is not checked, so records with unknown ids are
                        // skipped.
                        MapFromAttributs(ID, data, Count);
                    }
                }
                // Marks the end of the payload with the total record count. This class has no case
                // for that id and only reports false.
                MapFromAttributs((ushort)eSmartEnergyAttributes.ESE_uDHSP_DecodingCompleted, null, Count);
            }
            catch (Exception ed)
            {
                // Any exception, a null RecvBuf included, surfaces wrapped in this message.
                throw new Exception("uDHSP_LockStatus:Deserialize failed:", ed);
            }
            return true;
        }

        public void CopyToBase(uDHSP OtherBase)
        {
            // Copies, by name, each public property of OtherBase that this object also has, that
            // is writable here, and that is declared on OtherBase's type or one of its bases.
            // Values are assigned as they are, so arrays end up shared, not cloned.
            var properties = OtherBase.GetType().GetProperties();
            foreach (var otherproperty in properties)
            {
                var property = this.GetType().GetProperty(otherproperty.Name);
                if (property != null && property.CanWrite && property.DeclaringType.IsAssignableFrom(OtherBase.GetType()))
                {
                    property.SetValue(this, otherproperty.GetValue(OtherBase, null), null);
                }
            }
        }

        public string JsonSerialization()
        {
            string jsonString = string.Empty;
            try
            {
                using (MemoryStream stream1 = new MemoryStream())
                {
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(this.GetType());
                    ser.WriteObject(stream1, this);
                    jsonString = Encoding.UTF8.GetString(stream1.ToArray());
                }
            }
            catch (Exception ex)
            {
                // The serializer failure is kept as the inner exception.
                throw new Exception("uDHSP_LockStatus:JsonSerialization failed: ", ex);
            }
            return jsonString;
        }

        public static uDHSP_LockStatus JsonDeserialization(string jsonString)
        {
            uDHSP_LockStatus obj = null;
            try
            {
                byte[] data = Encoding.UTF8.GetBytes(jsonString);
                using (MemoryStream ms = new MemoryStream(data))
                {
                    DataContractJsonSerializer deSerializer = new DataContractJsonSerializer(typeof(uDHSP_LockStatus));
                    obj = (uDHSP_LockStatus)deSerializer.ReadObject(ms);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("uDHSP_LockStatus:JsonDeserialization failed: ", ex);
            }
            return obj;
        }

        protected override Array ClassAttributeEnumType()
        {
            // Supplies the full set of attribute ids of this message.
            return Enum.GetValues(typeof(eLockStatusAttributes));
        }

        protected override int GetMessageItemCT()
        {
            // A lock status message always carries a single item.
            return 1;
        }

        /// <summary>
        /// Little-endian from at most the first four bytes: {0x10, 0x27} gives 10000. Extra bytes
        /// are ignored, and null gives 0.
        /// </summary>
        private static uint ToUInt(object oData)
        {
            byte[] b = (byte[])oData;
            uint v = 0;
            for (int i = 0; b != null && i < b.Length && i < 4; i++)
                v |= (uint)b[i] << (8 * i);
            return v;
        }

        protected override bool MapFromAttributs(ushort ID, object oData, ushort iIndex)
        {
            bool bRet = true;
            try
            {
                // 0xF000 sets the transaction id before the enum switch; TRANS_ID (3) sets the
                // same property.
                if (ID == 0xF000)
                {
                    TransactionID = ToUInt(oData);
                    return true;
                }
                switch ((eLockStatusAttributes)ID)
                {
                    case eLockStatusAttributes.ESGIP_LOCK_STATUS_LOCK_ID: LockID = (ushort)ToUInt(oData); break;
                    case eLockStatusAttributes.ESGIP_LOCK_STATUS_ERROR: LockError = ToUInt(oData); break;
                    case eLockStatusAttributes.ESGIP_LOCK_STATUS_EVENT: LockEventCode = ToUInt(oData); break;
                    case eLockStatusAttributes.ESGIP_LOCK_STATUS_TRANS_ID: TransactionID = ToUInt(oData); break;
                    // Narrow properties keep only the low bits, so a 4-byte value sent for
                    // BatteryLevel keeps its low 16 bits.
                    case eLockStatusAttributes.ESGIP_LOCK_STATUS_BATTERY_LEVEL: BatteryLevel = (ushort)ToUInt(oData); break;
                    case eLockStatusAttributes.ESGIP_LOCK_STATUS_BATTERY_STATE: BatteryState = (byte)ToUInt(oData); break;
                    case eLockStatusAttributes.ESGIP_LOCK_STATUS_LOCK_HW_FLAGS: LockHWFlags = (byte)ToUInt(oData); break;
                    case eLockStatusAttributes.ESGIP_LOCK_STATUS_LOCK_FUNCTIONS: LockFunctions = ToUInt(oData); break;
                    case eLockStatusAttributes.ESGIP_LOCK_STATUS_ODOMETER: Odometer = ToUInt(oData); break;
                    case eLockStatusAttributes.ESGIP_LOCK_STATUS_LAST_KEYPRESS: LastKeyPress = (byte)ToUInt(oData); break;
                    case eLockStatusAttributes.ESGIP_LOCK_STATUS_OPENINGS: Openings = ToUInt(oData); break;
                    case eLockStatusAttributes.ESGIP_LOCK_STATUS_LOCK_STATE: LockState = (byte)ToUInt(oData); break;
                    case eLockStatusAttributes.ESGIP_LOCK_STATUS_LOCK_MODEL: LockModel = (ushort)ToUInt(oData); break;
                    case eLockStatusAttributes.ESGIP_LOCK_STATUS_CURRENT_TIME: LockCurrentTime = ToUInt(oData); break;
                    case eLockStatusAttributes.ESGIP_LOCK_STATUS_AUDIT_SEQ: AuditSequence = ToUInt(oData); break;
                    // Audit data keeps the received byte array itself, not a copy.
                    case eLockStatusAttributes.ESGIP_LOCK_STATUS_AUDIT_DATA: LockEvent = (byte[])oData; break;
                    case eLockStatusAttributes.ESGIP_LOCK_STATUS_AUDIT_CRC32: AuditCRC32 = ToUInt(oData); break;
                    case eLockStatusAttributes.ESGIP_LOCK_STATUS_AUDIT_COUNT: AuditCount = (byte)ToUInt(oData); break;
                    // Unknown ids, the 0xF10F end marker among them, report false.
                    default: bRet = false; break;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("uDHSP_LockStatus:MapFromAttributs failed: ", ex);
            }
            return bRet;
        }

        protected override bool MapToAttributs(ushort ID, ref object oData, ref eAttributeTypes AType, ushort iIndex)
        {
            bool bRet = true;
            switch ((eLockStatusAttributes)ID)
            {
                case eLockStatusAttributes.ESGIP_LOCK_STATUS_LOCK_ID: oData = LockID; AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE; break;
                case eLockStatusAttributes.ESGIP_LOCK_STATUS_ERROR: oData = LockError; AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE; break;
                case eLockStatusAttributes.ESGIP_LOCK_STATUS_EVENT: oData = LockEventCode; AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE; break;
                case eLockStatusAttributes.ESGIP_LOCK_STATUS_TRANS_ID: oData = TransactionID; AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE; break;
                case eLockStatusAttributes.ESGIP_LOCK_STATUS_BATTERY_LEVEL: oData = BatteryLevel; AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE; break;
                case eLockStatusAttributes.ESGIP_LOCK_STATUS_BATTERY_STATE: oData = BatteryState; AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE; break;
                // Hardware flags go out as BITMAP8, not INT8U.
                case eLockStatusAttributes.ESGIP_LOCK_STATUS_LOCK_HW_FLAGS: oData = LockHWFlags; AType = eAttributeTypes.ZCL_BITMAP8_ATTRIBUTE_TYPE; break;
                case eLockStatusAttributes.ESGIP_LOCK_STATUS_LOCK_FUNCTIONS: oData = LockFunctions; AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE; break;
                case eLockStatusAttributes.ESGIP_LOCK_STATUS_ODOMETER: oData = Odometer; AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE; break;
                case eLockStatusAttributes.ESGIP_LOCK_STATUS_LAST_KEYPRESS: oData = LastKeyPress; AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE; break;
                case eLockStatusAttributes.ESGIP_LOCK_STATUS_OPENINGS: oData = Openings; AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE; break;
                case eLockStatusAttributes.ESGIP_LOCK_STATUS_LOCK_STATE: oData = LockState; AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE; break;
                case eLockStatusAttributes.ESGIP_LOCK_STATUS_LOCK_MODEL: oData = LockModel; AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE; break;
                case eLockStatusAttributes.ESGIP_LOCK_STATUS_CURRENT_TIME: oData = LockCurrentTime; AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE; break;
                case eLockStatusAttributes.ESGIP_LOCK_STATUS_AUDIT_SEQ: oData = AuditSequence; AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE; break;
                case eLockStatusAttributes.ESGIP_LOCK_STATUS_AUDIT_DATA:
                    // With no audit data this attribute reports false, though oData and AType are
                    // still set.
                    bRet = LockEvent != null;
                    oData = LockEvent; AType = eAttributeTypes.ZCL_OCTET_STRING_ATTRIBUTE_TYPE; break;
                case eLockStatusAttributes.ESGIP_LOCK_STATUS_AUDIT_CRC32: oData = AuditCRC32; AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE; break;
                case eLockStatusAttributes.ESGIP_LOCK_STATUS_AUDIT_COUNT: oData = AuditCount; AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE; break;
                // 0xF000 has no case here, unlike in MapFromAttributs, so it reports false like
                // any other unknown id.
                default: bRet = false; break;
            }
            return bRet;
        }
    }
}
