/*
 * Holds the identification a gateway reports (firmware version, ZigBee channel, PAN id and MAC)
 * and maps it to and from legacy attributes, one item per message. MapFromAttributs decodes each
 * received attribute into a field, MapToAttributs supplies each field with its ZCL type for
 * sending, and the JSON helpers round-trip the whole object through DataContractJsonSerializer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    // MESSAGE CODE: 0x20 Gateway / Router Identification (legacy), sent by a gateway (also over USB)
    [Serializable]
    [DataContract(Name = "XDHSP_GatewayRouterIdentification")]
    public class XDHSP_GatewayRouterIdentification : XDHSP
    {
        public enum eGatewayRouterIdentificationAttributes
        {
            ESGIP_HUB_ID_FW_VERSION = 0x2000,       // INT32U firmware version
            ESGIP_HUB_ID_ZIGBEE_CHANNEL = 0x2001,   // INT8U ZigBee channel
            ESGIP_HUB_ID_ZIGBEE_PANID = 0x2002,     // INT16U ZigBee PAN id
            ESGIP_HUB_ID_ZIGBEE_MAC = 0x2003,       // OCTET_STRING ZigBee MAC
            ESGIP_HUB_ID_NONE = 0xFFFF,
        }

        private uint m_FirmwareVersion;
        private byte m_ZigbeeChannel;
        private ushort m_ZigbeePANID;
        private byte[] m_ZigbeeMAC;

        [DataMember(Name = "FirmwareVersion")]
        public uint FirmwareVersion { get { return m_FirmwareVersion; } set { m_FirmwareVersion = value; } }
        [DataMember(Name = "ZigBeeChannel")]
        public byte ZigbeeChannel { get { return m_ZigbeeChannel; } set { m_ZigbeeChannel = value; } }
        [DataMember(Name = "ZigBeePANID")]
        public ushort ZigbeePANID { get { return m_ZigbeePANID; } set { m_ZigbeePANID = value; } }
        /// <summary>
        /// EmitDefaultValue false drops the ZigBeeMAC member from the JSON while the MAC is null.
        /// </summary>
        [DataMember(Name = "ZigBeeMAC", EmitDefaultValue = false)]
        public byte[] ZigbeeMAC { get { return m_ZigbeeMAC; } set { m_ZigbeeMAC = value; } }

        public XDHSP_GatewayRouterIdentification(eLegacyMessageClass eMessageID) : base(eMessageID)
        {
            // Init only runs the base setup with the EPlex technology; this class adds no state of
            // its own there.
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
                using (MemoryStream ms = new MemoryStream())
                {
                    // GetType() rather than the declared type, so a derived instance is written
                    // with its own contract.
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(GetType());
                    ser.WriteObject(ms, this);
                    Message = Encoding.UTF8.GetString(ms.ToArray());
                }
            }
            catch (Exception ex)
            {
                // Serializer failures are rethrown wrapped, with the class and method named in the
                // message; nothing is returned on failure.
                throw new Exception("XDHSP_GatewayRouterIdentification:JsonSerialization failed: ", ex);
            }
            return Message;
        }

        public static XDHSP_GatewayRouterIdentification JsonDeserialization(string jsonString)
        {
            XDHSP_GatewayRouterIdentification obj = null;
            try
            {
                using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonString)))
                {
                    // The data contract serializer builds the object without running its
                    // constructor or field initializers, so Init is not called and only the
                    // members present in the JSON are set.
                    DataContractJsonSerializer deSerializer = new DataContractJsonSerializer(typeof(XDHSP_GatewayRouterIdentification));
                    obj = (XDHSP_GatewayRouterIdentification)deSerializer.ReadObject(ms);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("XDHSP_GatewayRouterIdentification:JsonDeserialization failed: ", ex);
            }
            return obj;
        }

        private static uint ToUInt(object oData)
        {
            // Reads the attribute value as raw bytes, least significant first, using at most the
            // first 4: {0x34, 0x12} gives 0x1234, and null or empty gives 0. A value that is not a
            // byte array throws InvalidCastException.
            byte[] b = (byte[])oData;
            uint v = 0;
            for (int i = 0; b != null && i < b.Length && i < 4; i++)
                v |= (uint)b[i] << (8 * i);
            return v;
        }

        protected override Array ClassAttributeEnumType()
        {
            return Enum.GetValues(typeof(eGatewayRouterIdentificationAttributes));
        }

        protected override int GetMessageItemCT()
        {
            // Identification is a single item, so the count is always 1.
            return 1;
        }

        protected override bool MapFromAttributs(ushort ID, object oData, ushort iIndex)
        {
            bool bRet = true;
            try
            {
                // 0xF000 is not in the attribute enum; it carries the transaction id, decoded the
                // same way as the other integers.
                if (ID == 0xF000)
                    TransactionID = ToUInt(oData);
                else switch ((eGatewayRouterIdentificationAttributes)ID)
                {
                    case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_FW_VERSION: m_FirmwareVersion = ToUInt(oData); break;
                    // Narrowing casts keep only the low bytes, so a 2-byte channel value of 0x0115
                    // stores 0x15.
                    case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_ZIGBEE_CHANNEL: m_ZigbeeChannel = (byte)ToUInt(oData); break;
                    case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_ZIGBEE_PANID: m_ZigbeePANID = (ushort)ToUInt(oData); break;
                    // The MAC array is kept as received; the cast copies no bytes.
                    case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_ZIGBEE_MAC: m_ZigbeeMAC = (byte[])oData; break;
                    default: bRet = false; break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions, such as a failed cast in ToUInt, are rethrown wrapped with the class
                // and method name.
                throw new Exception("XDHSP_GatewayRouterIdentification:MapFromAttributs failed: ", ex);
            }
            return bRet;
        }

        protected override bool MapToAttributs(ushort ID, ref object oData, ref eAttributeTypes AType, ushort iIndex)
        {
            switch ((eGatewayRouterIdentificationAttributes)ID)
            {
                case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_FW_VERSION: oData = m_FirmwareVersion; AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE; return true;
                case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_ZIGBEE_CHANNEL: oData = m_ZigbeeChannel; AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE; return true;
                case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_ZIGBEE_PANID: oData = m_ZigbeePANID; AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE; return true;
                case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_ZIGBEE_MAC:
                    oData = m_ZigbeeMAC; AType = eAttributeTypes.ZCL_OCTET_STRING_ATTRIBUTE_TYPE;
                    // Channel, PAN id and version are always reported, but the MAC attribute
                    // reports false while no MAC is set.
                    return m_ZigbeeMAC != null;
                default: return false;
            }
        }
    }
}
