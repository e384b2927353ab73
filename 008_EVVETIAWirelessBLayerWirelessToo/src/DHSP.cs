using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    // DHSP: the base of every gateway message, multi-segment (uDHSP) and legacy (XDHSP).
    //
    // A serialized message is a header followed by attribute records:
    //
    //   record  = [ID lo][ID hi][type: eAttributeTypes, 1 byte][length prefix][data]
    //             the data length comes from ZigbeeAttribute.GetAttributeLength(type):
    //               0, 1, 2, 4  fixed size, value little-endian, no prefix
    //               -1          1-byte length prefix (OCTET_STRING, CHAR_STRING)
    //               -2          4-byte little-endian length prefix (EPLEX_CUSTOM_BLOB)
    //               -3          2-byte little-endian length prefix (LONG strings, STRUCTURE)
    //   items   = the records of item 0, item 1, ... (GetMessageItemCT items) back to back,
    //             each record in the order of ClassAttributeEnumType(), sent when MapToAttributs
    //             returns true
    //   end     = record 0xF0FF (eGlobalAttributes.ESGIP_MSG_EOS), type 0, no data; it counts as
    //             an attribute
    //   0xF000 (transaction id, INT32U) is an ordinary record where a class sends it.
    //
    // Multi-segment header (uDHSP), 61 bytes, all values little-endian:
    //    0 u32 message class (eMultiSegmentMessageClass)   4 u32 total message length, header included
    //    8 u32 message sequence                            12 u16 number of attributes
    //   14 u16 gateway id      16 u16 node id              18 u32 device id
    //   22 u8  device type     23 u8  priority             24 u32 message time (ZCL seconds since 2000)
    //   28 u16 message expiry (minutes)                    30 u32 transaction id
    //   34 u8[6] gateway unique id (MAC)                   40 u32 client transaction id
    //   44 u16 client transaction status                   46 u16 transaction status
    //   48 u16 detail event id  50 u8 wireless technology  51 u8[10] reserved (0)
    //   (a Message_Received has no attributes but the EOS record, so it is 64 bytes long: the
    //   size that the multi-segment reader expects of a collision message.)
    //
    // Legacy header (XDHSP), 32 bytes, all values little-endian:
    //    0 u16 message class (eLegacyMessageClass)   2 u16 gateway id     4 u32 device id
    //    8 u32 message time (ZCL)                    12 u32 transaction id
    //   16 u8[6] gateway unique id (MAC)             22 u16 node id
    //   24 u32 total message length, header included
    //   28 u8 device type   29 u8 priority   30 u16 message TTL (minutes)
    //
    // The header fields are also the JSON data members below, so a message built from JSON
    // keeps its header.
    [Serializable]
    [DataContract(Name = "DHSP")]
    public abstract class DHSP
    {
        protected ushort m_GatewayID;
        protected byte[] m_GatewayUniqueID = new byte[6];
        protected ushort m_NodeID;
        protected uint m_TransactionID;
        protected byte m_Priority;
        protected DateTime m_MessageTime = DateTime.Now;
        protected eDeviceTypes m_DeviceType;
        protected uint m_DeviceID;
        protected string m_OperatorName = string.Empty;
        protected uint m_ClientTransactionID;
        protected eTransactionStatus m_ClientTransactionStatus;
        protected eTransactionStatus m_TransactionStatus;
        protected eWirelessCommandType m_DetailEventID;
        protected eWirelessTechnology m_wTech;

        protected DHSP()
        {
        }

        [DataMember(Name = "GatewayID")]
        public ushort GatewayID { get { return m_GatewayID; } set { m_GatewayID = value; } }

        [DataMember(Name = "GatewayUniqueID")]
        public byte[] GatewayUniqueID { get { return m_GatewayUniqueID; } set { m_GatewayUniqueID = value; } }

        [DataMember(Name = "NodeID")]
        public ushort NodeID { get { return m_NodeID; } set { m_NodeID = value; } }

        [DataMember(Name = "TransactionID")]
        public uint TransactionID { get { return m_TransactionID; } set { m_TransactionID = value; } }

        [DataMember(Name = "Priority")]
        public byte Priority { get { return m_Priority; } set { m_Priority = value; } }

        [DataMember(Name = "MessageTime")]
        public DateTime MessageTime { get { return m_MessageTime; } set { m_MessageTime = value; } }

        [DataMember(Name = "DeviceType")]
        public eDeviceTypes DeviceType { get { return m_DeviceType; } set { m_DeviceType = value; } }

        [DataMember(Name = "DeviceID")]
        public uint DeviceID { get { return m_DeviceID; } set { m_DeviceID = value; } }

        [DataMember(Name = "OperatorName")]
        public string OperatorName { get { return m_OperatorName; } set { m_OperatorName = value; } }

        [DataMember(Name = "ClientTransactionID")]
        public uint ClientTransactionID { get { return m_ClientTransactionID; } set { m_ClientTransactionID = value; } }

        [DataMember(Name = "ClientTransactionStatus")]
        public eTransactionStatus ClientTransactionStatus { get { return m_ClientTransactionStatus; } set { m_ClientTransactionStatus = value; } }

        // named apart from the TransactionStatus that transaction classes carry as an attribute
        [DataMember(Name = "MessageTransactionStatus")]
        public eTransactionStatus TransactionStatus { get { return m_TransactionStatus; } set { m_TransactionStatus = value; } }

        [DataMember(Name = "DetailEventID")]
        public eWirelessCommandType DetailEventID { get { return m_DetailEventID; } set { m_DetailEventID = value; } }

        #region template methods

        // Initialize message arguments
        protected virtual void Init(eWirelessTechnology eWTech)
        {
            m_wTech = eWTech;
            if (m_GatewayUniqueID == null)
                m_GatewayUniqueID = new byte[6];
            m_MessageTime = DateTime.Now;
        }

        // Attribute ids of the class, in the order they are sent
        protected abstract System.Array ClassAttributeEnumType();

        // Number of items (not including header)
        protected abstract int GetMessageItemCT();

        // Initialize from wire attributs to internal object
        protected abstract bool MapFromAttributs(ushort ID, object oData, ushort iIndex);

        // Convert from object to wire; returns false when the attribute is not sent
        protected abstract bool MapToAttributs(ushort ID, ref object oData, ref eAttributeTypes AType, ushort iIndex);

        // Serialize the whole message (header + attributes)
        public abstract byte[] XSerialize(ref ushort nAttributes, bool bEncrypt);

        #endregion

        #region attribute records

        // Attribute records of all items followed by the EOS record; adds the number of records
        // (EOS included) to GrandTotalNumberOfAttributs
        public virtual byte[] XSerializeAttributes(ref ushort GrandTotalNumberOfAttributs)
        {
            List<byte> aRet = new List<byte>(256);
            Array attributes = ClassAttributeEnumType();
            int nMessageItems = GetMessageItemCT();

            for (ushort nMsgNumber = 0; nMsgNumber < nMessageItems; nMsgNumber++)
            {
                foreach (object oID in attributes)
                {
                    ushort wAttribId = (ushort)(Convert.ToInt64(oID) & 0xFFFF);
                    object oData = null;
                    eAttributeTypes AType = eAttributeTypes.ZCL_UNKNOWN_ATTRIBUTE_TYPE;

                    // an attribute left without a type (the NONE entries of the enums) is not sent
                    if (MapToAttributs(wAttribId, ref oData, ref AType, nMsgNumber) && AType != eAttributeTypes.ZCL_UNKNOWN_ATTRIBUTE_TYPE)
                    {
                        aRet.AddRange(BuildAttribute(wAttribId, oData, AType));
                        GrandTotalNumberOfAttributs++;
                    }
                }
            }

            aRet.AddRange(BuildAttribute(Convert.ToUInt16(eGlobalAttributes.ESGIP_MSG_EOS), null, eAttributeTypes.ZCL_NO_DATA_ATTRIBUTE_TYPE));
            GrandTotalNumberOfAttributs++;
            return aRet.ToArray();
        }

        // One attribute record: ID (LE), type, length prefix by category, data
        protected static byte[] BuildAttribute(ushort wAttribId, object oData, eAttributeTypes AType)
        {
            int iLen = ZigbeeAttribute.GetAttributeLength(AType);
            byte[] prefix = null;
            byte[] data = null;

            if (iLen >= 0)
            {
                data = iLen > 0 ? Serialize(oData, iLen) : new byte[0];
            }
            else if (iLen == -1 || iLen == -2 || iLen == -3)
            {
                data = (byte[])oData ?? new byte[0];
                int iPrefix = (iLen == -1) ? 1 : (iLen == -2 ? 4 : 2);
                if (iPrefix < 4 && data.Length >= (1 << (8 * iPrefix)))
                    throw new Exception("DHSP:BuildAttribute - attribute 0x" + wAttribId.ToString("X4") + " too long: " + data.Length.ToString());
                prefix = Serialize((uint)data.Length, iPrefix);
            }
            else
            {
                throw new Exception("DHSP:BuildAttribute - attribute type not defined:" + AType.ToString());
            }

            int iPrefixLen = prefix == null ? 0 : prefix.Length;
            byte[] record = new byte[3 + iPrefixLen + data.Length];
            record[0] = (byte)(wAttribId & 0xFF);
            record[1] = (byte)(wAttribId >> 8);
            record[2] = (byte)AType;
            if (prefix != null)
                prefix.CopyTo(record, 3);
            data.CopyTo(record, 3 + iPrefixLen);
            return record;
        }

        // Parse the attribute records of buf[start..end) and hand each one to MapFromAttributs,
        // iIndex being the 1-based record count. The EOS record must end the list.
        // Returns false on a truncated or malformed list.
        protected bool ParseAttributes(byte[] buf, int start, int end, ref ushort nAttributes)
        {
            int index = start;
            ushort count = 0;
            ushort usEOS = Convert.ToUInt16(eGlobalAttributes.ESGIP_MSG_EOS);

            while (index + 3 <= end)
            {
                ushort ID = (ushort)(buf[index] | (buf[index + 1] << 8));
                eAttributeTypes AType = (eAttributeTypes)buf[index + 2];
                index += 3;

                int tLen = ZigbeeAttribute.GetAttributeLength(AType);
                int iPrefix = 0;
                switch (tLen)
                {
                    case -1: iPrefix = 1; break;
                    case -2: iPrefix = 4; break;
                    case -3: iPrefix = 2; break;
                    case -4: return false;
                }
                if (iPrefix > 0)
                {
                    if (index + iPrefix > end)
                        return false;
                    long lLen = 0;
                    for (int i = 0; i < iPrefix; i++)
                        lLen |= (long)buf[index + i] << (8 * i);
                    index += iPrefix;
                    if (lLen > int.MaxValue)
                        return false;
                    tLen = (int)lLen;
                }
                if (tLen > end - index)
                    return false;

                byte[] data = null;
                if (tLen > 0 || iPrefix > 0)
                {
                    data = new byte[tLen];
                    Array.Copy(buf, index, data, 0, tLen);
                    index += tLen;
                }

                count++;
                MapFromAttributs(ID, data, count);

                if (ID == usEOS)
                {
                    nAttributes = count;
                    return index == end;
                }
            }
            return false;
        }

        #endregion

        #region value conversions

        // Write value (any integral, bool or enum) as exactly size bytes, little-endian
        public static byte[] Serialize(object value, int size)
        {
            ulong v = 0;
            if (value != null)
            {
                switch (Convert.GetTypeCode(value))
                {
                    case TypeCode.SByte:
                    case TypeCode.Int16:
                    case TypeCode.Int32:
                    case TypeCode.Int64:
                        v = unchecked((ulong)Convert.ToInt64(value));
                        break;
                    default:
                        v = Convert.ToUInt64(value);
                        break;
                }
            }
            byte[] aRet = new byte[size];
            for (int i = 0; i < size && i < 8; i++)
                aRet[i] = (byte)(v >> (8 * i));
            return aRet;
        }

        // Read the first size bytes of data (little-endian) as a value of the given type
        public static bool DeSerialize(ref byte[] data, int size, Type type, ref object value)
        {
            if (data == null || data.Length < size || size <= 0 || size > 8)
                return false;

            ulong v = 0;
            for (int i = 0; i < size; i++)
                v |= (ulong)data[i] << (8 * i);

            Type t = type.IsEnum ? Enum.GetUnderlyingType(type) : type;
            object o;
            switch (Type.GetTypeCode(t))
            {
                case TypeCode.Boolean: o = v != 0; break;
                case TypeCode.Byte: o = (byte)v; break;
                case TypeCode.SByte: o = (sbyte)v; break;
                case TypeCode.UInt16: o = (ushort)v; break;
                case TypeCode.Int16: o = (short)v; break;
                case TypeCode.UInt32: o = (uint)v; break;
                case TypeCode.Int32: o = size < 4 ? (int)SignExtend(v, size) : (int)v; break;
                case TypeCode.UInt64: o = v; break;
                case TypeCode.Int64: o = SignExtend(v, size); break;
                default: return false;
            }
            value = type.IsEnum ? Enum.ToObject(type, o) : o;
            return true;
        }

        private static long SignExtend(ulong v, int size)
        {
            int shift = 64 - 8 * size;
            return ((long)(v << shift)) >> shift;
        }

        protected static void PutUInt(byte[] buf, int offset, ulong value, int size)
        {
            for (int i = 0; i < size; i++)
                buf[offset + i] = (byte)(value >> (8 * i));
        }

        protected static uint GetUInt(byte[] buf, int offset, int size)
        {
            uint v = 0;
            for (int i = 0; i < size; i++)
                v |= (uint)buf[offset + i] << (8 * i);
            return v;
        }

        // ZCL time: seconds since 2000-01-01 00:00:00
        private static readonly DateTime ZCLEpoch = new DateTime(2000, 1, 1, 0, 0, 0);

        public static uint ConvertDateTimeToZCL(DateTime dt)
        {
            double seconds = (dt - ZCLEpoch).TotalSeconds;
            if (seconds <= 0)
                return 0;
            if (seconds >= uint.MaxValue)
                return uint.MaxValue;
            return (uint)seconds;
        }

        public static DateTime ConvertToDateTime(uint zcl)
        {
            return ZCLEpoch.AddSeconds(zcl);
        }

        #endregion

        #region nested helpers

        // CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320) of firmware files, blobs and
        // lock payloads; seed 0 gives the standard CRC-32
        public static class CRCFirmware32
        {
            private static readonly uint[] Table = BuildTable();

            private static uint[] BuildTable()
            {
                uint[] table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    table[n] = c;
                }
                return table;
            }

            public static uint computeCRC32(uint seed, ref byte[] data)
            {
                uint crc = ~seed;
                if (data != null)
                {
                    foreach (byte b in data)
                        crc = Table[(crc ^ b) & 0xFF] ^ (crc >> 8);
                }
                return ~crc;
            }
        }

        // Hex text of a byte array, two upper-case digits a byte, no separator
        public static class HexEncoder
        {
            public static string ToString(byte[] data)
            {
                if (data == null)
                    return string.Empty;
                StringBuilder sb = new StringBuilder(data.Length * 2);
                foreach (byte b in data)
                    sb.Append(b.ToString("X2"));
                return sb.ToString();
            }
        }

        #endregion
    }
}
