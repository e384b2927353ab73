/*
 * Holds the identification attributes of one or more gateway or router controllers and converts
 * them between attribute payloads, typed attribute values and JSON. The instance's properties act
 * as a working set for a single controller. When parsing, MapFromAttributs fills them one
 * attribute at a time and moves the finished set into m_ControllerList through AddToList when the
 * next controller begins. When building, MapToAttributs first loads list entry iIndex back into
 * the same properties and then reads the requested attribute. Entries are kept unique by MAC
 * address, checked through a static buffer that a List.Find predicate reads.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.IO;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    #region Data Contract Class

    /// <summary>
    /// Message class for the gateway and router identification attributes, built on the uDHSP base,
    /// which calls the map overrides below. Its public properties are the JSON data members. The
    /// controller list is not one of them.
    /// </summary>
    [Serializable()]
    [DataContract(Name = "uDHSP_GatewayRouterIdentification")]
    public class uDHSP_GatewayRouterIdentification : uDHSP
    {
        #region enums
        /// <summary>
        /// Attribute IDs that travel with the message. Each numeric value is the ID that
        /// MapFromAttributs and MapToAttributs receive as a ushort.
        /// </summary>
        public enum eGatewayRouterIdentificationAttributes : int
        {
            /// <summary>
            /// Values rise by one from here under the usual enum rules: GATEWAY_FW_FAMILY_ID is
            /// 0x1001, and LOCAL_DNSIP ends the run at 0x1012.
            /// </summary>
            ESGIP_HUB_ID_CONTROLLERTYPE_TYPE = 0x1000,
            ESGIP_HUB_ID_GATEWAY_FW_FAMILY_ID,
            ESGIP_HUB_ID_GATEWAY_VERSION,
            ESGIP_HUB_ID_GATEWAY_FIRMWARE_ID,
            ESGIP_HUB_ID_GATEWAY_BUILD_DATE,
            ESGIP_HUB_ID_GATEWAY_BOOT_VERSION,
            ESGIP_HUB_ID_GATEWAY_BOOT_ID,
            ESGIP_HUB_ID_RFFW_FAMILY_ID,
            ESGIP_HUB_ID_RF_FIRMWARE_VERSION,
            ESGIP_HUB_ID_RF_FIRMWARE_ID,
            ESGIP_HUB_ID_NODE_ID,
            ESGIP_HUB_ID_ZIGBEE_MAC,
            ESGIP_HUB_ID_NET_CONFIG,
            ESGIP_HUB_ID_SERVER_IP,
            ESGIP_HUB_ID_DEVICE_IP,
            ESGIP_HUB_ID_NETWORK_GATEWAY_IP,
            ESGIP_HUB_ID_DEVICE_NET_MASK,
            ESGIP_HUB_ID_SERVER_NAME,
            ESGIP_HUB_ID_LOCAL_DNSIP,
            /// <summary>
            /// Set apart from the run above. MapFromAttributs handles it before its switch, and
            /// MapToAttributs has no case for it.
            /// </summary>
            ESGIP_HUB_ID_TRANSACTION_ID = 0xF000
        }

        #endregion enums
        #region class
        /// <summary>
        /// One stored controller record, made from the property working set by AddToList. The build
        /// date is kept here as the raw uint and not as a DateTime.
        /// </summary>
        [Serializable()]
        public class ControllerInfo
        {
            public byte m_ControllerType;
            public ushort m_GatewayFWFamilyID;
            public ushort m_GatewayVersion;
            public ushort m_GatewayFirmwareID;
            public uint m_GatewayBuildDate;
            public ushort m_GatewayBootVersion;
            public ushort m_GatewayBootID;
            public ushort m_RFFWFamilyID;
            public ushort m_RFFirmwareVersion;
            public ushort m_RFFirmwareID;
            public ushort m_ZigBeeNodeID;
            /// <summary>
            /// AddToList replaces this default eight-byte array with a copy that has the length of
            /// the current ZigBeeMAC.
            /// </summary>
            public byte[] m_ZigBeeMAC = new byte[8];
            public byte m_NetConfig;
            public uint m_ServerIP;
            public uint m_DeviceIP;
            public uint m_NetworkGatewayIP;
            public uint m_DeviceNetMask;
            public string m_ServerName;
            public uint m_LocalDNSIP;
            public uint m_TransactionID;
        }
        #endregion Class

        /// <summary>
        /// Working set for the controller being parsed or emitted. The list-based paths overwrite
        /// these values whenever an entry is loaded or stored.
        /// </summary>
        private byte m_ControllerType;
        private ushort m_GatewayFWFamilyID;
        private ushort m_GatewayVersion;
        private ushort m_GatewayFirmwareID;
        private uint m_GatewayBuildDate;
        private ushort m_GatewayBootVersion;
        private ushort m_GatewayBootID;
        private ushort m_RFFWFamilyID;
        private ushort m_RFFirmwareVersion;
        private ushort m_RFFirmwareID;
        private ushort m_ZigBeeNodeID;
        /// <summary>
        /// Starts as eight zero bytes. MACExistInList reads this array, so it must be non-null
        /// before any AddToList call.
        /// </summary>
        private byte[] m_ZigBeeMAC = new byte[8];
        private byte m_NetConfig;
        private uint m_ServerIP;
        private uint m_DeviceIP;
        private uint m_NetworkGatewayIP;
        private uint m_DeviceNetMask;
        /// <summary>
        /// Starts empty and not null, because MapToAttributs passes it to Encoding.UTF8.GetBytes,
        /// which throws on null.
        /// </summary>
        private string m_ServerName = String.Empty;
        private uint m_LocalDNSIP;
        /// <summary>
        /// Created in Init. A deserialized instance never runs Init, so the methods that use this
        /// list first check it for null.
        /// </summary>
        private List<ControllerInfo> m_ControllerList;
        /// <summary>
        /// Static, so every instance and call shares it. MACExistInList must fill it right before
        /// List.Find runs IsEqualMACAddress.
        /// </summary>
        private static byte[] CurrentMACAddress;    // used in a Predicate

        #region members accessors

        /// <summary>
        /// This member has no EmitDefaultValue = false, so JSON always contains it, even when it is
        /// 0. The properties below omit zero or null values.
        /// </summary>
        [DataMember(Name = "ControllerType")]
        public byte ControllerType
        {
            get { return m_ControllerType; }
            set { m_ControllerType = value; }
        }

        [DataMember(Name = "GatewayFWFamilyID", EmitDefaultValue = false)]
        public ushort GatewayFWFamilyID
        {
            get { return m_GatewayFWFamilyID; }
            set { m_GatewayFWFamilyID = value; }
        }

        [DataMember(Name = "GatewayVersion", EmitDefaultValue = false)]
        public ushort GatewayVersion
        {
            get { return m_GatewayVersion; }
            set { m_GatewayVersion = value; }
        }

        [DataMember(Name = "GatewayFirmwareID", EmitDefaultValue = false)]
        public ushort GatewayFirmwareID
        {
            get { return this.m_GatewayFirmwareID; }
            set { this.m_GatewayFirmwareID = value; }
        }

        /// <summary>
        /// Held internally as the uint attribute value and shown as a DateTime. Each get and set
        /// converts through DHSP.
        /// </summary>
        [DataMember(Name = "GatewayBuildDate", EmitDefaultValue = false)]
        public DateTime GatewayBuildDate
        {
            get
            {
                // The conversion runs on every read, so a stored uint that DHSP cannot convert
                // makes this getter throw, and so does JSON serialization.
                try { return DHSP.ConvertToDateTime((uint)m_GatewayBuildDate); }
                catch (Exception ExSave) { throw ExSave; }
            }
            set
            {
                // The DateTime is turned back into the uint form, so getting after a set returns
                // the round-tripped value.
                m_GatewayBuildDate = DHSP.ConvertDateTimeToZCL(value);
            }
        }

        [DataMember(Name = "GatewayBootVersion", EmitDefaultValue = false)]
        public ushort GatewayBootVersion
        {
            get { return this.m_GatewayBootVersion; }
            set { this.m_GatewayBootVersion = value; }
        }

        [DataMember(Name = "GatewayBootID", EmitDefaultValue = false)]
        public ushort GatewayBootID
        {
            get { return this.m_GatewayBootID; }
            set { this.m_GatewayBootID = value; }
        }

        [DataMember(Name = "RFFWFamilyID", EmitDefaultValue = false)]
        public ushort RFFWFamilyID
        {
            get { return this.m_RFFWFamilyID; }
            set { this.m_RFFWFamilyID = value; }
        }

        [DataMember(Name = "RFFirmwareVersion", EmitDefaultValue = false)]
        public ushort RFFirmwareVersion
        {
            get { return m_RFFirmwareVersion; }
            set { m_RFFirmwareVersion = value; }
        }

        [DataMember(Name = "RFFirmwareID", EmitDefaultValue = false)]
        public ushort RFFirmwareID
        {
            get { return m_RFFirmwareID; }
            set { m_RFFirmwareID = value; }
        }

        /// <summary>
        /// The setter also derives ControllerType. Code that sets ControllerType and then
        /// ZigBeeNodeID therefore ends with the derived value.
        /// </summary>
        [DataMember(Name = "ZigBeeNodeID", EmitDefaultValue = false)]
        public ushort ZigBeeNodeID
        {
            get { return m_ZigBeeNodeID; }
            set
            {
                m_ZigBeeNodeID = value;
                // Example: a node ID of 0 gives ZIGBEE_WIRELESS_TECHNOLOGY, and 0x1A2B gives
                // PRIVITIX_WIRELESS_TECHNOLOGY.
                if (0 == value)
                    this.ControllerType = (byte)eWirelessTechnology.ZIGBEE_WIRELESS_TECHNOLOGY;
                else
                    this.ControllerType = (byte)eWirelessTechnology.PRIVITIX_WIRELESS_TECHNOLOGY;
            }
        }

        /// <summary>
        /// Both get and set pass the array reference through without copying. AddToList and
        /// MapToAttributs make their own copies.
        /// </summary>
        [DataMember(Name = "ZigBeeMAC", EmitDefaultValue = false)]
        public byte[] ZigBeeMAC
        {
            get { return m_ZigBeeMAC; }
            set { m_ZigBeeMAC = value; }
        }

        [DataMember(Name = "NetConfig", EmitDefaultValue = false)]
        public byte NetConfig
        {
            get { return m_NetConfig; }
            set { m_NetConfig = value; }
        }

        [DataMember(Name = "ServerIP", EmitDefaultValue = false)]
        public uint ServerIP
        {
            get { return m_ServerIP; }
            set { m_ServerIP = value; }
        }

        [DataMember(Name = "DeviceIP", EmitDefaultValue = false)]
        public uint DeviceIP
        {
            get { return m_DeviceIP; }
            set { m_DeviceIP = value; }
        }

        [DataMember(Name = "NetworkGatewayIP", EmitDefaultValue = false)]
        public uint NetworkGatewayIP
        {
            get { return m_NetworkGatewayIP; }
            set { m_NetworkGatewayIP = value; }
        }

        [DataMember(Name = "DeviceNetMask", EmitDefaultValue = false)]
        public uint DeviceNetMask
        {
            get { return m_DeviceNetMask; }
            set { m_DeviceNetMask = value; }
        }

        /// <summary>
        /// The value is UTF-8 encoded on output. A null set here would make MapToAttributs fail for
        /// SERVER_NAME.
        /// </summary>
        [DataMember(Name = "ServerName", EmitDefaultValue = false)]
        public string ServerName
        {
            get { return m_ServerName; }
            set { m_ServerName = value; }
        }

        [DataMember(Name = "LocalDNSIP", EmitDefaultValue = false)]
        public uint LocalDNSIP
        {
            get { return m_LocalDNSIP; }
            set { m_LocalDNSIP = value; }
        }
        #endregion Members Accessors

        #region Constraction

        /// <summary>
        /// Runs the base constructor and then Init, so the controller list exists before any
        /// attribute mapping.
        /// </summary>
        public uDHSP_GatewayRouterIdentification(eMultiSegmentMessageClass eMessageID, eWirelessTechnology eWTech)
            : base(eMessageID, eWTech)
        {
            Init(eWTech);
        }

        #endregion

        #region base class overrides

        /// <summary>
        /// Resets the working state: NodeID becomes 0, and any earlier controller list is replaced
        /// with a new empty one.
        /// </summary>
        protected override void Init(eWirelessTechnology eWTech)
        {
            base.Init(eWTech);
            NodeID = 0; // router 
            m_ControllerList = new List<ControllerInfo>();
        }

        /// <summary>
        /// Returns a read-only view over the live list, so entries added later also appear in it.
        /// When the list is null, the view wraps a new empty list.
        /// </summary>
        public IList<ControllerInfo> GetControllerList()
        {
            // access method to protect list from external modification
            // null after JsonDeserialization, which neither runs the constructor nor carries the list
            return (m_ControllerList ?? new List<ControllerInfo>()).AsReadOnly();
        }
        #endregion base class overrides

        #region Support Methods

        /// <summary>
        /// Copies the current property values into a new ControllerInfo and appends it. If an entry
        /// with the same MAC is already stored, nothing is added and no error is raised.
        /// </summary>
        public void AddToList()
        {
            try
            {
                ControllerInfo aNewUnit = new ControllerInfo();
                aNewUnit.m_ControllerType = ControllerType;
                aNewUnit.m_GatewayFWFamilyID = GatewayFWFamilyID;
                aNewUnit.m_GatewayVersion = GatewayVersion;
                aNewUnit.m_GatewayFirmwareID = GatewayFirmwareID;
                // GatewayBuildDate is a DateTime property, so the stored uint is the value after
                // it was converted to DateTime and back.
                aNewUnit.m_GatewayBuildDate = DHSP.ConvertDateTimeToZCL(GatewayBuildDate);
                aNewUnit.m_GatewayBootVersion = GatewayBootVersion;
                aNewUnit.m_GatewayBootID = GatewayBootID;
                aNewUnit.m_RFFWFamilyID = RFFWFamilyID;
                aNewUnit.m_RFFirmwareVersion = RFFirmwareVersion;
                aNewUnit.m_RFFirmwareID = RFFirmwareID;
                aNewUnit.m_ZigBeeNodeID = ZigBeeNodeID;
                // A separate copy of the MAC array, so later assignments to the working ZigBeeMAC
                // leave the stored entry unchanged.
                aNewUnit.m_ZigBeeMAC = new byte[ZigBeeMAC.Length];
                ZigBeeMAC.CopyTo(aNewUnit.m_ZigBeeMAC, 0);
                aNewUnit.m_NetConfig = NetConfig;
                aNewUnit.m_ServerIP = ServerIP;
                aNewUnit.m_DeviceIP = DeviceIP;
                aNewUnit.m_NetworkGatewayIP = NetworkGatewayIP;
                aNewUnit.m_DeviceNetMask = DeviceNetMask;
                aNewUnit.m_ServerName = ServerName;
                aNewUnit.m_LocalDNSIP = LocalDNSIP;
                // The duplicate check compares against the current ZigBeeMAC, the same bytes that
                // were just copied into aNewUnit.
                if (false == MACExistInList())
                    m_ControllerList.Add(aNewUnit);
            }
            catch (Exception ExSave)
            {
                // Any failure, such as a null ZigBeeMAC or a conversion error, is wrapped with
                // this method's name as the message.
                throw new Exception("uDHSP_GatewayRouterIdentification:AddToList2 failed:", ExSave);
            }
        }

        /// <summary>
        /// Loads AnItem into the working properties and then appends AnItem itself, not a copy.
        /// Returns false for a null item or a duplicate MAC. Afterwards the properties hold
        /// AnItem's values even when it was not added.
        /// </summary>
        public bool AddToList(ControllerInfo AnItem)
        {
            bool bResult = true;
            try
            {
                if (null == AnItem)
                    bResult = false;
                else
                {
                    // The ZigBeeNodeID assignment below replaces this value through that
                    // property's setter.
                    ControllerType = AnItem.m_ControllerType;
                    GatewayFWFamilyID = AnItem.m_GatewayFWFamilyID;
                    GatewayVersion = AnItem.m_GatewayVersion;
                    GatewayFirmwareID = AnItem.m_GatewayFirmwareID;
                    // Passes through DateTime so that the GatewayBuildDate setter stores the uint
                    // converted back from it.
                    GatewayBuildDate = DHSP.ConvertToDateTime(AnItem.m_GatewayBuildDate);
                    GatewayBootVersion = AnItem.m_GatewayBootVersion;
                    GatewayBootID = AnItem.m_GatewayBootID;
                    RFFWFamilyID = AnItem.m_RFFWFamilyID;
                    RFFirmwareVersion = AnItem.m_RFFirmwareVersion;
                    RFFirmwareID = AnItem.m_RFFirmwareID;
                    ZigBeeNodeID = AnItem.m_ZigBeeNodeID;
                    // A copy sized to the item's MAC, so the working MAC does not share AnItem's
                    // array.
                    ZigBeeMAC = new byte[AnItem.m_ZigBeeMAC.Length];
                    AnItem.m_ZigBeeMAC.CopyTo(ZigBeeMAC, 0);
                    NetConfig = AnItem.m_NetConfig;
                    ServerIP = AnItem.m_ServerIP;
                    DeviceIP = AnItem.m_DeviceIP;
                    NetworkGatewayIP = AnItem.m_NetworkGatewayIP;
                    DeviceNetMask = AnItem.m_DeviceNetMask;
                    ServerName = AnItem.m_ServerName;
                    LocalDNSIP = AnItem.m_LocalDNSIP;
                    // The lookup uses the MAC just copied from AnItem. Example: a second item
                    // whose MAC bytes match a stored entry returns false and leaves the list as it
                    // was.
                    if (false == MACExistInList())
                        m_ControllerList.Add(AnItem);
                    else
                        bResult = false;
                }
            }
            catch (Exception ExSave)
            {
                bResult = false;
                // Rethrows, so callers see an exception and never get the false return value.
                throw new Exception("DHSP_GatewayRouterIdentification:AddToList1 failed: ", ExSave);
            }
            return bResult;
        }
        #endregion Support Methods

        #region serialization
        ///Serialize the instance to a Json format string 
        /// <returns>Serialized instance</returns>
        /// <exception cref="System.Exception">General Exception</exception>

        public string JsonSerialization()
        {
            // Serializes this instance's data members to a JSON string through an in-memory
            // stream.
            string jsonString = string.Empty;

            try
            {
                using (MemoryStream stream1 = new MemoryStream())
                {
                    // Uses the runtime type, so a subclass instance is written with its own data
                    // contract.
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(this.GetType());
                    ser.WriteObject(stream1, this);
                    // The serializer writes UTF-8, so the stream bytes decode directly into the
                    // returned string.
                    jsonString = Encoding.UTF8.GetString(stream1.ToArray());
                }
            }
            catch (Exception ExSave)
            {
                throw new Exception("uDHSP_GatewayRouterIdentification:JsonSerialization failed: ", ExSave);
            }
            return jsonString;
        }

        ///De serializes a string to an instance of 
        /// <paramref name="jsonString">string</paramref>, 
        /// <returns>instance of uDHSP_GatewayRouterIdentification</returns>
        /// <exception cref="System.Exception">General Exception</exception>
        public static uDHSP_GatewayRouterIdentification JsonDeserialization(string jsonString)
        {
            // Builds an instance from JSON written by JsonSerialization. The serializer creates
            // the object without running the constructor or field initializers.
            uDHSP_GatewayRouterIdentification obj = null;

            try
            {
                // The buffer is sized to the exact UTF-8 byte count of the whole string. A null
                // jsonString throws here, inside the try, and is wrapped.
                var byteArray = new byte[Encoding.UTF8.GetByteCount(jsonString)];
                Encoding.UTF8.GetBytes(jsonString, 0, jsonString.Length, byteArray, 0);
                using (MemoryStream stream1 = new MemoryStream(byteArray))
                {
                    // Bound to this exact type, not to the runtime type used in JsonSerialization.
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(uDHSP_GatewayRouterIdentification));
                    // The result has no controller list, so GetMessageItemCT reports 1 and
                    // MapToAttributs reads only the deserialized property values.
                    obj = (uDHSP_GatewayRouterIdentification)ser.ReadObject(stream1);
                }
            }
            catch (Exception ExSave)
            {
                throw new Exception("uDHSP_GatewayRouterIdentification:JsonDeserialization failed: ", ExSave);
            }
            return obj;
        }
        #endregion serializationc

        #region Overrides
        /// <summary>
        /// Gives the base class every attribute ID this message knows. Enum.GetValues returns them
        /// in ascending numeric order, 0x1000 through 0x1012 and then 0xF000, which makes 20 values
        /// in all.
        /// </summary>
        protected override Array ClassAttributeEnumType()
        {
            eGatewayRouterIdentificationAttributes EAttr = new eGatewayRouterIdentificationAttributes();
            return Enum.GetValues(EAttr.GetType());
        }
        /// <summary>
        /// Returns the number of stored controllers, which can be 0 for a new instance with nothing
        /// added. When the list is null, as after JSON deserialization, it returns 1.
        /// </summary>
        protected override int GetMessageItemCT()
        {
            if (null != m_ControllerList)
                return m_ControllerList.Count;
            else
                return 1;
        }
        #region Map list
        /// <summary>
        /// Parses one received attribute into the working properties. For the second and later
        /// controllers (iIndex &gt; 1), the previous controller's values are stored before this
        /// controller's first attribute overwrites them.
        /// </summary>
        protected override bool MapFromAttributs(ushort ID, object oData, ushort iIndex)
        {
            bool bResult = true;

            try
            {
                // The transaction ID goes to the base-class TransactionID and never into a
                // ControllerInfo.
                if ((ushort)eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_TRANSACTION_ID == ID)
                {
                    byte[] bData = (byte[])oData;
                    object data = (object)TransactionID;
                    // Marshal.SizeOf of a boxed uint is 4, so four bytes of bData are decoded as a
                    // uint.
                    uDHSP.DeSerialize(ref bData, Marshal.SizeOf(TransactionID), TransactionID.GetType(), ref data);
                    TransactionID = Convert.ToUInt32(data);
                    bResult = true;
                }
                else if (0xF0FF == ID)
                {
                    // This ID has no enum member, and it only stores the accumulated values in the
                    // list when iIndex > 1. At iIndex 0 or 1 it does nothing.
                    if (iIndex > 1)
                        AddToList();
                }
                else
                {
                    // IDs with no matching case fall through the switch, leave the state unchanged
                    // and still return true.
                    eGatewayRouterIdentificationAttributes ClassID = (eGatewayRouterIdentificationAttributes)ID;
                    switch (ClassID)
                    {
                        // Controller type is treated as the first attribute of each controller, so
                        // the list flush comes before the value is overwritten.
                        case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_CONTROLLERTYPE_TYPE:
                            {
                                //Call addtolist only in 2nd or next client
                                if (iIndex > 1)
                                    AddToList();
                                // The payload bytes are turned into a hex string and read back as
                                // a base-16 number.
                                string aaa = uDHSP.HexEncoder.ToString((byte[])oData);
                                // Example: the single byte 0x02 parses to 2. A parsed value above
                                // 255 makes Convert.ToByte throw OverflowException, which is then
                                // wrapped.
                                ControllerType = Convert.ToByte(aaa, 16);
                            }
                            break;

                        // Each 16-bit case below follows one pattern: the current property value
                        // is boxed only to give DeSerialize its type, Marshal.SizeOf gives 2
                        // bytes, and the result is converted back to ushort.
                        case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_GATEWAY_FW_FAMILY_ID:
                            {
                                byte[] bData = (byte[])oData;
                                object data = (object)GatewayFWFamilyID;
                                uDHSP.DeSerialize(ref bData, Marshal.SizeOf(GatewayFWFamilyID), GatewayFWFamilyID.GetType(), ref data);
                                GatewayFWFamilyID = Convert.ToUInt16(data);
                                break;
                            }

                        case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_GATEWAY_VERSION:
                            {
                                byte[] bData = (byte[])oData;
                                object data = (object)GatewayVersion;
                                uDHSP.DeSerialize(ref bData, Marshal.SizeOf(GatewayVersion), GatewayVersion.GetType(), ref data);
                                GatewayVersion = Convert.ToUInt16(data);
                                break;
                            }
                        case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_GATEWAY_FIRMWARE_ID:
                            {
                                byte[] bData = (byte[])oData;
                                object data = (object)GatewayFirmwareID;
                                uDHSP.DeSerialize(ref bData, Marshal.SizeOf(GatewayFirmwareID), GatewayFirmwareID.GetType(), ref data);
                                GatewayFirmwareID = Convert.ToUInt16(data);
                                break;
                            }
                        // The raw uint is read into a temporary and converted to DateTime, and the
                        // property setter then converts it back to uint storage.
                        case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_GATEWAY_BUILD_DATE:
                            {
                                byte[] bData = (byte[])oData;
                                uint tmpData = new uint();
                                object dataObj = (object)tmpData;
                                uDHSP.DeSerialize(ref bData, Marshal.SizeOf(tmpData), tmpData.GetType(), ref dataObj);
                                tmpData = Convert.ToUInt32(dataObj);
                                GatewayBuildDate = DHSP.ConvertToDateTime(tmpData);
                                break;
                            }
                        case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_GATEWAY_BOOT_VERSION:
                            {
                                byte[] bData = (byte[])oData;
                                object data = (object)GatewayBootVersion;
                                uDHSP.DeSerialize(ref bData, Marshal.SizeOf(GatewayBootVersion), GatewayBootVersion.GetType(), ref data);
                                GatewayBootVersion = Convert.ToUInt16(data);
                                break;
                            }
                        case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_GATEWAY_BOOT_ID:
                            {
                                byte[] bData = (byte[])oData;
                                object data = (object)GatewayBootID;
                                uDHSP.DeSerialize(ref bData, Marshal.SizeOf(GatewayBootID), GatewayBootID.GetType(), ref data);
                                GatewayBootID = Convert.ToUInt16(data);
                                break;
                            }
                        case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_RFFW_FAMILY_ID:
                            {
                                byte[] bData = (byte[])oData;
                                object data = (object)RFFWFamilyID;
                                uDHSP.DeSerialize(ref bData, Marshal.SizeOf(RFFWFamilyID), RFFWFamilyID.GetType(), ref data);
                                RFFWFamilyID = Convert.ToUInt16(data);
                                break;
                            }
                        case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_RF_FIRMWARE_VERSION:
                            {
                                byte[] bData = (byte[])oData;
                                object data = (object)RFFirmwareVersion;
                                uDHSP.DeSerialize(ref bData, Marshal.SizeOf(RFFirmwareVersion), RFFirmwareVersion.GetType(), ref data);
                                RFFirmwareVersion = Convert.ToUInt16(data);
                                break;
                            }
                        case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_RF_FIRMWARE_ID:
                            {
                                byte[] bData = (byte[])oData;
                                object data = (object)RFFirmwareID;
                                uDHSP.DeSerialize(ref bData, Marshal.SizeOf(RFFirmwareID), RFFirmwareID.GetType(), ref data);
                                RFFirmwareID = Convert.ToUInt16(data);
                                break;
                            }
                        // Setting ZigBeeNodeID here also replaces the ControllerType parsed
                        // earlier for this controller.
                        case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_NODE_ID:
                            {
                                byte[] bData = (byte[])oData;
                                object data = (object)ZigBeeNodeID;
                                uDHSP.DeSerialize(ref bData, Marshal.SizeOf(ZigBeeNodeID), ZigBeeNodeID.GetType(), ref data);
                                ZigBeeNodeID = Convert.ToUInt16(data);
                                break;
                            }
                        // The payload array itself becomes ZigBeeMAC, with whatever length the
                        // sender supplied.
                        case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_ZIGBEE_MAC:
                            {
                                ZigBeeMAC = new byte[8];    // Max size of a zigbee node mac is 8 bytes
                                ZigBeeMAC = (byte[])oData;
                                break;
                            }
                        // Marshal.SizeOf of a byte is 1, so one byte is decoded.
                        case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_NET_CONFIG:
                            {
                                byte[] bData = (byte[])oData;
                                object data = (object)NetConfig;
                                uDHSP.DeSerialize(ref bData, Marshal.SizeOf(NetConfig), NetConfig.GetType(), ref data);
                                NetConfig = Convert.ToByte(data);
                                break;
                            }
                        // The IP and net mask cases decode four bytes into a uint. The byte order
                        // depends on uDHSP.DeSerialize.
                        case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_SERVER_IP:
                            {
                                byte[] bData = (byte[])oData;
                                object data = (object)ServerIP;
                                uDHSP.DeSerialize(ref bData, Marshal.SizeOf(ServerIP), ServerIP.GetType(), ref data);
                                ServerIP = Convert.ToUInt32(data);
                                break;
                            }
                        case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_DEVICE_IP:
                            {
                                byte[] bData = (byte[])oData;
                                object data = (object)DeviceIP;
                                uDHSP.DeSerialize(ref bData, Marshal.SizeOf(DeviceIP), DeviceIP.GetType(), ref data);
                                DeviceIP = Convert.ToUInt32(data);
                                break;
                            }
                        case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_NETWORK_GATEWAY_IP:
                            {
                                byte[] bData = (byte[])oData;
                                object data = (object)NetworkGatewayIP;
                                uDHSP.DeSerialize(ref bData, Marshal.SizeOf(NetworkGatewayIP), NetworkGatewayIP.GetType(), ref data);
                                NetworkGatewayIP = Convert.ToUInt32(data);
                                break;
                            }
                        case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_DEVICE_NET_MASK:
                            {
                                byte[] bData = (byte[])oData;
                                object data = (object)DeviceNetMask;
                                uDHSP.DeSerialize(ref bData, Marshal.SizeOf(DeviceNetMask), DeviceNetMask.GetType(), ref data);
                                DeviceNetMask = Convert.ToUInt32(data);
                                break;
                            }
                        // The whole payload is decoded as UTF-8, and no length bytes are removed
                        // here.
                        case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_SERVER_NAME:
                            {
                                byte[] bData = (byte[])oData;
                                ServerName = System.Text.Encoding.UTF8.GetString(bData);
                                break;
                            }
                        case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_LOCAL_DNSIP:
                            {
                                byte[] bData = (byte[])oData;
                                object data = (object)LocalDNSIP;
                                uDHSP.DeSerialize(ref bData, Marshal.SizeOf(LocalDNSIP), LocalDNSIP.GetType(), ref data);
                                LocalDNSIP = Convert.ToUInt32(data);
                                break;
                            }
                    }
                }
            }
            catch (Exception ExSave)
            {
                // Every failure is rethrown wrapped in an Exception, so the false result is never
                // returned to a caller.
                bResult = false;
                throw new Exception("uDHSP_GatewayRouterIdentification:MapFromAttributs failed: ", ExSave);
            }

            return bResult;
        }
        #endregion Map list

        #region Map To
        /// <summary>
        /// Produces one attribute value and its type for output. If a stored entry exists at
        /// iIndex, it is first copied into the working properties. Otherwise the current property
        /// values are used unchanged.
        /// </summary>
        protected override bool MapToAttributs(ushort ID, ref object oData, ref eAttributeTypes AType, ushort iIndex)
        {
            bool bResult = true;

            try
            {
                // A null list, as after JSON deserialization, and an index past the end both skip
                // the load.
                if (null != m_ControllerList)
                {
                    if (m_ControllerList.Count > iIndex)
                    {
                        // Example: with 3 stored entries, iIndex 0 to 2 load an entry, and iIndex
                        // 3 reads whatever the properties already hold.
                        ControllerInfo aNewUnit = m_ControllerList[iIndex];
                        // assigning to class members for the "serialization" in the base class
                        ControllerType = aNewUnit.m_ControllerType;
                        ControllerType = aNewUnit.m_ControllerType;
                        GatewayFWFamilyID = aNewUnit.m_GatewayFWFamilyID;
                        GatewayVersion = aNewUnit.m_GatewayVersion;
                        GatewayFirmwareID = aNewUnit.m_GatewayFirmwareID;
                        // Loaded through DateTime, so the uint written out at BUILD_DATE is the
                        // value converted to DateTime and back.
                        GatewayBuildDate = DHSP.ConvertToDateTime(aNewUnit.m_GatewayBuildDate);
                        GatewayBootVersion = aNewUnit.m_GatewayBootVersion;
                        GatewayBootID = aNewUnit.m_GatewayBootID;
                        RFFWFamilyID = aNewUnit.m_RFFWFamilyID;
                        RFFirmwareVersion = aNewUnit.m_RFFirmwareVersion;
                        RFFirmwareID = aNewUnit.m_RFFirmwareID;
                        // This setter also replaces the ControllerType set above, so the
                        // CONTROLLERTYPE attribute is written as the value derived from the node
                        // ID.
                        ZigBeeNodeID = aNewUnit.m_ZigBeeNodeID;
                        ZigBeeMAC = new byte[aNewUnit.m_ZigBeeMAC.Length];
                        aNewUnit.m_ZigBeeMAC.CopyTo(ZigBeeMAC, 0);
                        NetConfig = aNewUnit.m_NetConfig;
                        ServerIP = aNewUnit.m_ServerIP;
                        DeviceIP = aNewUnit.m_DeviceIP;
                        NetworkGatewayIP = aNewUnit.m_NetworkGatewayIP;
                        DeviceNetMask = aNewUnit.m_DeviceNetMask;
                        ServerName = aNewUnit.m_ServerName;
                        LocalDNSIP = aNewUnit.m_LocalDNSIP;
                    }
                }
                // The switch runs whether or not an entry was loaded.
                eGatewayRouterIdentificationAttributes ClassID = (eGatewayRouterIdentificationAttributes)ID;
                switch (ClassID)
                {
                    case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_CONTROLLERTYPE_TYPE:
                        oData = ControllerType;
                        AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE;
                        break;

                    case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_GATEWAY_FW_FAMILY_ID:
                        oData = GatewayFWFamilyID;
                        AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                        break;

                    case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_GATEWAY_VERSION:
                        oData = GatewayVersion;
                        AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                        break;

                    case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_GATEWAY_FIRMWARE_ID:
                        oData = GatewayFirmwareID;
                        AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                        break;

                    // Converts the DateTime property back into the uint attribute value.
                    case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_GATEWAY_BUILD_DATE:
                        oData = DHSP.ConvertDateTimeToZCL(GatewayBuildDate);
                        AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                        break;

                    case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_GATEWAY_BOOT_VERSION:
                        oData = GatewayBootVersion;
                        AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                        break;

                    case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_GATEWAY_BOOT_ID:
                        oData = GatewayBootID;
                        AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                        break;

                    case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_RFFW_FAMILY_ID:
                        oData = RFFWFamilyID;
                        AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                        break;

                    case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_RF_FIRMWARE_VERSION:
                        oData = RFFirmwareVersion;
                        AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                        break;

                    case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_RF_FIRMWARE_ID:
                        oData = RFFirmwareID;
                        AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                        break;

                    case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_NODE_ID:
                        oData = ZigBeeNodeID;
                        AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                        break;

                    case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_ZIGBEE_MAC:
                        // Passes the working array by reference. With a loaded entry this is the
                        // fresh copy made above, not the entry's own array.
                        oData = ZigBeeMAC;
                        AType = eAttributeTypes.ZCL_OCTET_STRING_ATTRIBUTE_TYPE;
                        break;

                    case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_NET_CONFIG:
                        oData = NetConfig;
                        AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE;
                        break;

                    case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_SERVER_IP:
                        oData = ServerIP;
                        AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                        break;

                    case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_DEVICE_IP:
                        oData = DeviceIP;
                        AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                        break;

                    case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_NETWORK_GATEWAY_IP:
                        oData = NetworkGatewayIP;
                        AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                        break;

                    case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_DEVICE_NET_MASK:
                        oData = DeviceNetMask;
                        AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                        break;

                    case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_SERVER_NAME:
                        // The string is sent as raw UTF-8 bytes under the char-string type. A null
                        // ServerName throws here.
                        oData = System.Text.Encoding.UTF8.GetBytes(ServerName);
                        AType = eAttributeTypes.ZCL_CHAR_STRING_ATTRIBUTE_TYPE;
                        break;

                    case eGatewayRouterIdentificationAttributes.ESGIP_HUB_ID_LOCAL_DNSIP:
                        oData = LocalDNSIP;
                        AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                        break;
                    // TRANSACTION_ID and any unknown ID end here and return false without setting
                    // oData or AType.
                    default:
                        bResult = false;
                        break;
                }
            }
            catch (Exception ExSave)
            {
                bResult = false;
                throw new Exception("uDHSP_GatewayRouterIdentification:MapToAttributs failed: ", ExSave);
            }
            return bResult;
        }
        #endregion Map to
        #endregion Overrides

        #region Support Methods
        /// <summary>
        /// Predicate for List.Find. It takes one argument, so the MAC to match comes from the
        /// static CurrentMACAddress.
        /// </summary>
        private static bool IsEqualMACAddress(ControllerInfo obj)
        {
            // CompareByteArrays decides the match. A true result counts the entry as a duplicate.
            if (HexEncoding.CompareByteArrays(obj.m_ZigBeeMAC, CurrentMACAddress))
                return true;
            return false;
        }

        private bool MACExistInList()
        {   // the complexity is because the list cannot be inspected from the outside to reserve the security of the data
            // A fresh copy each time, so the predicate compares against the MAC as it is at this
            // moment. A null ZigBeeMAC throws here.
            CurrentMACAddress = new byte[ZigBeeMAC.Length];
            ZigBeeMAC.CopyTo(CurrentMACAddress, 0);
            if (null != m_ControllerList)
            {
                // Find returns the first matching entry or null. ControllerInfo is a class, so
                // null means no stored MAC matches.
                if (null == m_ControllerList.Find(IsEqualMACAddress))
                    return false;
                return true;
            }
            return false;
        }
        #endregion Support Methods
    }
    #endregion Data Contract Class
}
