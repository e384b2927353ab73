using System;
using System.Text;
using System.Linq;
using System.Runtime.InteropServices;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    /// <summary>
    /// A class for the XDHSP multi-segment commands (Based on Z-Wave and possibly other
    /// wireless technologies). This specific class is the Gateway wireless technology
    /// information.
    /// </summary>
    [Serializable]
    public class XDHSP_GatewayConfiguration : XDHSP
    {
        #region Variables/Fields
        private UInt32 m_ZigbeeChannelMask = (UInt32)UInt32.Parse("03FFF800", System.Globalization.NumberStyles.AllowHexSpecifier);
        private bool m_CommModeIP;
        private UInt32 m_GatewayIP = (UInt32)0x0;
        private UInt32 m_ServerIP = (UInt32)0x0;
        private String m_ServerName = "EplexServer";
        private UInt32 m_ServerPort = (UInt32)0x2A4464;
        private Byte m_StatusReportInterval = 6;
        private Byte m_RSSIReportInterval = 2;
        private UInt32 m_DefaultGatewayIP = (UInt32)0x0;
        private UInt32 m_SubNetmaskIP = (UInt32)0x0;
        #endregion

        #region Public Enums
        /// <summary>
        ///     Configure Gateway Attribute Id.
        ///     These values provided in the specification.All attributes are
        ///     manufacture specific.
        ///     Have implemented all these.
        /// </summary>
        public enum eGatewayConfigurationAttributes : int
        {   /// <summary>
            /// Configure Gateway ID. Eplex Only - Not Used
            /// </summary>
            ESGIP_CONFIG_GATEWAY_ID = 0x100,
            /// <summary>
            /// Configure Zigbee Channel Mask for all radio operation. Default channel 11
            /// </summary>
            ESGIP_CONFIG_ZB_CH_MASK,
            /// <summary>
            /// Configure to change communication mode. Possible values Serial/IP
            /// </summary>
            ESGIP_CONFIG_MODE_USB,
            /// <summary>
            /// Device Static IP address
            /// </summary>
            ESGIP_CONFIG_GATEWAY_IP,
            /// <summary>
            /// Server IP address to be used in IP communication mode
            /// </summary>
            ESGIP_CONFIG_SERVER_IP,
            /// <summary>
            /// Server name to be used in IP communication mode
            /// </summary>
            ESGIP_CONFIG_SERVER_NAME,
            /// <summary>
            /// Server Port in IP communication mode
            /// </summary>
            ESGIP_CONFIG_SERVER_PORT,
            /// <summary>
            /// Enable/Disable Status auto reporting
            /// </summary>
            ESGIP_CONFIG_STATUS_REPORT,
            /// <summary>
            /// Enable/Disable RSSI auto Reporting
            /// </summary>
            ESGIP_CONFIG_RSSI_REPORT,
            /// <summary>
            /// Gateway default IP Address
            /// </summary>
            ESGIP_CONFIG_DEFAULT_GATEWAYIP,
            /// <summary>
            /// Gateway Sub-Netmask
            /// </summary>
            ESGIP_CONFIG_SUBNET_MASK
        };
        #endregion

        #region Public Properties
        /// <summary>
        /// Configures the Gateway Identifier. This should be 9001 for a Gateway, but if
        /// used in an EPlex Secondary then the Gateway number (1-15) must be assigned.
        /// </summary>
        public ushort CfgGatewayID
        {
            get { return m_GatewayID; }
            set
            {
                m_GatewayID = value;
            }
        }

        /// <summary>
        /// Configure Zigbee Channel Mask for all radio operation. Default channel 11
        /// </summary>
        public UInt32 ZigbeeChannelMask
        {
            get { return m_ZigbeeChannelMask; }
            set
            {
                m_ZigbeeChannelMask = value;
            }
        }
        /// <summary>
        /// True if IP mode, false if serial mode
        /// </summary>
        public bool CommModeIP
        {
            get { return m_CommModeIP; }
            set
            {
                m_CommModeIP = value;
            }
        }
        /// <summary>
        /// The Decimal representation of IP Address (4 Separate Octets)
        /// For Example: 0xC0A80AC6 is decimal 192.168.10.198
        /// 
        /// {
        /// Example:
        ///    string ip = "192.168.10.3";
        ///    string[] fields = ip.Split('.');
        ///    byte[] bytes = new byte[fields.Length];
        ///    for (int i = 0; i &lt; bytes.Length; i++)
        ///        bytes[i] = Convert.ToByte(fields[i]);
        ///    uint address = BitConverter.ToUInt32(bytes, 0);
        ///    Format is in hex
        ///    address.ToString("X8")    }
        ///    
        ///  address.ToString("X8") = "C0A80AC6"
        /// </summary>
        public UInt32 GatewayIP
        {
            get { return m_GatewayIP; }
            set
            {
                m_GatewayIP = value;
            }
        }
        /// <summary>
        /// The Decimal representation of IP Address (4 Separate Octets)
        /// For Example: 0xC0A80AC6 is decimal 192.168.10.198
        /// 
        /// {
        /// Example:
        ///    string ip = "192.168.10.3";
        ///    string[] fields = ip.Split('.');
        ///    byte[] bytes = new byte[fields.Length];
        ///    for (int i = 0; i &lt; bytes.Length; i++)
        ///        bytes[i] = Convert.ToByte(fields[i]);
        ///    uint address = BitConverter.ToUInt32(bytes, 0);
        ///    Format is in hex
        ///    address.ToString("X8")    }
        ///    
        ///  address.ToString("X8") = "C0A80AC6"
        /// </summary>
        public UInt32 DefaultGatewayIP
        {
            get { return m_DefaultGatewayIP; }
            set
            {
                m_DefaultGatewayIP = value;
            }
        }
        /// <summary>
        /// The Decimal representation of IP Address (4 Separate Octets)
        /// For Example: 0xC0A80AC6 is decimal 192.168.10.198
        /// 
        /// {
        /// Example:
        ///    string ip = "192.168.10.3";
        ///    string[] fields = ip.Split('.');
        ///    byte[] bytes = new byte[fields.Length];
        ///    for (int i = 0; i &lt; bytes.Length; i++)
        ///        bytes[i] = Convert.ToByte(fields[i]);
        ///    uint address = BitConverter.ToUInt32(bytes, 0);
        ///    Format is in hex
        ///    address.ToString("X8")    }
        ///    
        ///  address.ToString("X8") = "C0A80AC6"
        /// </summary>
        public UInt32 SubnetMaskIP
        {
            get { return m_SubNetmaskIP; }
            set
            {
                m_SubNetmaskIP = value;
            }
        }
        /// <summary>
        /// The Decimal representation of IP Address (4 Separate Octets)
        /// For Example: 0xC0A80AC6 is decimal 192.168.10.198
        /// 
        /// {
        /// Example:
        ///    string ip = "192.168.10.3";
        ///    string[] fields = ip.Split('.');
        ///    byte[] bytes = new byte[fields.Length];
        ///    for (int i = 0; i &lt; bytes.Length; i++)
        ///        bytes[i] = Convert.ToByte(fields[i]);
        ///    uint address = BitConverter.ToUInt32(bytes, 0);
        ///    Format is in hex
        ///    address.ToString("X8")    }
        ///    
        ///  address.ToString("X8") = "C0A80AC6"
        /// </summary>
        public UInt32 ServerIP
        {
            get { return m_ServerIP; }
            set
            {
                m_ServerIP = value;
            }
        }
        /// <summary>
        /// Server Name to be used in IP communication mode
        /// </summary>
        public String ServerName
        {
            get { return m_ServerName; }
            set
            {
                m_ServerName = value;
            }
        }
        /// <summary>
        /// Server Port in IP communication mode
        /// </summary>
        public UInt32 ServerPort
        {
            get { return m_ServerPort; }
            set
            {
                m_ServerPort = value;
            }
        }
        /// <summary>
        /// Enable or disable Status auto reporting from gateway.
        /// 0 - default - 30 Minutes.
        /// 1 to 100 (1 Minute to 100 Minutes)
        /// </summary>
        public Byte StatusReportInterval
        {
            get { return m_StatusReportInterval; }
            set
            {
                m_StatusReportInterval = value;
            }
        }
        /// <summary>
        /// Enable or disable RSSI auto reporting from gateway.
        /// 0 - default - 5 Minutes.
        /// 1 to 100 (5 Minute to 500 Minutes)
        /// </summary>
        public Byte RSSIReportInterval
        {
            get { return m_RSSIReportInterval; }
            set
            {
                m_RSSIReportInterval = value;
            }
        }
        #endregion



        /// <summary>
        /// Call the base constructor.
        /// </summary>
        /// <param name="eMessageID">XDHSP Message ID.</param>
        public XDHSP_GatewayConfiguration(eLegacyMessageClass eMessageID)
            : base(eMessageID)
        {
            Init(eWirelessTechnology.EPlex);
        }

        /// <summary>
        /// Initialize - Protected method to allow for overriding via stacks or the dependency injection
        /// pattern. This method gets called from the constructor.
        /// </summary>
        protected override void Init(eWirelessTechnology eWTech)
        {
            base.Init(eWTech);
        }

        /// <summary>
        /// Possible method to eventually use for error checking.
        /// </summary>
        /// <returns></returns>
        protected override int GetMessageItemCT()
        {
            return 1;
        }



        #region DeSerialization
        /// <summary>
        /// MapFromAttributs - Primarily used by DeSerialize.
        /// 
        /// Map message attribute to actual object.
        /// </summary>
        /// <param name="ID">A message attribute identifier (ie. 0xf001 or 0xf002).</param>
        /// <param name="oData">A byte array of attribute values.</param>
        /// <param name="iIndex">GroupID index or PanID index.</param>
        /// <returns>True on success, else false.</returns>
        protected override bool MapFromAttributs(UInt16 ID, object oData, UInt16 iIndex)
        {
            bool bStatus = false;

            try
            {
                if ((0xf000) == ID)
                {
                    byte[] data = (byte[])oData;
                    object obj = TransactionID;
                    DeSerialize(
                        ref data,
                        Marshal.SizeOf<UInt32>(TransactionID),
                        obj.GetType(),
                        ref obj);
                    TransactionID = Convert.ToUInt32(obj);
                    bStatus = true;
                }

                switch ((eGatewayConfigurationAttributes)ID)
                {
                    case eGatewayConfigurationAttributes.ESGIP_CONFIG_GATEWAY_ID:
                        {
                            byte[] data = (byte[])oData;
                            object obj = CfgGatewayID;
                            DeSerialize(
                                ref data,
                                Marshal.SizeOf<UInt16>(CfgGatewayID),
                                obj.GetType(),
                                ref obj);
                            CfgGatewayID = Convert.ToUInt16(obj);
                            bStatus = true;
                            break;
                        }
                    case eGatewayConfigurationAttributes.ESGIP_CONFIG_ZB_CH_MASK:
                        {
                            byte[] data = (byte[])oData;
                            object obj = ZigbeeChannelMask;
                            DeSerialize(
                                ref data,
                                Marshal.SizeOf<UInt32>(ZigbeeChannelMask),
                                obj.GetType(),
                                ref obj);
                            ZigbeeChannelMask = Convert.ToUInt32(obj);
                            bStatus = true;
                            break;
                        }
                    case eGatewayConfigurationAttributes.ESGIP_CONFIG_MODE_USB:
                        {
                            byte[] data = (byte[])oData;
                            int size = Marshal.SizeOf<bool>(CommModeIP);
                            object obj = CommModeIP;
                            if (size <= data.Length)
                            {
                                DeSerialize(
                                ref data,
                                size,
                                obj.GetType(),
                                ref obj);
                            }
                            else
                            {
                                DeSerialize(
                                ref data,
                                data.Length,
                                obj.GetType(),
                                ref obj);

                            }

                            CommModeIP = Convert.ToBoolean(obj);
                            bStatus = true;
                            break;
                        }
                    case eGatewayConfigurationAttributes.ESGIP_CONFIG_GATEWAY_IP:
                        {
                            byte[] data = (byte[])oData;
                            object obj = GatewayIP;
                            DeSerialize(
                                ref data,
                                Marshal.SizeOf<UInt32>(GatewayIP),
                                obj.GetType(),
                                ref obj);
                            GatewayIP = Convert.ToUInt32(obj);
                            bStatus = true;
                            break;
                        }
                    case eGatewayConfigurationAttributes.ESGIP_CONFIG_SERVER_IP:
                        {
                            byte[] data = (byte[])oData;
                            object obj = ServerIP;
                            DeSerialize(
                                ref data,
                                Marshal.SizeOf<UInt32>(ServerIP),
                                obj.GetType(),
                                ref obj);
                            ServerIP = Convert.ToUInt32(obj);
                            bStatus = true;
                            break;
                        }
                    case eGatewayConfigurationAttributes.ESGIP_CONFIG_SERVER_NAME:
                        {
                            byte[] data = (byte[])oData;
                            ServerName = System.Text.Encoding.UTF8.GetString(data);
                            bStatus = true;
                            break;
                        }
                    case eGatewayConfigurationAttributes.ESGIP_CONFIG_SERVER_PORT:
                        {
                            byte[] data = (byte[])oData;
                            object obj = ServerPort;
                            DeSerialize(
                                ref data,
                                Marshal.SizeOf<UInt32>(ServerPort),
                                obj.GetType(),
                                ref obj);
                            ServerPort = Convert.ToUInt32(obj);
                            bStatus = true;
                            break;
                        }
                    case eGatewayConfigurationAttributes.ESGIP_CONFIG_STATUS_REPORT:
                        {
                            byte[] data = (byte[])oData;
                            object obj = StatusReportInterval;
                            DeSerialize(
                                ref data,
                                Marshal.SizeOf<byte>(StatusReportInterval),
                                obj.GetType(),
                                ref obj);
                            StatusReportInterval = Convert.ToByte(obj);
                            bStatus = true;
                            break;
                        }
                    case eGatewayConfigurationAttributes.ESGIP_CONFIG_RSSI_REPORT:
                        {
                            byte[] data = (byte[])oData;
                            object obj = RSSIReportInterval;
                            DeSerialize(
                                ref data,
                                Marshal.SizeOf<byte>(RSSIReportInterval),
                                obj.GetType(),
                                ref obj);
                            RSSIReportInterval = Convert.ToByte(obj);
                            bStatus = true;
                            break;
                        }
                    case eGatewayConfigurationAttributes.ESGIP_CONFIG_DEFAULT_GATEWAYIP:
                        {
                            byte[] data = (byte[])oData;
                            object obj = ServerPort;
                            DeSerialize(
                                ref data,
                                Marshal.SizeOf<UInt32>(ServerPort),
                                obj.GetType(),
                                ref obj);
                            DefaultGatewayIP = Convert.ToUInt32(obj);
                            bStatus = true;
                            break;
                        }
                    case eGatewayConfigurationAttributes.ESGIP_CONFIG_SUBNET_MASK:
                        {
                            byte[] data = (byte[])oData;
                            object obj = ServerPort;
                            DeSerialize(
                                ref data,
                                Marshal.SizeOf<UInt32>(ServerPort),
                                obj.GetType(),
                                ref obj);
                            SubnetMaskIP = Convert.ToUInt32(obj);
                            bStatus = true;
                            break;
                        }
                }
            }
            catch (Exception e)
            {
                bStatus = false;
                throw new Exception("XDHSP_GatewayConfiguration:MapFromAttributs failed: ", e);
            }

            return bStatus;
        }
        #endregion DeSerialization


        #region Serialization

        /// <summary>
        /// MapToAttributs - Primarily used by Serialization.
        /// 
        /// Map object data to XDHSP message attributes.
        /// </summary>
        /// <param name="ID">A message attribute identifier (ie. 0xf001 or 0xf002).</param>
        /// <param name="oData">An object to be assigned the attribute values.</param>
        /// <param name="iIndex">GroupID index or PanID index.</param>
        /// <returns>True on success, else false.</returns>
        protected override bool MapToAttributs(UInt16 ID, ref object oData, ref eAttributeTypes AType, UInt16 iIndex)
        {
            bool bStatus = false;

            try
            {
                switch ((eGatewayConfigurationAttributes)ID)
                {
                    case eGatewayConfigurationAttributes.ESGIP_CONFIG_DEFAULT_GATEWAYIP:
                        if (DefaultGatewayIP != 0)
                        {
                            AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                            oData = DefaultGatewayIP;
                            bStatus = true;
                        }
                        break;
                    case eGatewayConfigurationAttributes.ESGIP_CONFIG_SUBNET_MASK:
                        if (SubnetMaskIP != 0)
                        {
                            AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                            oData = SubnetMaskIP;
                            bStatus = true;
                        }
                        break;
                    case eGatewayConfigurationAttributes.ESGIP_CONFIG_GATEWAY_ID:
                        AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                        oData = CfgGatewayID;
                        bStatus = true;
                       
                        break;
                    case eGatewayConfigurationAttributes.ESGIP_CONFIG_ZB_CH_MASK:
                        AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                        oData = ZigbeeChannelMask;
                        bStatus = true;
                        break;
                    case eGatewayConfigurationAttributes.ESGIP_CONFIG_MODE_USB:
                        AType = eAttributeTypes.ZCL_BOOLEAN_ATTRIBUTE_TYPE;
                        oData = CommModeIP;
                            bStatus = true;
                            bStatus = true;
                        break;
                    case eGatewayConfigurationAttributes.ESGIP_CONFIG_GATEWAY_IP:
                        AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                        oData = GatewayIP;
                            bStatus = true;
                        break;
                    case eGatewayConfigurationAttributes.ESGIP_CONFIG_SERVER_IP:
                        AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;                        
                        oData = ServerIP;
                        bStatus = true;
                        break;
                    case eGatewayConfigurationAttributes.ESGIP_CONFIG_SERVER_NAME:
                        AType = eAttributeTypes.ZCL_CHAR_STRING_ATTRIBUTE_TYPE;
                        oData = System.Text.Encoding.UTF8.GetBytes(ServerName);
                        bStatus = true;
                        break;
                    case eGatewayConfigurationAttributes.ESGIP_CONFIG_SERVER_PORT:
                        AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                        oData = ServerPort;
                            bStatus = true;
                        break;
                    case eGatewayConfigurationAttributes.ESGIP_CONFIG_STATUS_REPORT:
                        AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE;
                        oData = StatusReportInterval;
                            bStatus = true;
                        break;
                    case eGatewayConfigurationAttributes.ESGIP_CONFIG_RSSI_REPORT:
                        AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE;
                        oData = RSSIReportInterval;
                            bStatus = true;
                        break;
                }
            }
            catch (Exception e)
            {
                bStatus = false;
                throw new Exception("XDHSP_GatewayConfiguration:MapToAttributs failed: ", e);
            }

            return bStatus;
        }
        #endregion Serialization

        /// <summary>
        /// Used to return Message sets description.
        /// </summary>
        protected override System.Array ClassAttributeEnumType()
        {
            eGatewayConfigurationAttributes attributes = eGatewayConfigurationAttributes.ESGIP_CONFIG_GATEWAY_ID;
            return Enum.GetValues(attributes.GetType());
        }
    }
}
