/*
 * Gathers network topology records, one per node, each holding a device type, node ID, parent node
 * ID, and RSSI and LQI in both directions, into a list of ControllerTopologyInfo. The outer
 * object's own DeviceType, NodeID, ParentNodeID, RSSI and LQI properties serve as a one-record
 * scratch area for both directions. On receive, MapFromAttributs decodes attributes into that area
 * and moves it into the list when the next record starts. On send, MapToAttributs first loads the
 * list entry at iIndex into the area, then reads the requested field. Duplicate node IDs are found
 * through a static field shared by every instance, and only the list takes part in JSON.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Runtime.Serialization.Json;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    [Serializable]
    [DataContract(Name = "uDHSP_ZigbeeNetworkTopology")]
    [SuppressMessage("Microsoft.Usage", "CA2237:MarkISerializableTypesWithSerializable")] 
    public class uDHSP_ZigbeeNetworkTopology : uDHSP
    {
        #region 0. Private Members

        /// <summary>
        /// Init replaces this with an empty list. JsonDeserialization sets it only from
        /// TopologyInfoList, so JSON without that member leaves it null.
        /// </summary>
        private List<ControllerTopologyInfo> m_ControllerList = null;
        /// <summary>
        /// This and the next four fields form the scratch record. Decoded attributes, AddToList(ci)
        /// and MapToAttributs all overwrite it.
        /// </summary>
        private byte m_DeviceType; //Router or EndDevice
        private UInt16 m_ParentNodeID; //Parent Node ID.
        private byte m_RSSITo; //RSSI value from parent to child.
        private byte m_RSSIFrom; //RSSI value from child to parent.
        /// <summary>
        /// These two are public fields, unlike the rest of the scratch record, so they can also be
        /// set without going through the LQITo and LQIFrom properties.
        /// </summary>
        public byte m_LQITo; //LQI value from parent to child.
        public byte m_LQIFrom; //LQI value from child to parent.
        #endregion

        #region 0-1  BAS Stub Message Attributes

        /// <summary>
        /// Attribute IDs for one route record. MapFromAttributs also handles the IDs 0xF000 and
        /// 0xF0FF, which are not members here. ClassAttributeEnumType returns all eight values,
        /// from 0x1300 through 0x1306 and then 0xFFFF.
        /// </summary>
        public enum eZigbeeNetworkTopologyAttributes
		{
			ESGIP_ROUTE_INFO_DEVICE_TYPE = 0x1300,
			ESGIP_ROUTE_INFO_NODE_ID = 0x1301,
			ESGIP_ROUTE_INFO_PARENT_NODE_ID = 0x1302,
			ESGIP_ROUTE_INFO_RSSI_TO = 0x1303,
            ESGIP_ROUTE_INFO_RSSI_FROM = 0x1304,
            ESGIP_ROUTE_INFO_LQI_TO = 0x1305,
            ESGIP_ROUTE_INFO_LQI_FROM = 0x1306,
            ESGIP_ROUTE_INFO_NONE = 0xFFFF
		}

        #endregion

        #region 1. TopologyList

        /// <summary>
        /// The only DataMember declared in this class, written as TopologyInfoList. The setter
        /// keeps the caller's list itself.
        /// </summary>
        [DataMember(Name = "TopologyInfoList")]
        public List<ControllerTopologyInfo> TopologyList
        {
            get { return m_ControllerList; }
            set { m_ControllerList = value; }
        }

        #endregion

        #region 2. DeviceType

        /// <summary>
        /// Not a DataMember. This property and the other scratch properties are left out of the
        /// JSON.
        /// </summary>
        public byte DeviceType
        {
            get { return m_DeviceType; }
            set { m_DeviceType = value; }
        }

        #endregion

        #region 3. ParentNodeID

        public UInt16 ParentNodeID
        {
            get { return m_ParentNodeID; }
            set { m_ParentNodeID = value; }
        }

        #endregion

        #region 4. RSSITo

        public byte RSSITo
        {
            get { return m_RSSITo; }
            set { m_RSSITo = value; }
        }

        #endregion

        #region 5. RSSIFrom

        public byte RSSIFrom
        {
            get { return m_RSSIFrom; }
            set { m_RSSIFrom = value; }
        }

        #endregion

        #region 6. LQITo

        public byte LQITo
        {
            get { return m_LQITo; }
            set { m_LQITo = value; }
        }

        #endregion

        #region 7. LQIFrom

        public byte LQIFrom
        {
            get { return m_LQIFrom; }
            set { m_LQIFrom = value; }
        }

        #endregion

        #region Constructor

        public uDHSP_ZigbeeNetworkTopology(eMultiSegmentMessageClass eMessageID, eWirelessTechnology eWTech)
            : base(eMessageID, eWTech)
        {
            Init(eWTech);
        }

        protected override void Init(eWirelessTechnology eWTech)
        {
            base.Init(eWTech);
            // Each constructed object starts with an empty list, so GetMessageItemCT reports 0
            // until records are added.
            m_ControllerList = new List<ControllerTopologyInfo>();
        }

		#endregion

        #region 2. Serialization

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
            // Writes the runtime type's contract. Of this class's members only TopologyInfoList
            // appears, each record as a TopologyInfo object with seven named fields. Failures are
            // rethrown wrapped.
            string sJsonString = String.Empty;
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    DataContractJsonSerializer ojsSerializer = new DataContractJsonSerializer(this.GetType());
                    ojsSerializer.WriteObject(ms, this);
                    sJsonString = Encoding.UTF8.GetString(ms.ToArray());
                }
            }
            catch (Exception ex)
            {
                throw new Exception("uDHSP_ZigbeeNetworkTopology:JsonSerialization failed: ", ex);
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
        public static uDHSP_ZigbeeNetworkTopology JsonDeserialization(string jsonString)
        {
            // Rebuilds the object from JSON without the constructor or Init, so the scratch
            // properties stay 0 and the list is whatever TopologyInfoList held, or null. A null
            // string or malformed text is rethrown wrapped.
            uDHSP_ZigbeeNetworkTopology oSerializeSchedule = null;
            try
            {
                Byte[] btJson = new Byte[Encoding.UTF8.GetByteCount(jsonString)];
                Encoding.UTF8.GetBytes(jsonString, 0, jsonString.Length, btJson, 0);

                using (MemoryStream ms = new MemoryStream(btJson))
                {
                    DataContractJsonSerializer ojsSerializer = new DataContractJsonSerializer(typeof(uDHSP_ZigbeeNetworkTopology));
                    oSerializeSchedule = (uDHSP_ZigbeeNetworkTopology)ojsSerializer.ReadObject(ms);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("uDHSP_ZigbeeNetworkTopology:JsonDeserialization failed: ", ex);
            }

            return oSerializeSchedule;
        }

        [SuppressMessage("Microsoft.Security", "CA2116:AptcaMethodsShouldOnlyCallAptcaMethods", Justification = "Morgan Reyes - Code is Stable")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Morgan Reyes - Code is Stable")]
        public IList<ControllerTopologyInfo> GetControllerList()
        {
                // Returns a read-only wrapper over the live list, so later additions show through
                // it. If the list is null, for example after JSON without TopologyInfoList, this
                // throws NullReferenceException, and that error is not wrapped.
                return m_ControllerList.AsReadOnly();
        }
		#endregion

        #region 3. Add to List

        /// <summary>
        /// Add to existing list of elements.
        /// </summary>
        /// <param name="ci">The Controller Topology Info Element</param>
        /// <returns>SUCCESS or FAIL based on operation</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Morgan Reyes - Code is Stable")]
        [SuppressMessage("Microsoft.Security", "CA2116:AptcaMethodsShouldOnlyCallAptcaMethods", Justification = "Morgan Reyes - Code is Stable")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Morgan Reyes - Code is Stable")]
        public bool AddToList(ControllerTopologyInfo ci)
        {
            // Stores ci itself, not a copy, unless a record with the same DeviceNodeID is already
            // listed. ci is first copied into the scratch properties because ExistInList compares
            // against NodeID, so they hold ci's values afterwards even when ci is rejected.
            // Returns false for null or a duplicate; a second record for node 0x1234 leaves the
            // first one in place.
            bool iReturnStatus = true;
            try
            {
                if (ci == null)
                    iReturnStatus = false;
                else
                {
                    DeviceType = ci.DeviceType;
                    NodeID = ci.DeviceNodeID;
                    ParentNodeID = ci.ParentNodeID;
                    RSSIFrom = ci.RSSIFrom;
                    RSSITo = ci.RSSITo;
                    LQITo = ci.LQITo;
                    LQIFrom = ci.LQIFrom;
                    if (!ExistInList())
                        m_ControllerList.Add(ci);
                    else
                        iReturnStatus = false;
                }
            }
            catch (Exception ex)
            {
                iReturnStatus = false;
                throw new Exception("uDHSP_ZigbeeNetworkTopology - Public Add failed:", ex);
            }
            return iReturnStatus;
        }

		/// <summary>
		/// This class defines a individual ControllerTopologyInfo element
		/// </summary>
		[Serializable]
		[DataContract(Name = "TopologyInfo")]
		[SuppressMessage("Microsoft.Usage", "CA2237:MarkISerializableTypesWithSerializable")] 
		public class ControllerTopologyInfo
		{
			#region 7. Private Member
			/// <summary>
			/// Fields of one stored record. Each property is a DataMember; DeviceType is written as
			/// TopologyDeviceType and this node ID as DeviceNodeID.
			/// </summary>
			private byte m_DeviceType;
			private UInt16 m_NodeID;
			private UInt16 m_ParentNodeID;
			private byte m_RSSITo; //RSSI value from parent to child.
			private byte m_RSSIFrom; //RSSI value from child to parent.
            private byte m_LQITo; //LQI value from parent to child.
            private byte m_LQIFrom; //LQI value from child to parent.  
			#endregion

			#region 8. Public Member
			[DataMember(Name = "TopologyDeviceType")]
			public byte DeviceType
			{
				get { return m_DeviceType; }
				set { m_DeviceType = value; }
			}

			[DataMember(Name = "ParentNodeID")]
			public UInt16 ParentNodeID
			{
				get { return m_ParentNodeID; }
				set { m_ParentNodeID = value; }
			}

			[DataMember(Name = "DeviceNodeID")]
			public UInt16 DeviceNodeID
			{
				get { return m_NodeID; }
				set { m_NodeID = value; }
			}

			[DataMember(Name = "RSSITo")]
			public byte RSSITo
			{
				get { return m_RSSITo; }
				set { m_RSSITo = value; }
			}

			[DataMember(Name = "RSSIFrom")]
			public byte RSSIFrom
			{
				get { return m_RSSIFrom; }
				set { m_RSSIFrom = value; }
			}

            [DataMember(Name = "LQITo")]
            public byte LQITo
            {
                get { return m_LQITo; }
                set { m_LQITo = value; }
            }

            [DataMember(Name = "LQIFrom")]
            public byte LQIFrom
            {
                get { return m_LQIFrom; }
                set { m_LQIFrom = value; }
            }
			#endregion

		}

		#endregion

        #region 4. Helper Functions


        /// <summary>
        /// The node ID that IsEqualController compares against. ExistInList sets it just before
        /// each Find, because the static predicate has no other way to see the value. Being static,
        /// this one value is shared by every instance.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Morgan Reyes - Code is Stable")]
        private static UInt16 CurrentTNodeID = 0;
        /// <summary>
        /// Predicate for List.Find: true when the record's DeviceNodeID equals CurrentTNodeID.
        /// </summary>
        private static Boolean IsEqualController(ControllerTopologyInfo obj)
        {
            if (obj.DeviceNodeID == CurrentTNodeID)
                return true;
            else
                return false;
        }

        [SuppressMessage("Microsoft.Security", "CA2116:AptcaMethodsShouldOnlyCallAptcaMethods", Justification = "Morgan Reyes - Code is Stable")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Morgan Reyes - Code is Stable")]
        private bool ExistInList()
        {
            // Looks up the scratch NodeID, so callers must set NodeID first. Find returns null
            // when no record matches, which gives false.
            bool returnValue = true;
            CurrentTNodeID = NodeID;
            if (null == m_ControllerList.Find((IsEqualController)))
            {
                returnValue = false;
            }
            return returnValue;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Morgan Reyes - Code is Stable")]
        private void AddToList()
        {
            // Copies the scratch record into a new ControllerTopologyInfo and appends it unless
            // its NodeID is already listed. A duplicate is dropped without notice, so the first
            // record for a node is the one kept.
            ControllerTopologyInfo oControllerTopologyInfo = null;
            try
            {
                oControllerTopologyInfo = new ControllerTopologyInfo();
                oControllerTopologyInfo.DeviceType = DeviceType;
                oControllerTopologyInfo.DeviceNodeID = NodeID;
                oControllerTopologyInfo.ParentNodeID = ParentNodeID;
                oControllerTopologyInfo.RSSIFrom = RSSIFrom;
                oControllerTopologyInfo.RSSITo = RSSITo;
                oControllerTopologyInfo.LQITo = LQITo;
                oControllerTopologyInfo.LQIFrom = LQIFrom;
                if (!ExistInList())
                    m_ControllerList.Add(oControllerTopologyInfo);
            }
            catch (Exception ex)
            {
                throw new Exception("uDHSP_ZigbeeNetworkTopology:AddToList failed: ", ex);
            }
        }

		#endregion

        #region overrides

        protected override System.Array ClassAttributeEnumType()
        {
            // The value only names the enum type, and every member is returned.
            eZigbeeNetworkTopologyAttributes testEnum = eZigbeeNetworkTopologyAttributes.ESGIP_ROUTE_INFO_DEVICE_TYPE;
            return (Array)Enum.GetValues(testEnum.GetType());
        }

        protected override int GetMessageItemCT()
        {
            // One item per stored record, so an empty list gives 0. The result is 1 only when the
            // list is null.
            if (m_ControllerList != null)
                return m_ControllerList.Count;
            else
                return 1;
        }

        [SuppressMessage("Microsoft.Security", "CA2116:AptcaMethodsShouldOnlyCallAptcaMethods", Justification = "Morgan Reyes - Code is Stable")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Morgan Reyes - Code is Stable")]
        protected override bool MapFromAttributs(UInt16 ID, object oData, UInt16 iIndex)
        {
            // Decodes one received attribute into the scratch record and returns true; errors are
            // rethrown wrapped. A DEVICE_TYPE attribute, or ID 0xF0FF, first stores the pending
            // scratch record when iIndex is above 1. So DEVICE_TYPE must open each record, and the
            // last record is stored only if one of these follows it.
            bool iReturnStatus = true;
            try
            {
                UInt16 iTempID = ID;
                // ID 0xF000 carries the transaction ID, decoded using TransactionID's own type and
                // size.
                if (0xF000 == iTempID)
                {
                    byte[] tById = (byte[])oData;
                    object tByVal2 = (object)this.TransactionID;
                    uDHSP.DeSerialize(ref tById, System.Runtime.InteropServices.Marshal.SizeOf(this.TransactionID), this.TransactionID.GetType(), ref tByVal2);
                    this.TransactionID = Convert.ToUInt32(tByVal2);
                    iReturnStatus = true;
                }
                else
                {
                    // ID 0xF0FF carries no data and only stores the pending scratch record. For
                    // example, at iIndex 3 the record built from the preceding attributes is
                    // added.
                    if (0xF0FF == iTempID)
                    {
                        if (iIndex > 1)
                            AddToList();
                    }
                    else
                    {
                        switch ((eZigbeeNetworkTopologyAttributes)iTempID)
                        {
                            case eZigbeeNetworkTopologyAttributes.ESGIP_ROUTE_INFO_DEVICE_TYPE:
                                // Stores the previous record before DeviceType is overwritten. At
                                // iIndex 0 or 1 nothing is stored, which covers the first record.
                                if (iIndex > 1)
                                    AddToList();
                                // HexEncoder turns the bytes into text, which is parsed as base 16
                                // and must fit in a byte. For example, "0A" gives 10; a value
                                // above FF overflows and is rethrown wrapped.
                                string sDeviceType = HexEncoder.ToString((byte[])(oData));
                                this.DeviceType = Convert.ToByte(sDeviceType, 16);
                                break;
                            case eZigbeeNetworkTopologyAttributes.ESGIP_ROUTE_INFO_NODE_ID:
                                // Each case below boxes the current property value, so DeSerialize
                                // reads as many bytes as Marshal.SizeOf gives for that type: 2 for
                                // the UInt16 node IDs and 1 for each RSSI and LQI byte.
                                byte[] uiByte1 = (byte[])oData;
                                object uiVar1 = this.NodeID;
                                uDHSP.DeSerialize(ref uiByte1, Marshal.SizeOf(this.NodeID), this.NodeID.GetType(), ref uiVar1);
                                this.NodeID = Convert.ToUInt16(uiVar1);
                                break;
                            case eZigbeeNetworkTopologyAttributes.ESGIP_ROUTE_INFO_PARENT_NODE_ID:
                                byte[] uiByte2 = (byte[])oData;
                                object uiVar2 = this.ParentNodeID;
                                uDHSP.DeSerialize(ref uiByte2, Marshal.SizeOf(this.ParentNodeID), this.ParentNodeID.GetType(), ref uiVar2);
                                this.ParentNodeID = Convert.ToUInt16(uiVar2);
                                break;
                            case eZigbeeNetworkTopologyAttributes.ESGIP_ROUTE_INFO_RSSI_TO:
                                byte[] uiByte3 = (byte[])oData;
                                object uiVar3 = this.RSSITo;
                                uDHSP.DeSerialize(ref uiByte3, Marshal.SizeOf(this.RSSITo), this.RSSITo.GetType(), ref uiVar3);
                                this.RSSITo = Convert.ToByte(uiVar3);
                                break;
                            case eZigbeeNetworkTopologyAttributes.ESGIP_ROUTE_INFO_RSSI_FROM:
                                byte[] uiByte4 = (byte[])oData;
                                object uiVar4 = this.RSSIFrom;
                                uDHSP.DeSerialize(ref uiByte4, Marshal.SizeOf(this.RSSIFrom), this.RSSIFrom.GetType(), ref uiVar4);
                                this.RSSIFrom = Convert.ToByte(uiVar4);
                                break;
                            case eZigbeeNetworkTopologyAttributes.ESGIP_ROUTE_INFO_LQI_TO:
                                byte[] uiByte5 = (byte[])oData;
                                object uiVar5 = this.LQITo;
                                uDHSP.DeSerialize(ref uiByte5, Marshal.SizeOf(this.LQITo), this.LQITo.GetType(), ref uiVar5);
                                this.LQITo = Convert.ToByte(uiVar5);
                                break;
                            case eZigbeeNetworkTopologyAttributes.ESGIP_ROUTE_INFO_LQI_FROM:
                                byte[] uiByte6 = (byte[])oData;
                                object uiVar6 = this.LQIFrom;
                                uDHSP.DeSerialize(ref uiByte6, Marshal.SizeOf(this.LQIFrom), this.LQIFrom.GetType(), ref uiVar6);
                                this.LQIFrom = Convert.ToByte(uiVar6);
                                break;
                            // IDs outside the enum are ignored and still return true. So is
                            // ESGIP_ROUTE_INFO_NONE, which no case handles.
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                iReturnStatus = false;
                throw new Exception("uDHSP_ZigbeeNetworkTopology:MapFromattribute failed: ", ex);
            }

            return (iReturnStatus);
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "3", Justification = "Morgan Reyes - Code is Stable")]
        [SuppressMessage("Microsoft.Security", "CA2116:AptcaMethodsShouldOnlyCallAptcaMethods", Justification = "Morgan Reyes - Code is Stable")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Morgan Reyes - Code is Stable")]
        protected override bool MapToAttributs(UInt16 ID, ref object oData, ref eAttributeTypes AType, UInt16 iIndex)
        {
            // Loads the record at iIndex into the scratch properties, then returns the field named
            // by ID with its ZCL type. If iIndex is at or past the end, or the list is null,
            // whatever scratch values were already held are returned; iIndex 5 with three records
            // gives the values last loaded.
            bool iReturnStatus = true;
            try
            {
                if (m_ControllerList != null && m_ControllerList.Count > iIndex)
                {
                    ControllerTopologyInfo oControllerTopologyInfo = m_ControllerList[iIndex];
                    if (oControllerTopologyInfo != null)
                    {
                        DeviceType = oControllerTopologyInfo.DeviceType;
                        NodeID = oControllerTopologyInfo.DeviceNodeID;
                        ParentNodeID = oControllerTopologyInfo.ParentNodeID;
                        RSSIFrom = oControllerTopologyInfo.RSSIFrom;
                        RSSITo = oControllerTopologyInfo.RSSITo;
                        LQITo = oControllerTopologyInfo.LQITo;
                        LQIFrom = oControllerTopologyInfo.LQIFrom;
                    }
                    else
                    {
                        // A null entry makes the result false, but the switch below still fills
                        // oData from the older scratch values.
                        iReturnStatus = false;
                    }
                }

                switch ((eZigbeeNetworkTopologyAttributes)ID)
                {
                    // RSSI and LQI go out boxed as bytes with the signed 8-bit ZCL type. The
                    // device type uses the unsigned 8-bit type, and both node IDs the unsigned
                    // 16-bit type.
                    case eZigbeeNetworkTopologyAttributes.ESGIP_ROUTE_INFO_LQI_FROM:
                        oData = (object)this.LQIFrom;
                        AType = eAttributeTypes.ZCL_INT8S_ATTRIBUTE_TYPE;
                        break;
                    case eZigbeeNetworkTopologyAttributes.ESGIP_ROUTE_INFO_LQI_TO:
                        oData = (object)this.LQITo;
                        AType = eAttributeTypes.ZCL_INT8S_ATTRIBUTE_TYPE;
                        break;
                    case eZigbeeNetworkTopologyAttributes.ESGIP_ROUTE_INFO_RSSI_FROM:
                        oData = (object)this.RSSIFrom;
                        AType = eAttributeTypes.ZCL_INT8S_ATTRIBUTE_TYPE;
                        break;
                    case eZigbeeNetworkTopologyAttributes.ESGIP_ROUTE_INFO_RSSI_TO:
                        oData = (object)this.RSSITo;
                        AType = eAttributeTypes.ZCL_INT8S_ATTRIBUTE_TYPE;
                        break;
                    case eZigbeeNetworkTopologyAttributes.ESGIP_ROUTE_INFO_PARENT_NODE_ID:
                        oData = (object)this.ParentNodeID;
                        AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                        break;
                    case eZigbeeNetworkTopologyAttributes.ESGIP_ROUTE_INFO_NODE_ID:
                        oData = (object)this.NodeID;
                        AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                        break;
                    case eZigbeeNetworkTopologyAttributes.ESGIP_ROUTE_INFO_DEVICE_TYPE:
                        oData = (object)this.DeviceType;
                        AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE;
                        break;
                    default:
                        // IDs outside the enum, including ESGIP_ROUTE_INFO_NONE, return false.
                        // 0xF000 and 0xF0FF are among them, since only MapFromAttributs handles
                        // those.
                        iReturnStatus = false;
                        break;
                }
            }
			catch (Exception ex)
			{
				iReturnStatus = false;
				throw new Exception("uDHSP_ZigbeeNetworkTopology:MapToAttributs failed: ", ex);
			}
	            return (iReturnStatus);
	        }
		#endregion

    }
}
