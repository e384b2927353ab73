/*
 * Carries a list of Zigbee routing nodes, each with a device type, node ID, forward node ID and
 * RSSI/LQI values, and maps that list to and from a flat attribute stream. Decoding goes through
 * MapFromAttributs one attribute at a time. Values land in scratch properties, and the node they
 * describe is pushed into the list when the next device-type attribute or the list terminator
 * arrives. Encoding runs the other way: MapToAttributs loads list entry iIndex into the same
 * scratch properties and returns the requested one. Duplicate node IDs are dropped through
 * ExistInList, which shares a static field with its search predicate.
 */
namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Json;
    using System.Text;

    /// <summary>
    /// Of this class's own members, only StatusList carries DataMember, so the scratch properties
    /// stay out of the JSON.
    /// </summary>
    [Serializable]
    [DataContract(Name = "XDHSP_ZigbeeNetworkTopology")]
    public class XDHSP_ZigbeeNetworkTopology : XDHSP
    {
        /// <summary>
        /// XDHSP_ZigbeeNetworkTopology attributes
        /// </summary>
        public enum eZigbeeNetworkTopologyAttributes
        {
            /// <summary>
            /// Node Device Type.
            /// </summary>
            ESGIP_ROUTE_INFO_DEVICE_TYPE = 0x02200,
            /// <summary>
            /// Node ID.
            /// </summary>
            ESGIP_ROUTE_INFO_NODE_ID = 0x02201,
            /// <summary>
            /// Forward Node ID.
            /// </summary>
            ESGIP_ROUTE_INFO_FORWARD_NODE_ID = 0x2202,
            /// <summary>
            /// RSSI To.
            /// </summary>
            ESGIP_ROUTE_INFO_RSSI_TO = 0x2203,
            /// <summary>
            /// RSSI From.
            /// </summary>
            ESGIP_ROUTE_INFO_RSSI_FROM = 0x2204,
            /// <summary>
            /// LQI To.
            /// </summary>
            ESGIP_ROUTE_INFO_LQI_TO = 0x2205,
            /// <summary>
            /// LQI From.
            /// </summary>
            ESGIP_ROUTE_INFO_LQI_FROM = 0x2206,
            /// <summary>
            /// No Attribute.
            /// </summary>
            ESGIP_ROUTE_INFO_NONE = 0xFFFF
        }

        /// <summary>
        /// Sub Message Classes
        /// </summary>
        [Serializable]
        [DataContract(Name = "ZigbeeNetworkTopologyInfo")]

        public class ControllerTopologyInfo
        {
            /// <summary>
            /// Device Type.
            /// </summary>
            [DataMember(Name = "DeviceType")]
            public byte m_ZDeviceType;
            /// <summary>
            /// Node ID.
            /// </summary>
            [DataMember(Name = "NodeID")]
            public ushort m_NodeID;
            /// <summary>
            /// Forward Node ID.
            /// </summary>
            [DataMember(Name = "ForwardNodeID")]
            public ushort m_ForwardNodeID;
            /// <summary>
            /// RSSI To.
            /// </summary>
            [DataMember(Name = "RSSITo")]
            public byte m_RSSITo;
            /// <summary>
            /// RSSI From.
            /// </summary>
            [DataMember(Name = "RSSIFrom")]
            public byte m_RSSIFrom;
            /// <summary>
            /// LQI From.
            /// </summary>
            [DataMember(Name = "LQIFrom")]
            public byte m_LQIFrom;
            /// <summary>
            /// LQI To.
            /// </summary>
            [DataMember( Name = "LQITo")]
            public byte m_LQITo;
        }

        /// <summary>
        /// Entries added through either AddToList never share a node ID, but StatusList's setter
        /// can replace the list with any content.
        /// </summary>
        private List<ControllerTopologyInfo> m_ControllerList;
        /// <summary>
        /// Scratch values for the node being decoded or encoded: MapFromAttributs fills them, the
        /// private AddToList copies them into a new entry, and MapToAttributs reloads them from the
        /// list. NodeID, which is used alongside them, is inherited from XDHSP.
        /// </summary>
        private byte m_ZDeviceType;
        private ushort m_ForwardNodeID;
        private byte m_RSSITo;
        private byte m_RSSIFrom;
        /// <summary>
        /// Unlike the other scratch values, these two are public fields as well as being exposed
        /// through properties, and both routes read and write the same storage.
        /// </summary>
        public byte m_LQIFrom;
        public byte m_LQITo;
        /// <summary>
        /// Hold current controller ID for searching on list. NOTE: This cannot be thread safe
        /// </summary>
        private static ushort CurrentTNodeID;

        /// <summary>
        /// StatusList - List of Zigbee network topology nodes
        /// </summary>
        [DataMember(Name = "ZigBeeNetworkTopologyList")]
        public List<ControllerTopologyInfo> StatusList
        {
            get
            {
                return m_ControllerList;
            }
            set
            {
                m_ControllerList = value;
            }
        }

        /// <summary>
        /// Returns every member of the attribute enum, including the 0xFFFF none value; temp serves
        /// only to supply the enum type.
        /// </summary>
        protected override Array ClassAttributeEnumType()
        {
            eZigbeeNetworkTopologyAttributes temp = eZigbeeNetworkTopologyAttributes.ESGIP_ROUTE_INFO_DEVICE_TYPE;
            return Enum.GetValues(temp.GetType());
        }

        /// <summary>
        /// These are plain get/set pairs over the scratch fields, so a decode, an encode or a
        /// public AddToList overwrites whatever a caller stored here.
        /// </summary>
        public byte ZDeviceType
        {
            get
            {
                return m_ZDeviceType;
            }
            set
            {
                m_ZDeviceType = value;
            }
        }
        public ushort ForwardNodeID
        {
            get
            {
                return m_ForwardNodeID;
            }
            set
            {
                m_ForwardNodeID = value;
            }
        }
        public byte RSSITo
        {
            get
            {
                return m_RSSITo;
            }
            set
            {
                m_RSSITo = value;
            }
        }
        public byte RSSIFrom
        {
            get
            {
                return m_RSSIFrom;
            }
            set
            {
                m_RSSIFrom = value;
            }
        }
        public byte LQITo
        {
            get
            {
                return m_LQITo;
            }
            set
            {
                m_LQITo = value;
            }
        }
        public byte LQIFrom
        {
            get
            {
                return m_LQIFrom;
            }
            set
            {
                m_LQIFrom = value;
            }
        }



        /// <summary>
        /// Create Zigbee Network Topology Message
        /// </summary>
        /// <param name="eMessageID">eLegacyMessageClass</param>
        public XDHSP_ZigbeeNetworkTopology(eLegacyMessageClass eMessageID) : base(eMessageID)
        {
            // The constructor always fixes the wireless technology to EPlex.
            Init(eWirelessTechnology.EPlex);
        }

        /// <summary>
        /// Common Instantiated Members
        /// </summary>
        /// <param name="eWTech">Wireless Technology</param>
        protected override void Init(eWirelessTechnology eWTech)
        {
            base.Init(eWTech);
            // Every Init call starts a new empty list, discarding any entries already held.
            m_ControllerList = new List<ControllerTopologyInfo>();
        }
        /// <summary>
        /// GetControllerList - Return Controllers in list
        /// </summary>
        /// <returns>Whole ReportList</returns>
        public IList<ControllerTopologyInfo> GetControllerList()
        {
            // Callers get a read-only wrapper over the live list, so they see later additions but
            // cannot add; StatusList, by contrast, hands out the list itself.
            return m_ControllerList.AsReadOnly();
        }

        /// <summary>
        /// Public add topology node to list.
        /// </summary>
        /// <returns>True OnSuccess</returns>
        public bool AddToList(ControllerTopologyInfo ci)
        {
            bool bRetVal = true;
            try
            {
                // A null node is refused with false rather than with an exception.
                if (ci == null)
                {
                    bRetVal = false;
                }
                else
                {
                    // The copy into the scratch properties is needed because ExistInList searches
                    // by the NodeID property; it also overwrites any node currently being decoded.
                    ZDeviceType = ci.m_ZDeviceType;
                    NodeID = ci.m_NodeID;
                    ForwardNodeID = ci.m_ForwardNodeID;
                    RSSIFrom = ci.m_RSSIFrom;
                    RSSITo = ci.m_RSSITo;
                    LQIFrom = ci.m_LQIFrom;
                    LQITo = ci.m_LQITo;
                    if (!ExistInList())
                    {
                        // The caller's object itself is stored, not a copy, so later changes to ci
                        // show up in the list.
                        m_ControllerList.Add(ci);
                    }
                    else
                    {
                        // A node whose ID is already listed is not added, and the first entry
                        // stays; for example, adding nodes 0x0010, 0x0020 and 0x0010 leaves two
                        // entries, and the third call returns false.
                        bRetVal = false;
                    }
                }
            }
            catch (Exception e)
            {
                bRetVal = false;
                // Failures come out as a wrapped exception with this message, not as a false
                // return.
                throw new Exception("XDHSP_ZigbeeNetworkTopology - Public Add failed:", e);
            }
            return bRetVal;
        }

        /// <summary>
        /// JSonSerialization
        /// </summary>
        /// <returns>ZigbeeNetworkTopology as Json string</returns>
        public string JsonSerialization()
        {
            string sRetVal = string.Empty;
            try
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // GetType() makes the serializer use the runtime type, so a subclass is
                    // written with its own contract.
                    var ser = new DataContractJsonSerializer(GetType());
                    ser.WriteObject(memoryStream, this);
                    // The stream's bytes are decoded as UTF-8, which is the encoding this
                    // serializer writes by default.
                    sRetVal = Encoding.UTF8.GetString(memoryStream.ToArray());
                }
            }
            catch (Exception e)
            {
                throw new Exception("XDHSP_ZigbeeNetworkTopology:JsonSerialization failed: ", e);
            }
            return sRetVal;
        }


        

        /// <summary>
        /// JsonDeserialization, instantiate XDHSP_ZigbeeNetworkTopology
        /// </summary>
        /// <param name="jsonString">The Json string</param>
        /// <returns>XDHSP_ZigbeeNetworkTopology</returns>
        public static XDHSP_ZigbeeNetworkTopology JsonDeserialization(string jsonString)
        {
            XDHSP_ZigbeeNetworkTopology obj = null;
            try
            {
                // GetByteCount sizes the buffer exactly, so no trailing zero bytes reach the
                // reader; a null jsonString throws here and is wrapped below.
                byte[] target = new byte[Encoding.UTF8.GetByteCount(jsonString)];

                Encoding.UTF8.GetBytes(jsonString, 0, jsonString.Length, target, 0);
                using (MemoryStream ms = new MemoryStream(target))
                {
                    var ser =
                        new DataContractJsonSerializer(typeof(XDHSP_ZigbeeNetworkTopology));
                    // The serializer builds the object without running its constructor, so Init is
                    // skipped and m_ControllerList holds only what ZigBeeNetworkTopologyList
                    // supplies, which is null if that member is absent.
                    obj = (XDHSP_ZigbeeNetworkTopology)ser.ReadObject(ms);
                }
            }
            catch (Exception e)
            {
                throw new Exception("XDHSP_ZigbeeNetworkTopology:JsonDeserialization failed: ", e);
            }
            return obj;
        }

        /// <summary>
        /// IsEqualController
        /// </summary>
        /// <returns>True if controllers are equel</returns>
        private static bool IsEqualController(ControllerTopologyInfo obj)
        {
            // Matches on node ID only; the other fields of the entry play no part.
            if (obj.m_NodeID == CurrentTNodeID)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Search if controller exists in list
        /// </summary>
        /// <returns>True if controller exists</returns>
        private bool ExistInList()
        {
            // List.Find takes only a one-argument predicate, so the ID to look for reaches
            // IsEqualController through this static field, set just before the search.
            CurrentTNodeID = NodeID;

            // Find returns the first match, or null when none matches.
            ControllerTopologyInfo controller = m_ControllerList.Find(IsEqualController);
            if (controller == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Private add
        /// </summary>
        private void AddToList()
        {
            // Counterpart of the public AddToList: it builds a fresh entry from the scratch
            // properties and is used when decoding closes off a node.
            ControllerTopologyInfo controllerInfo = null;
            try
            {
                controllerInfo = new ControllerTopologyInfo();
                controllerInfo.m_ZDeviceType = ZDeviceType;
                controllerInfo.m_NodeID = NodeID;
                controllerInfo.m_ForwardNodeID = ForwardNodeID;
                controllerInfo.m_RSSIFrom = RSSIFrom;
                controllerInfo.m_RSSITo = RSSITo;
                controllerInfo.m_LQIFrom = LQIFrom;
                controllerInfo.m_LQITo = LQITo;
                // A duplicate node ID is dropped here without any signal, since this method
                // returns nothing.
                if (!ExistInList())
                {
                    m_ControllerList.Add(controllerInfo);
                }
            }
            catch (Exception e)
            {
                throw new Exception("XDHSP_ZigbeeNetworkTopology:AddToList failed: ", e);
            }
        }

        /// <summary>
        /// Return the total number of message items
        /// </summary>
        /// <returns>Total Number of message items</returns>
        protected override int GetMessageItemCT()
        {
            // An empty list gives 0 items; the count of 1 applies only when the list is null.
            if (m_ControllerList != null)
            {
                return m_ControllerList.Count;
            }
            return 1;
        }

        /// <summary>
        ///     Set Values Derived from 0xff0a Attribute
        /// </summary>
        /// <param name="ID">Attribute ID</param>
        /// <param name="oData">Data stored as a byte string.</param>
        /// <param name="iIndex">Index in the datagram to start at, the serialized attributes are not always at the beggining of the datagram</param>
        /// <returns>True On Success</returns>
        protected override bool MapFromAttributs(ushort ID, object oData, ushort iIndex)
        {
            bool bRetVal = true;
            try
            {
                // ushort dat types take up 2 bytes.
                if (ID == (ushort)0xF000)
                {
                    // Attribute 0xF000 carries the transaction ID; Marshal.SizeOf on the uint
                    // gives 4, the number of bytes read from oData.
                    byte[] output = (byte[])oData;
                    object targetType = TransactionID;

                    XDHSP.DeSerialize(ref output, Marshal.SizeOf(TransactionID), TransactionID.GetType(), ref targetType);
                    TransactionID = Convert.ToUInt32(targetType);

                    bRetVal = true;
                }
                else if (ID == (ushort)0xF0FF) // Attribute List Terminator 
                {
                    // The terminator saves the last node, which no later device-type attribute
                    // would close off; at iIndex 0 or 1 nothing is added.
                    if (iIndex > 1)
                    {
                        AddToList();
                    }
                }
                else
                {
                    // IDs outside the named enum still cast without error and fall to the default
                    // case, which ignores them and leaves the result true.
                    eZigbeeNetworkTopologyAttributes eAttribute = (eZigbeeNetworkTopologyAttributes)ID;

                    switch (eAttribute)
                    {
                        case eZigbeeNetworkTopologyAttributes.ESGIP_ROUTE_INFO_DEVICE_TYPE:
                            // A device-type attribute opens a new node, so the node built from
                            // earlier attributes is saved before ZDeviceType is overwritten;
                            // saving afterwards would tag the old node with the new type. For
                            // example, the sequence type, node 0x0010, …, type, node 0x0020, …,
                            // terminator gives two entries: the first is saved at the second type,
                            // the second at the terminator.
                            if (iIndex > 1)
                            {
                                AddToList();
                            }
                            // The raw bytes go through HexEncoder.ToString, and the text is parsed
                            // in base 16 by Convert.ToByte, which throws OverflowException for
                            // values above 255.
                            string sDataConv = HexEncoder.ToString((byte[])oData);
                            ZDeviceType = Convert.ToByte(sDataConv, 16);
                            break;
                        case eZigbeeNetworkTopologyAttributes.ESGIP_ROUTE_INFO_NODE_ID:
                            byte[] voData = (byte[])oData;
                            object unIntData = NodeID;
                            // Each numeric attribute reads as many bytes as Marshal.SizeOf reports
                            // for its target field (2 for the ushort IDs, 1 for the byte RSSI and
                            // LQI values) and converts the boxed result back into that field.
                            XDHSP.DeSerialize(ref voData, Marshal.SizeOf(NodeID), NodeID.GetType(), ref unIntData);
                            NodeID = Convert.ToUInt16(unIntData);
                            break;
                        case eZigbeeNetworkTopologyAttributes.ESGIP_ROUTE_INFO_FORWARD_NODE_ID:
                            byte[] voData1 = (byte[])oData;
                            object uForwardNodeID = ForwardNodeID;
                            XDHSP.DeSerialize(ref voData1, Marshal.SizeOf(ForwardNodeID), ForwardNodeID.GetType(), ref uForwardNodeID);
                            ForwardNodeID = Convert.ToUInt16(uForwardNodeID);
                            break;
                        case eZigbeeNetworkTopologyAttributes.ESGIP_ROUTE_INFO_RSSI_TO:
                            byte[] voData2 = (byte[])oData;
                            object urssito = RSSITo;
                            XDHSP.DeSerialize(ref voData2, Marshal.SizeOf(RSSITo), RSSITo.GetType(), ref urssito);
                            RSSITo = Convert.ToByte(urssito);
                            break;
                        case eZigbeeNetworkTopologyAttributes.ESGIP_ROUTE_INFO_RSSI_FROM:
                            byte[] voData3 = (byte[])oData;
                            object urssiFrom = RSSIFrom;
                            XDHSP.DeSerialize(ref voData3, Marshal.SizeOf(RSSIFrom), RSSIFrom.GetType(), ref urssiFrom);
                            RSSIFrom = Convert.ToByte(urssiFrom);
                            break;
                        case eZigbeeNetworkTopologyAttributes.ESGIP_ROUTE_INFO_LQI_FROM:
                            byte[] voData4 = (byte[])oData;
                            object uLQIFrom = LQIFrom;
                            XDHSP.DeSerialize(ref voData4, Marshal.SizeOf(LQIFrom), LQIFrom.GetType(), ref uLQIFrom);
                            LQIFrom = Convert.ToByte(uLQIFrom);
                            break;
                        case eZigbeeNetworkTopologyAttributes.ESGIP_ROUTE_INFO_LQI_TO:
                            byte[] voData5 = (byte[])oData;
                            object ulqiTo = LQITo;
                            XDHSP.DeSerialize(ref voData5, Marshal.SizeOf(LQITo), LQITo.GetType(), ref ulqiTo);
                            LQITo = Convert.ToByte(ulqiTo);
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                bRetVal = false;
                throw new Exception("XDHSP_ZigbeeNetworkTopology:MapFromattribute failed: ", e);
            }
            return bRetVal;
        }


        /// <summary>
        /// Map Device Status Report to Attriubte
        /// </summary>
        /// <param name="ID">Attribute ID</param>
        /// <param name="oData">Data</param>
        /// <param name="AType">Attribute Type</param>
        /// <param name="iIndex">index</param>
        /// <returns>True OnSuccess</returns>
        protected override bool MapToAttributs(ushort ID, ref object oData, ref eAttributeTypes AType, ushort iIndex)
        {
            bool bRetVal = true;
            try
            {
                if (m_ControllerList != null)
                {
                    // When iIndex is past the end of the list, the scratch values are left as they
                    // are, so the output repeats whatever values were last held.
                    if (m_ControllerList.Count > iIndex)
                    {
                        // The entry is reloaded on every call, so each attribute of item iIndex
                        // reads that node's values, whichever attribute is asked for first.
                        ControllerTopologyInfo controllerInfo = m_ControllerList[iIndex];
                        if (controllerInfo != null)
                        {
                            ZDeviceType = controllerInfo.m_ZDeviceType;
                            NodeID = controllerInfo.m_NodeID;
                            ForwardNodeID = controllerInfo.m_ForwardNodeID;
                            RSSIFrom = controllerInfo.m_RSSIFrom;
                            RSSITo = controllerInfo.m_RSSITo;
                            LQIFrom = controllerInfo.m_LQIFrom;
                            LQITo = controllerInfo.m_LQITo;

                        }
                        else
                        {
                            // A null entry makes the result false, but the switch below still
                            // fills oData from the values already held.
                            bRetVal = false;
                        }
                    }
                 }

                // Device type and node IDs go out as unsigned 8- and 16-bit types, while RSSI and
                // LQI values are tagged as signed 8-bit.
                eZigbeeNetworkTopologyAttributes eAttribute = (eZigbeeNetworkTopologyAttributes)ID;

                switch (eAttribute)
                {
                    case eZigbeeNetworkTopologyAttributes.ESGIP_ROUTE_INFO_DEVICE_TYPE:
                        oData = ZDeviceType;
                        AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE;
                        break;
                    case eZigbeeNetworkTopologyAttributes.ESGIP_ROUTE_INFO_NODE_ID:
                        oData = NodeID;
                        AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                        break;
                    case eZigbeeNetworkTopologyAttributes.ESGIP_ROUTE_INFO_FORWARD_NODE_ID: 
                        oData = ForwardNodeID;
                        AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                        break;
                    case eZigbeeNetworkTopologyAttributes.ESGIP_ROUTE_INFO_RSSI_FROM: 
                        oData = RSSIFrom;
                        AType = eAttributeTypes.ZCL_INT8S_ATTRIBUTE_TYPE;
                        break;
                    case eZigbeeNetworkTopologyAttributes.ESGIP_ROUTE_INFO_RSSI_TO: 
                        oData = RSSITo;
                        AType = eAttributeTypes.ZCL_INT8S_ATTRIBUTE_TYPE;
                        break;
                    case eZigbeeNetworkTopologyAttributes.ESGIP_ROUTE_INFO_LQI_FROM: 
                        oData = LQIFrom;
                        AType = eAttributeTypes.ZCL_INT8S_ATTRIBUTE_TYPE;
                        break;
                    case eZigbeeNetworkTopologyAttributes.ESGIP_ROUTE_INFO_LQI_TO: 
                        oData = LQITo;
                        AType = eAttributeTypes.ZCL_INT8S_ATTRIBUTE_TYPE;
                        break;
                    
                    // Unknown IDs, including the 0xFFFF none value, return false and leave oData
                    // and AType as they were.
                    default:
                        bRetVal = false;
                        break;
                }
            }
            catch(Exception e)
            {
                bRetVal = false;
                throw new Exception("XDHSP_ZigbeeNetworkTopology:MapToAttributs failed: ", e);
            }
            return bRetVal;
        }
    }
}
