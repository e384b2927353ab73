/*
 * Holds one or more controller status records and moves them between attribute form and JSON.
 * MapFromAttributs decodes incoming attributes one ID at a time into a single set of status
 * properties. When a new record starts, the values gathered so far are copied into a
 * ControllerStatusInfo and added to m_ControllerList, with duplicates rejected by ZigBee node ID.
 * MapToAttributs goes the other way: it loads the list entry at the requested index back into the
 * same properties, then reads one attribute out with its ZCL type. The properties therefore act as
 * a shared working record for both directions, and JSON carries only them, not the list.
 */
using EVVETIA.Wireless.BLayer.WirelessTools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    [DataContract(Name = "uDHSP_GatewayRouterStatus")]
    [Serializable]
    public class uDHSP_GatewayRouterStatus : uDHSP
    {
        /// <summary>
        /// Enumeration for Gateway Router Controller Attributes
        /// </summary>
        public enum eGatewayRouterStatusAttributes
        {
            /// <summary>
            /// Attribute IDs decoded by MapFromAttributs and encoded by MapToAttributs. 0x1105 has
            /// no member, so that ID falls to the default branch in both methods: it is ignored on
            /// decode and gives false on encode.
            /// </summary>
            ESGIP_HUB_STATUS_CONTROLLER_TYPE = 0x1100,
            ESGIP_HUB_STATUS_ZIGBEE_NODE_ID = 0x1101,
            ESGIP_HUB_STATUS_UP_TIME = 0x1102,
            ESGIP_HUB_STATUS_LOCK_COUNT = 0x1103,
            ESGIP_HUB_STATUS_ROUNTER_COUNT = 0x1104,
            ESGIP_HUB_STATUS_ZIGBEE_CHANNEL = 0x1106,
            ESGIP_HUB_STATUS_ZIGBEE_PANID = 0x1107,
            ESGIP_HUB_STATUS_TZIGBEE_X_PANID = 0x1108,
            ESGIP_HUB_STATUS_PERMIT_JOIN_ON = 0x1109,
            ESGIP_HUB_STATUS_DOWNLOAD_READY = 0x110A,
        };

        /// <summary>
        /// Enumeration for Network Status
        /// </summary>
        public enum eZigbeeNetworkStatus
        {
            ESGIP_ZIGBEE_NO_NETWORK = 0x00,
            ESGIP_ZIGBEE_UP = 0x01,
            ESGIP_ZIGBEE_DOWN = 0x02,
            ESGIP_ZIGBEE_JOIN_ON = 0x04
        };

        /// <summary>
        /// Returns every member of eGatewayRouterStatusAttributes, the ten IDs this class maps,
        /// sorted by value. The member picked for eValue only supplies the enum type.
        /// </summary>
        protected override Array ClassAttributeEnumType()
        {
            eGatewayRouterStatusAttributes eValue = eGatewayRouterStatusAttributes.ESGIP_HUB_STATUS_CONTROLLER_TYPE;

            return Enum.GetValues(eValue.GetType());
        }

        #region Class Properties

        /// <summary>
        /// Records collected by the two AddToList methods, at most one per ZigBee node ID. It is
        /// created in Init, and GetMessageItemCT, MapToAttributs and GetControllerList each allow
        /// for it being null.
        /// </summary>
        private List<ControllerStatusInfo> m_ControllerList = null;

        private byte m_ControllerType;
        [DataMember(Name = "ControllerType")]
        public byte ControllerType
        {
            get
            {
                return m_ControllerType;
            }
            set
            {
                m_ControllerType = value;
            }
        }
        private UInt16 m_ZigBeeNodeID;
        /// <summary>
        /// EmitDefaultValue = false leaves this out of the JSON when it is zero. The same holds for
        /// UpTime and ZigBeePANID, and for ZigBeeXPANID when it is null, while the byte and Boolean
        /// members are always written.
        /// </summary>
        [DataMember(Name = "ZigBeeNodeID", EmitDefaultValue = false)]
        public UInt16 ZigBeeNodeID
        {
            get
            {
                return m_ZigBeeNodeID;
            }
            set
            {
                m_ZigBeeNodeID = value;
            }
        }

        private UInt32 m_UpTime;
        [DataMember(Name = "UpTime", EmitDefaultValue = false)]
        public UInt32 UpTime
        {
            get
            {
                return m_UpTime;
            }
            set
            {
                m_UpTime = value;
            }
        }

        private Byte m_LockCount;
        [DataMember(Name = "LockCount")]
        public Byte LockCount
        {
            get
            {
                return m_LockCount;
            }
            set
            {
                m_LockCount = value;
            }
        }

        private Byte m_RouterCount;
        [DataMember(Name = "RouterCount")]
        public Byte RouterCount
        {
            get
            {
                return m_RouterCount;
            }
            set
            {
                m_RouterCount = value;
            }
        }

        private Byte m_ZigBeeChannel;
        [DataMember(Name = "ZigBeeChannel")]
        public Byte ZigBeeChannel
        {
            get
            {
                return m_ZigBeeChannel;
            }
            set
            {
                m_ZigBeeChannel = value;
            }
        }

        private UInt16 m_ZigBeePANID;
        [DataMember(Name = "ZigBeePANID", EmitDefaultValue = false)]
        public UInt16 ZigBeePANID
        {
            get
            {
                return m_ZigBeePANID;
            }
            set
            {
                m_ZigBeePANID = value;
            }
        }

        /// <summary>
        /// The setter stores the array reference it is given. MapFromAttributs assigns the incoming
        /// attribute buffer directly, so any later change to that buffer shows up here.
        /// </summary>
        private Byte[] m_ZigBeeXPANID;
        [DataMember(Name = "ZigBeeXPANID", EmitDefaultValue = false)]
        public Byte[] ZigBeeXPANID
        {
            get
            {
                return m_ZigBeeXPANID;
            }
            set
            {
                m_ZigBeeXPANID = value;
            }
        }

        private Boolean m_PermitJoinOn;
        [DataMember(Name = "PermitJoinOn")]
        public Boolean PermitJoinOn
        {
            get
            {
                return m_PermitJoinOn;
            }
            set
            {
                m_PermitJoinOn = value;
            }
        }

        private Boolean m_DownloadReady;
        [DataMember(Name = "DownloadReady")]
        public Boolean DownloadReady
        {
            get
            {
                return m_DownloadReady;
            }
            set
            {
                m_DownloadReady = value;
            }
        }

        #endregion


        /// <summary>
        /// DHSP-GW Status constructor
        /// </summary>
        /// <param name="eMessageID"></param>
        /// <param name="eWTech"></param>
        public uDHSP_GatewayRouterStatus(eMultiSegmentMessageClass eMessageID, eWirelessTechnology eWTech)
            : base(eMessageID, eWTech)
        {
            // Init has to run here so that m_ControllerList exists before any AddToList or decode
            // call, because ExistInList calls Find on it without a null test.
            Init(eWTech);
        }

        /// <summary>
        /// Initialize the gateway class property
        /// </summary>
        /// <param name="eWTech"></param>
        protected override void Init(eWirelessTechnology eWTech)
        {
            // base.Init runs first, then a new empty list replaces any earlier one, so calling
            // Init again discards every stored record.
            base.Init(eWTech);
            m_ControllerList = new List<ControllerStatusInfo>();
        }

        /// <summary>
        /// JSON Serialize the instance
        /// </summary>
        /// <returns></returns>
        public string JsonSerialization()
        {
            string jsonString = String.Empty;

            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    // GetType() gives the runtime type, so a subclass is written with its own
                    // contract. Only the DataMember properties are emitted; the controller list is
                    // not.
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(GetType());
                    ser.WriteObject(stream, this);
                    // The serializer writes UTF-8, so the buffer is decoded back with the same
                    // encoding.
                    jsonString = Encoding.UTF8.GetString(stream.ToArray());
                }
            }
            catch (Exception e)
            {
                // Any serializer error is rethrown as a new Exception, with the original kept as
                // InnerException.
                throw new Exception("uDHSP_GatewayRouterStatus:JsonSerialization failed: ", e);
            }

            return jsonString;
        }

        /// <summary>
        /// JSON Deserialization to instance object
        /// </summary>
        /// <param name="jsonString"></param>
        /// <returns></returns>
        public static uDHSP_GatewayRouterStatus JsonDeserialization(string jsonString)
        {
            uDHSP_GatewayRouterStatus mytemp = null;
            try
            {
                // The buffer is sized to the exact UTF-8 byte count. A null jsonString makes
                // GetByteCount throw, and the catch wraps that exception.
                var requestBytes = new byte[Encoding.UTF8.GetByteCount(jsonString)];
                Encoding.UTF8.GetBytes(jsonString, 0, jsonString.Length, requestBytes, 0);

                using (MemoryStream stream = new MemoryStream(requestBytes))
                {

                    DataContractJsonSerializer obj = new DataContractJsonSerializer(typeof(uDHSP_GatewayRouterStatus));
                    // Members absent from the JSON come back as their type's default. For example,
                    // ZigBeeNodeID is left out of the JSON when it is zero, so it returns as 0.
                    mytemp = ((uDHSP_GatewayRouterStatus)obj.ReadObject(stream));
                }

            }
            catch (Exception e)
            {
                throw new Exception("uDHSP_GatewayRouterStatus:JsonDeserialization failed: ", e);
            }
            return mytemp;
        }

        /// <summary>
        /// List to retrieve all the controller
        /// </summary>
        /// <returns></returns>
        public IList<ControllerStatusInfo> GetControllerList()
        {
            // null after JsonDeserialization, which neither runs the constructor nor carries the list
            return (m_ControllerList ?? new List<ControllerStatusInfo>()).AsReadOnly();
        }

        /// <summary>
        /// One stored controller record, a field-for-field copy of the status properties. The JSON
        /// names on these fields play no part in this class's JSON methods, because
        /// m_ControllerList is not a data member; m_ZigBeePANID and m_ZigBeeXPANID carry no name at
        /// all.
        /// </summary>
        [Serializable]
        public class ControllerStatusInfo
        {
            [DataMember(Name = "DeviceType")]
            public byte m_ControllerType;
            [DataMember(Name = "ZigBeeNodeID", EmitDefaultValue = false)]
            public UInt16 m_ZigBeeNodeID;
            [DataMember(Name = "UpTime", EmitDefaultValue = false)]
            public UInt32 m_UpTime;
            [DataMember(Name = "LockCount")]
            public Byte m_LockCount;
            [DataMember(Name = "RouterCount")]
            public Byte m_RouterCount;
            [DataMember(Name = "ZigBeeChannel")]
            public Byte m_ZigBeeChannel;
            public UInt16 m_ZigBeePANID;
            public Byte[] m_ZigBeeXPANID;
            [DataMember(Name = "PermitJoinOn")]
            public Boolean m_PermitJoinOn;
            [DataMember(Name = "DownloadReady")]
            public Boolean m_DownloadReady;
        }

        /// <summary>
        /// Add each controller information in a list
        /// </summary>
        /// <param name="ci"></param>
        /// <returns></returns>
        public bool AddToList(ControllerStatusInfo ci)
        {
            // Loads ci into the status properties, then stores ci itself, not a copy, in the list
            // unless a record with the same ZigBee node ID is already there. It returns false for
            // a null ci or a duplicate node ID, and on a duplicate the properties still hold ci's
            // values. Example: with a stored record for node 0x0001, a second ci with
            // m_ZigBeeNodeID 0x0001 is rejected and false is returned.
            bool bret = true;
            try
            {
                if (ci == null)
                {
                    bret = false;
                }
                else
                {
                    // The properties must be set before ExistInList runs, because it reads
                    // ZigBeeNodeID from them rather than from ci.
                    ControllerType = ci.m_ControllerType;
                    ZigBeeNodeID = ci.m_ZigBeeNodeID;
                    UpTime = ci.m_UpTime;
                    LockCount = ci.m_LockCount;
                    RouterCount = ci.m_RouterCount;
                    ZigBeeChannel = ci.m_ZigBeeChannel;
                    ZigBeePANID = ci.m_ZigBeePANID;
                    if (ci.m_ZigBeeXPANID != null)
                    {
                        this.m_ZigBeeXPANID = new byte[ci.m_ZigBeeXPANID.Length];
                        ci.m_ZigBeeXPANID.CopyTo(this.m_ZigBeeXPANID, 0);
                        ZigBeeXPANID = ci.m_ZigBeeXPANID;
                    }
                    PermitJoinOn = ci.m_PermitJoinOn;
                    DownloadReady = ci.m_DownloadReady;
                    //Check whether the collection contains an index
                    if (!ExistInList())
                    {
                        m_ControllerList.Add(ci);
                    }
                    else
                    {
                        bret = false;
                    }
                }
            }
            catch (Exception e)
            {
                bret = false;
                throw new Exception("uDHSP_GatewayRouterStatus:AddToList1 failed:", e);
            }
            return bret;
        }

        /// <summary>
        /// Static, so every instance shares them. They pass the node ID to the static predicate
        /// IsEqualController, which List.Find calls with only the element.
        /// </summary>
        static private ushort CurrentGatewayID;
        static private ushort CurrentNodeID;

        /// <summary>
        /// Find whether the controller node ID exists in the list
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        static private bool IsEqualController(uDHSP_GatewayRouterStatus.ControllerStatusInfo obj)
        {
            // Matches on ZigBee node ID alone; no other field of the record is compared.
            if (obj.m_ZigBeeNodeID == CurrentNodeID)
                return true;
            else return false;
        }

        /// <summary>
        /// Check whether the controller exists in the list
        /// </summary>
        /// <returns></returns>
        private bool ExistInList()
        {
            // Sets the static node ID before Find, so IsEqualController compares each record with
            // this instance's current ZigBeeNodeID. Find returns null when nothing matches,
            // because ControllerStatusInfo is a class.
            CurrentGatewayID = GatewayID;
            CurrentNodeID = ZigBeeNodeID;
            //Check whether the collection contains the node ID.
            if (m_ControllerList.Find(IsEqualController) == null)
                return false;
            return true;
        }

        /// <summary>
        /// Add each controller information in a list
        /// </summary>
        private void AddToList()
        {
            // Snapshots the current properties into a new record, with its own copy of the XPANID
            // bytes, and adds it only if its node ID is new. A duplicate is dropped without any
            // signal. Any property not set since the previous snapshot still carries that
            // snapshot's value.
            ControllerStatusInfo ci = null;
            try
            {
                ci = new ControllerStatusInfo();
                ci.m_ControllerType = ControllerType;
                ci.m_ZigBeeNodeID = ZigBeeNodeID;
                ci.m_UpTime = UpTime;
                ci.m_LockCount = LockCount;
                ci.m_RouterCount = RouterCount;
                ci.m_ZigBeeChannel = ZigBeeChannel;
                ci.m_ZigBeePANID = ZigBeePANID;
                if (ZigBeeXPANID != null)
                {
                    ci.m_ZigBeeXPANID = new byte[ZigBeeXPANID.Length];
                    ZigBeeXPANID.CopyTo(ci.m_ZigBeeXPANID, 0);
                }
                ci.m_PermitJoinOn = PermitJoinOn;
                ci.m_DownloadReady = DownloadReady;
                //Check whether the collection contains an index
                if (!ExistInList())
                {
                    m_ControllerList.Add(ci);
                }
            }
            catch (Exception e)
            {
                throw new Exception("uDHSP_GatewayRouterStatus:AddToList2 failed: ", e);
            }
        }

        /// <summary>
        /// Internal method to retrieve number of elements in the collection
        /// </summary>
        /// <returns></returns>
        protected override int GetMessageItemCT()
        {
            // Returns the number of stored records, which is 0 for an empty list. 1 is returned
            // only when the list is null.
            if (m_ControllerList != null)
            {
                return m_ControllerList.Count;
            }
            return 1;
        }

        /// <summary>
        /// Internal method to map all the messages
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="oData"></param>
        /// <param name="iIndex"></param>
        /// <returns></returns>
        protected override bool MapFromAttributs(ushort ID, object oData, ushort iIndex)
        {
            // Returns true for every ID it does not fail on; errors surface as the wrapped
            // exception, never as false.
            bool bret = true;

            try
            {
                // The 0xF000 attribute is the transaction ID, decoded with the size and type of
                // TransactionID. Elsewhere the index only tells whether an earlier record exists,
                // and any value above 1 means one does.
                if (ID == 0xF000)
                {
                    var vTemp = (byte[])oData;
                    object ctemp = TransactionID;
                    DeSerialize(ref vTemp, Marshal.SizeOf(TransactionID), TransactionID.GetType(), ref ctemp);
                    TransactionID = Convert.ToUInt32(ctemp);
                    bret = true;
                }
                else if (ID == 0xF0FF)
                {
                    // 0xF0FF carries no value here. Above index 1 it only saves the record being
                    // built, so a record can be stored without a following controller type.
                    if (iIndex > 1)
                    {
                        AddToList();
                    }
                }
                else
                {
                    eGatewayRouterStatusAttributes eType = (eGatewayRouterStatusAttributes)ID;
                    switch (eType)
                    {
                        case eGatewayRouterStatusAttributes.ESGIP_HUB_STATUS_CONTROLLER_TYPE:
                            // The controller type starts a new record, so the previous one is
                            // saved first. Example: at iIndex 2, the values decoded under index 1
                            // become a list record before the new type overwrites ControllerType.
                            if (iIndex > 1)
                            {
                                AddToList();
                            }
                            // The bytes pass through HexEncoder.ToString and the text is parsed in
                            // base 16. Non-hex text, or a value above 0xFF, makes Convert.ToByte
                            // throw, and the catch wraps that exception.
                            string sTemp = HexEncoder.ToString((byte[])oData);
                            ControllerType = Convert.ToByte(sTemp, 16);
                            break;
                        case eGatewayRouterStatusAttributes.ESGIP_HUB_STATUS_ZIGBEE_NODE_ID:
                            Byte[] pByteData = (byte[])oData;
                            object itemp = ZigBeeNodeID;
                            // DeSerialize gets the expected byte count from Marshal.SizeOf (2 for
                            // a UInt16, 4 for UpTime, 1 for the byte fields) plus the target type,
                            // and hands the value back in the boxed itemp.
                            DeSerialize(ref pByteData, Marshal.SizeOf(ZigBeeNodeID), ZigBeeNodeID.GetType(), ref itemp);
                            ZigBeeNodeID = Convert.ToUInt16(itemp);
                            break;
                        case eGatewayRouterStatusAttributes.ESGIP_HUB_STATUS_UP_TIME:
                            pByteData = (byte[])oData;
                            object itemp1 = UpTime;
                            DeSerialize(ref pByteData, Marshal.SizeOf(UpTime), UpTime.GetType(), ref itemp1);
                            UpTime = Convert.ToUInt32(itemp1);
                            break;
                        case eGatewayRouterStatusAttributes.ESGIP_HUB_STATUS_LOCK_COUNT:
                            pByteData = (byte[])oData;
                            object itemp2 = LockCount;
                            DeSerialize(ref pByteData, Marshal.SizeOf(LockCount), LockCount.GetType(), ref itemp2);
                            LockCount = Convert.ToByte(itemp2);
                            break;
                        case eGatewayRouterStatusAttributes.ESGIP_HUB_STATUS_ROUNTER_COUNT:
                            pByteData = (byte[])oData;
                            object itemp3 = RouterCount;
                            DeSerialize(ref pByteData, Marshal.SizeOf(RouterCount), RouterCount.GetType(), ref itemp3);
                            RouterCount = Convert.ToByte(itemp3);
                            break;
                        case eGatewayRouterStatusAttributes.ESGIP_HUB_STATUS_ZIGBEE_CHANNEL:
                            pByteData = (byte[])oData;
                            object itemp4 = ZigBeeChannel;
                            DeSerialize(ref pByteData, Marshal.SizeOf(ZigBeeChannel), ZigBeeChannel.GetType(), ref itemp4);
                            ZigBeeChannel = Convert.ToByte(itemp4);
                            break;
                        case eGatewayRouterStatusAttributes.ESGIP_HUB_STATUS_ZIGBEE_PANID:
                            pByteData = (byte[])oData;
                            object itemp5 = ZigBeePANID;
                            DeSerialize(ref pByteData, Marshal.SizeOf(ZigBeePANID), ZigBeePANID.GetType(), ref itemp5);
                            ZigBeePANID = Convert.ToUInt16(itemp5);
                            break;
                        case eGatewayRouterStatusAttributes.ESGIP_HUB_STATUS_TZIGBEE_X_PANID:
                            ZigBeeXPANID = new Byte[8];
                            // The incoming array is kept as it is, without a copy or a length
                            // check.
                            ZigBeeXPANID = (byte[])oData;
                            break;
                        case eGatewayRouterStatusAttributes.ESGIP_HUB_STATUS_PERMIT_JOIN_ON:
                            pByteData = (byte[])oData;
                            // Only the first byte counts, and any non-zero value gives true. An
                            // empty array throws, and the catch wraps that exception.
                            PermitJoinOn = Convert.ToBoolean(pByteData[0]);
                            break;
                        case eGatewayRouterStatusAttributes.ESGIP_HUB_STATUS_DOWNLOAD_READY:
                            pByteData = (byte[])oData;
                            DownloadReady = Convert.ToBoolean(pByteData[0]);
                            break;
                        // Unlisted IDs are ignored, and the method still returns true.
                        default:
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                bret = false;
                throw new Exception("DHSP_GatewayRouterStatus:MapFromattribute failed: ", e);
            }
            return bret;
        }

        /// <summary>
        /// Internal method to map all the attribute values
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="oData"></param>
        /// <param name="AType"></param>
        /// <param name="iIndex"></param>
        /// <returns></returns>
        protected override bool MapToAttributs(ushort ID, ref object oData, ref eAttributeTypes AType, ushort iIndex)
        {
            bool bret = true;

            try
            {
                // When the list holds a record at iIndex (counted from 0), it is copied into the
                // properties first, so the switch reads that record; otherwise the properties keep
                // whatever they last held. Example: with three records, iIndex 2 reads the third,
                // and iIndex 3 uses the current values.
                if ((m_ControllerList != null) && (m_ControllerList.Count > iIndex))
                {
                    // multiple status message for multiple device
                    ControllerStatusInfo ci = m_ControllerList[iIndex];
                    ControllerType = ci.m_ControllerType;
                    ZigBeeNodeID = ci.m_ZigBeeNodeID;
                    UpTime = ci.m_UpTime;
                    LockCount = ci.m_LockCount;
                    RouterCount = ci.m_RouterCount;
                    ZigBeeChannel = ci.m_ZigBeeChannel;
                    ZigBeePANID = ci.m_ZigBeePANID;

                    if (ci.m_ZigBeeXPANID != null)
                    {
                        m_ZigBeeXPANID = new byte[ci.m_ZigBeeXPANID.Length];
                        ci.m_ZigBeeXPANID.CopyTo(m_ZigBeeXPANID, 0);
                        ZigBeeXPANID = ci.m_ZigBeeXPANID;
                    }

                    PermitJoinOn = ci.m_PermitJoinOn;
                    DownloadReady = ci.m_DownloadReady;
                }
                eGatewayRouterStatusAttributes eType = (eGatewayRouterStatusAttributes)ID;
                switch (eType)
                {
                    // Each ID returns its property boxed, with the ZCL type matching its width:
                    // 8-, 16- or 32-bit unsigned, octet string for the extended PAN ID, and
                    // Boolean for the two flags.
                    case eGatewayRouterStatusAttributes.ESGIP_HUB_STATUS_CONTROLLER_TYPE:
                        oData = ControllerType;
                        AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE;
                        break;
                    case eGatewayRouterStatusAttributes.ESGIP_HUB_STATUS_ZIGBEE_NODE_ID:
                        oData = ZigBeeNodeID;
                        AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                        break;
                    case eGatewayRouterStatusAttributes.ESGIP_HUB_STATUS_UP_TIME:
                        oData = UpTime;
                        AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                        break;
                    case eGatewayRouterStatusAttributes.ESGIP_HUB_STATUS_LOCK_COUNT:
                        oData = LockCount;
                        AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE;
                        break;
                    case eGatewayRouterStatusAttributes.ESGIP_HUB_STATUS_ROUNTER_COUNT:
                        oData = RouterCount;
                        AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE;
                        break;
                    case eGatewayRouterStatusAttributes.ESGIP_HUB_STATUS_ZIGBEE_CHANNEL:
                        oData = ZigBeeChannel;
                        AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE;
                        break;
                    case eGatewayRouterStatusAttributes.ESGIP_HUB_STATUS_ZIGBEE_PANID:
                        oData = ZigBeePANID;
                        AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                        break;
                    case eGatewayRouterStatusAttributes.ESGIP_HUB_STATUS_TZIGBEE_X_PANID:
                        // The array is returned by reference, and it is null if it was never set.
                        oData = ZigBeeXPANID;
                        AType = eAttributeTypes.ZCL_OCTET_STRING_ATTRIBUTE_TYPE;
                        break;
                    case eGatewayRouterStatusAttributes.ESGIP_HUB_STATUS_PERMIT_JOIN_ON:
                        oData = PermitJoinOn;
                        AType = eAttributeTypes.ZCL_BOOLEAN_ATTRIBUTE_TYPE;
                        break;
                    case eGatewayRouterStatusAttributes.ESGIP_HUB_STATUS_DOWNLOAD_READY:
                        oData = DownloadReady;
                        AType = eAttributeTypes.ZCL_BOOLEAN_ATTRIBUTE_TYPE;
                        break;
                    // Unlisted IDs give false and leave oData and AType as the caller passed them.
                    default:
                        bret = false;
                        break;
                }
            }
            catch (Exception e)
            {
                bret = false;
                throw new Exception("DHSP_GatewayRouterStatus:MapToAttribute failed: ", e);
            }
            return bret;
        }

    }
}
