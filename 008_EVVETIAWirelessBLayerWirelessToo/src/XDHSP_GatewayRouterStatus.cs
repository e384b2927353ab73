/*
 * Collects the status of each controller (node id, ZigBee state flags, known and online lock
 * counts) as a list of ControllerStatusInfo items and maps it to and from legacy attributes. When
 * parsing, attributes fill a pending item in m_Current, and a node-id attribute or the 0xF0FF
 * marker at an index above 1 commits it to the list. When sending, the list count sets the number
 * of items and iIndex picks which one supplies the values. The JSON helpers round-trip the object,
 * list included.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    // MESSAGE CODE: 0x21 Gateway / Router Status (legacy): one item per controller (gateway, routers)
    [Serializable]
    [DataContract(Name = "XDHSP_GatewayRouterStatus")]
    public class XDHSP_GatewayRouterStatus : XDHSP
    {
        public enum eGatewayRouterStatusAttributes
        {
            ESGIP_HUB_STATUS_NODEID = 0x2100,           // INT16U controller node id (first attribute of an item)
            ESGIP_HUB_STATUS_ZIGBEE_STATE = 0x2101,     // BITMAP8 eZigBeeState
            ESGIP_HUB_STATUS_TOTAL_LOCK_COUNT = 0x2102, // INT16U locks known to the controller
            ESGIP_HUB_STATUS_LOCK_COUNT = 0x2103,       // INT16U locks online
            ESGIP_HUB_STATUS_NONE = 0xFFFF,
        }

        /// <summary>
        /// Flags, so a state of 0x03 means both NetworkUp and EnableJoin.
        /// </summary>
        [Flags]
        public enum eZigBeeState : byte
        {
            None = 0x00,
            NetworkUp = 0x01,
            EnableJoin = 0x02,
        }

        [Serializable]
        [DataContract(Name = "ControllerStatusInfo")]
        public class ControllerStatusInfo
        {
            [DataMember(Name = "NodeID")]
            public ushort m_NodeID;
            [DataMember(Name = "ZigBeeState")]
            public eZigBeeState m_ZigBeeState;
            [DataMember(Name = "TotalLockCount")]
            public ushort m_TotalLockCount;
            [DataMember(Name = "LockCount")]
            public ushort m_LockCount;
        }

        private List<ControllerStatusInfo> m_ControllerList;
        /// <summary>
        /// The item being filled while attributes are parsed; it joins the list only through the
        /// private AddToList.
        /// </summary>
        private ControllerStatusInfo m_Current = new ControllerStatusInfo();

        [DataMember(Name = "ControllerStatusInfoList")]
        public List<ControllerStatusInfo> StatusList { get { return m_ControllerList; } set { m_ControllerList = value; } }

        public IList<ControllerStatusInfo> GetControllerList()
        {
            // Wraps the list without copying it, so later additions show through; throws if the
            // list is null.
            return m_ControllerList.AsReadOnly();
        }

        public XDHSP_GatewayRouterStatus(eLegacyMessageClass eMessageID) : base(eMessageID)
        {
            Init(eWirelessTechnology.EPlex);
        }

        protected override void Init(eWirelessTechnology eWTech)
        {
            base.Init(eWTech);
            m_ControllerList = new List<ControllerStatusInfo>();
        }

        public void AddToList(ControllerStatusInfo AnItem)
        {
            // A null item is ignored rather than added.
            if (AnItem != null)
                m_ControllerList.Add(AnItem);
        }

        // Commit the item being parsed
        private void AddToList()
        {
            // Init normally creates the list, but an instance built by the JSON deserializer,
            // which runs no constructor, may arrive here with a null list.
            if (m_ControllerList == null)
                m_ControllerList = new List<ControllerStatusInfo>();
            m_ControllerList.Add(m_Current);
            // A fresh item replaces the committed one, so later attributes cannot change an item
            // already in the list.
            m_Current = new ControllerStatusInfo();
        }

        public string JsonSerialization()
        {
            string Message = string.Empty;
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(GetType());
                    ser.WriteObject(ms, this);
                    Message = Encoding.UTF8.GetString(ms.ToArray());
                }
            }
            catch (Exception ex)
            {
                throw new Exception("XDHSP_GatewayRouterStatus:JsonSerialization failed: ", ex);
            }
            return Message;
        }

        public static XDHSP_GatewayRouterStatus JsonDeserialization(string jsonString)
        {
            XDHSP_GatewayRouterStatus obj = null;
            try
            {
                using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonString)))
                {
                    DataContractJsonSerializer deSerializer = new DataContractJsonSerializer(typeof(XDHSP_GatewayRouterStatus));
                    obj = (XDHSP_GatewayRouterStatus)deSerializer.ReadObject(ms);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("XDHSP_GatewayRouterStatus:JsonDeserialization failed: ", ex);
            }
            return obj;
        }

        private static uint ToUInt(object oData)
        {
            byte[] b = (byte[])oData;
            uint v = 0;
            for (int i = 0; b != null && i < b.Length && i < 4; i++)
                v |= (uint)b[i] << (8 * i);
            return v;
        }

        protected override Array ClassAttributeEnumType()
        {
            return Enum.GetValues(typeof(eGatewayRouterStatusAttributes));
        }

        protected override int GetMessageItemCT()
        {
            // Three stored controllers give 3; an empty list gives 0, and 1 is reported only when
            // there is no list at all.
            if (m_ControllerList != null)
                return m_ControllerList.Count;
            return 1;
        }

        protected override bool MapFromAttributs(ushort ID, object oData, ushort iIndex)
        {
            bool bRet = true;
            try
            {
                // m_Current can be null on a JSON-deserialized instance, whose field initializer
                // never ran.
                if (m_Current == null)
                    m_Current = new ControllerStatusInfo();
                if (ID == 0xF000)
                    TransactionID = ToUInt(oData);
                else if (ID == 0xF0FF)
                {
                    // 0xF0FF carries no value; it only commits the pending item, and at index 1 it
                    // does nothing.
                    if (iIndex > 1)
                        AddToList();
                }
                else switch ((eGatewayRouterStatusAttributes)ID)
                {
                    // The node id opens an item: at index 1 it fills the first pending item; at
                    // index 2 it first commits that item to the list, then starts filling a new
                    // one. Attributes that arrive before any node id land in the same pending
                    // item.
                    case eGatewayRouterStatusAttributes.ESGIP_HUB_STATUS_NODEID:
                        if (iIndex > 1)
                            AddToList();
                        m_Current.m_NodeID = (ushort)ToUInt(oData);
                        break;
                    // An undefined flag value is stored as is; the enum cast does not check it.
                    case eGatewayRouterStatusAttributes.ESGIP_HUB_STATUS_ZIGBEE_STATE: m_Current.m_ZigBeeState = (eZigBeeState)ToUInt(oData); break;
                    case eGatewayRouterStatusAttributes.ESGIP_HUB_STATUS_TOTAL_LOCK_COUNT: m_Current.m_TotalLockCount = (ushort)ToUInt(oData); break;
                    case eGatewayRouterStatusAttributes.ESGIP_HUB_STATUS_LOCK_COUNT: m_Current.m_LockCount = (ushort)ToUInt(oData); break;
                    // Unknown IDs return false without touching the pending item.
                    default: bRet = false; break;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("XDHSP_GatewayRouterStatus:MapFromAttributs failed: ", ex);
            }
            return bRet;
        }

        // iIndex: the item sent
        protected override bool MapToAttributs(ushort ID, ref object oData, ref eAttributeTypes AType, ushort iIndex)
        {
            // Here iIndex is a zero-based list position: with two stored items, 0 and 1 pick them
            // and any higher index falls back to the pending m_Current.
            ControllerStatusInfo item = (m_ControllerList != null && m_ControllerList.Count > iIndex) ? m_ControllerList[iIndex] : m_Current;
            switch ((eGatewayRouterStatusAttributes)ID)
            {
                case eGatewayRouterStatusAttributes.ESGIP_HUB_STATUS_NODEID: oData = item.m_NodeID; AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE; return true;
                // The flags go out as one byte with the BITMAP8 type.
                case eGatewayRouterStatusAttributes.ESGIP_HUB_STATUS_ZIGBEE_STATE: oData = (byte)item.m_ZigBeeState; AType = eAttributeTypes.ZCL_BITMAP8_ATTRIBUTE_TYPE; return true;
                case eGatewayRouterStatusAttributes.ESGIP_HUB_STATUS_TOTAL_LOCK_COUNT: oData = item.m_TotalLockCount; AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE; return true;
                case eGatewayRouterStatusAttributes.ESGIP_HUB_STATUS_LOCK_COUNT: oData = item.m_LockCount; AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE; return true;
                default: return false;
            }
        }
    }
}
