/*
 * Holds a gateway's network, timing, retry and credential settings and converts them to and from
 * numbered attribute records and JSON. MapFromAttributs takes one attribute ID with its raw bytes,
 * decodes the bytes through uDHSP.DeSerialize using the size and type of the matching property,
 * and stores the result. MapToAttributs goes the other way, returning the property value with its
 * attribute type and adding a checksum to the certificate and key blobs. The constructor runs Init
 * after the base constructor, and Init sets the time base epoch from the wireless technology. The
 * two mapping methods accept different sets of IDs, and only members marked DataMember take part
 * in JSON.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Runtime.InteropServices;
using System.Linq;
using System.Text;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
	/// <summary>
	/// Because the class has a DataContract, only members marked DataMember reach JSON;
	/// LocalDomainName, GatewayMode and TimeBaseEpoch have none and are left out in both
	/// directions.
	/// </summary>
	[Serializable]
	[DataContract(Name = "uDHSP_GatewayConfiguration")]
	public class uDHSP_GatewayConfiguration : uDHSP
	{
		#region Enums

		public enum eGatewayConfigurationAction
		{
			Configure,
			Update
		}

		/// <summary>
		/// The numeric values are the attribute IDs compared against the UInt16 ID in both mapping
		/// switches, so changing one changes what is matched on the wire; ClassAttributeEnumType
		/// returns all 26 of them, 0x100 to 0x119.
		/// </summary>
		public enum eGatewayConfigurationAttributes
		{
			// DHSP Gateway Configuration   0x100-0x119
			ESGIP_CONFIG_SERVER_NAME = 0x100,
			ESGIP_CONFIG_SERVER_STATIC_IP = 0x101,
			ESGIP_CONFIG_SERVER_PORT = 0x102,
			ESGIP_CONFIG_DEVICE_STATIC_IP = 0x103,
			ESGIP_CONFIG_DEFAULT_GATEWAY_IP = 0x104,
			ESGIP_CONFIG_SUBNET_MASK = 0x105,
			ESGIP_CONFIG_LOCAL_DNS_IP = 0x106,
			ESGIP_CONFIG_MESSAGE_ACK_TIMEOUT = 0x107,
			ESGIP_CONFIG_MESSAGE_RETRY = 0x108,
			ESGIP_CONFIG_LOCAL_DOMAIN_NAME = 0x109,
			ESGIP_CONFIG_CHANNEL_MASK = 0x10A,
			ESGIP_CONFIG_EXTENDED_PANID = 0x10B,
			ESGIP_CONFIG_GATEWAY_MODE = 0x10C,
			ESGIP_CONFIG_STATUS_REPORT_INTERVAL = 0x10D,
			ESGIP_CONFIG_LINK_STATUS_INTERVAL = 0x10E,
			ESGIP_CONFIG_TIME_BASE_EPOCH = 0x10F,
			ESGIP_CONFIG_RECONNECT_SHORT = 0x110,
			ESGIP_CONFIG_RECONNECT_ATTEMPTS = 0x111,
			ESGIP_CONFIG_RECONNECT_LONG = 0x112,
			ESGIP_CONFIG_RECONNECT_DELTA = 0x113,
			ESGIP_CONFIG_GATEWAY_ID = 0x114,
			ESGIP_CONFIG_ZIGBEE_KEY_ROTATE = 0x115,
			ESGIP_CONFIG_TLS_OPTIONS = 0x116,
			ESGIP_CONFIG_CA_CERT = 0x117,
			ESGIP_CONFIG_CLIENT_CERT = 0x118,
			ESGIP_CONFIG_CLIENT_KEY = 0x119,
		}

		#endregion Enums

		#region Properties
		/// <summary>
		/// Keeps this default until the setter or an ESGIP_CONFIG_SERVER_NAME record replaces it;
		/// MapToAttributs has no case for it, so it is read in but never written out.
		/// </summary>
		private string m_ServerName = "EplexServer";  // string16
        [DataMember(Name = "ServerName")]
        public string ServerName { get { return m_ServerName; } set { m_ServerName = value; } }

        /// <summary>
        /// Each address field holds the whole address in one UInt32; MapFromAttributs decodes it
        /// from Marshal.SizeOf of a UInt32, which is 4 bytes, and MapToAttributs sends it as
        /// INT32U.
        /// </summary>
        private UInt32 m_ServerStaticIP = 0;  // oct4
        [DataMember(Name = "ServerStaticIP")]
        public UInt32 ServerStaticIP { get { return m_ServerStaticIP; } set { m_ServerStaticIP = value; } }
		
		private UInt32 m_ServerPort = 28002;  // uint32
        [DataMember(Name = "ServerPort")]
        public UInt32 ServerPort { get { return m_ServerPort; } set { m_ServerPort = value; } }
		
		private UInt32 m_DeviceStaticIP = 0;  // oct4
        [DataMember(Name = "DeviceStaticIP")]
        public UInt32 DeviceStaticIP { get { return m_DeviceStaticIP; } set { m_DeviceStaticIP = value; } }

        private UInt32 m_DefaultGatewayIP = 0; // oct4
        [DataMember(Name = "DefaultGatewayIP")]
        public UInt32 DefaultGatewayIP { get { return m_DefaultGatewayIP; } set { m_DefaultGatewayIP = value; } }

        private UInt32 m_SubNetMask = 0; //oct4
        [DataMember(Name = "SubNetMask")]
        public UInt32 SubNetMask { get { return m_SubNetMask; } set { m_SubNetMask = value; } }

        private UInt32 m_LocalDNSIP = 0;   // oct4
        [DataMember(Name = "LocalDNSIP")]
        public UInt32 LocalDNSIP { get { return m_LocalDNSIP; } set { m_LocalDNSIP = value; } }

        private byte m_MessageAckTimeout = 30;      // inst8 seconds
        [DataMember(Name = "MessageAckTimeout")]
        public byte MessageAckTimeout { get { return m_MessageAckTimeout; } set { m_MessageAckTimeout = value; } }

        private byte m_MessageRetry = 3;      //uint8
        [DataMember(Name = "MessageRetry")]
        public byte MessageRetry { get { return m_MessageRetry; } set { m_MessageRetry = value; } }

        /// <summary>
        /// Null until set, has no DataMember, and is only filled from a UTF-8 record;
        /// MapToAttributs has no case for it.
        /// </summary>
        private string m_LocalDomainName;     // string16	
        public string LocalDomainName { get { return m_LocalDomainName; } set { m_LocalDomainName = value; } }

        private UInt32 m_ChannelMask = 0x03FFF800;   // uint32
        [DataMember(Name = "ChannelMask")]
        public UInt32 ChannelMask { get { return m_ChannelMask; } set { m_ChannelMask = value; } }

        /// <summary>
        /// Null until set; MapFromAttributs stores the incoming array itself with no length check,
        /// and MapToAttributs hands out this same reference, so changes a caller makes to either
        /// array show up here.
        /// </summary>
        private byte[] m_ExtendedPANID;
        [DataMember(Name = "ExtendedPANID")]
		public byte[] ExtendedPANID   // octets
		{
			get { return m_ExtendedPANID; }
			set { m_ExtendedPANID = value; }
		}

        /// <summary>
        /// Sent as an ENUM8 attribute but, lacking a DataMember, not carried in JSON.
        /// </summary>
        private byte m_GatewayMode = 1;      //enumerator8
        public byte GatewayMode { get { return m_GatewayMode; } set { m_GatewayMode = value; } }

        private byte m_StatusReportInterval = 60;      //uint8 - 60 seconds
        [DataMember(Name = "StatusReportInterval")]
        public byte StatusReportInterval { get { return m_StatusReportInterval; } set { m_StatusReportInterval = value; } }

        private byte m_LinkStatusInterval = 15;      //uint8 - 15 seconds
        [DataMember(Name = "LinkStatusInterval")]
        public byte LinkStatusInterval { get { return m_LinkStatusInterval; } set { m_LinkStatusInterval = value; } }

		/// <summary>
		/// Stores the raw count, while the public property works in DateTime through the DHSP
		/// conversions; Init replaces this initializer with a value chosen by the wireless
		/// technology.
		/// </summary>
		private UInt32 m_TimeBaseEpoch = 946684800;  // uint32
		public DateTime TimeBaseEpoch
        {
            get
            {
                try
                {
                    // Converts on every read, so the DateTime is never cached; an exception from
                    // the conversion reaches the caller.
                    return DHSP.ConvertToDateTime(m_TimeBaseEpoch);
                }
                catch (Exception exception)
                {
                    throw exception;
                }
            }
            set
            {
                // Only the converted UInt32 is kept, and MapToAttributs converts the getter's
                // DateTime back again, so what goes out is whatever survives both conversions.
                m_TimeBaseEpoch = DHSP.ConvertDateTimeToZCL(value);
            }
        }

        /// <summary>
        /// The reconnect settings are UInt16, decoded from 2 bytes each and sent as INT16U.
        /// </summary>
        private UInt16 m_ReconnectShort = 10;   //uint16 seconds
        [DataMember(Name = "ReconnectShort")]
        public UInt16 ReconnectShort { get { return m_ReconnectShort; } set { m_ReconnectShort = value; } }

        private UInt16 m_ReconnectAttempts = 20;   //uint16
        [DataMember(Name = "ReconnectAttempts")]
        public UInt16 ReconnectAttempts { get { return m_ReconnectAttempts; } set { m_ReconnectAttempts = value; } }

        private UInt16 m_ReconnectLong = 300;  //uint16 seconds
        [DataMember(Name = "ReconnectLong")]
        public UInt16 ReconnectLong { get { return m_ReconnectLong; } set { m_ReconnectLong = value; } }

        private UInt16 m_ReconnectDelta = 30;   //uint16 seconds
        [DataMember(Name = "ReconnectDelta")]
        public UInt16 ReconnectDelta { get { return m_ReconnectDelta; } set { m_ReconnectDelta = value; } }

        private byte m_ZigBeeKeyRotate = 5;   //uint8 - 5 minutes
        [DataMember(Name = "ZigBeeKeyRotate")]
        public byte ZigBeeKeyRotate { get { return m_ZigBeeKeyRotate; } set { m_ZigBeeKeyRotate = value; } }

        /// <summary>
        /// Defaults to 0 and is only ever written out, as INT8U; ESGIP_CONFIG_TLS_OPTIONS has no
        /// read case.
        /// </summary>
        private byte m_TLSOption;        //enumerator8
        [DataMember(Name = "TLSOption")]
        public byte TLSOption
		{
			get { return m_TLSOption; }
			set { m_TLSOption = value; }
		}

		/// <summary>
		/// Defaults to an empty array so MapToAttributs can take Length; when empty, the outgoing
		/// payload is the checksum alone. A null assigned through the setter makes MapToAttributs
		/// throw, wrapped in its own exception.
		/// </summary>
		private byte[] m_CACert = new byte[] { };
		[DataMember(Name = "CACert")] 
		public byte[] CACert
		{
			get { return m_CACert; }
			set { m_CACert = value; }
		} // sequence of octets.

		private byte[] m_ClientCert = new byte[] { };
		[DataMember(Name = "ClientCert")] 
		public byte[] ClientCert
		{
			get { return m_ClientCert; }
			set { m_ClientCert = value; }
		} // sequence of octets.

		private byte[] m_ClientKey = new byte[] { };
		[DataMember(Name = "ClientKey")] 
		public byte[] ClientKey
		{
			get { return m_ClientKey; }
			set { m_ClientKey = value; }
		} // sequence of octets.

		#endregion // Properties

		#region Constructors

		/// <summary>
		/// The base constructor runs first, then Init, so the epoch ends up matching eWTech
		/// whatever state the base leaves.
		/// </summary>
		public uDHSP_GatewayConfiguration(eMultiSegmentMessageClass eMessageID, eWirelessTechnology eWTech) : base(eMessageID, eWTech)
		{
			Init(eWTech);
		}

		/// <summary>
		/// Calls base.Init before choosing the epoch; any other technology value takes the else
		/// branch, which matches the field initializer.
		/// </summary>
		protected override void Init(eWirelessTechnology eWTech)
		{
			// if initing to saflok, we need to make sure the BaseTimeEpoch is set properly
			base.Init(eWTech);
			if (eWTech == eWirelessTechnology.Saflok)
			{
				m_TimeBaseEpoch = 315532800;
			}
			else
			{
				m_TimeBaseEpoch = 946684800;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Serializes the runtime type with DataContractJsonSerializer into a MemoryStream and
		/// reads the bytes back as UTF-8, which is the encoding WriteObject uses for a stream.
		/// </summary>
		public string JsonSerialization()
		{
			string json = string.Empty;
			try
			{
				using (var stream = new MemoryStream())
				{
					// GetType rather than typeof means a subclass instance is written with its own
					// contract.
					var serializer = new DataContractJsonSerializer(this.GetType());
					serializer.WriteObject(stream, this);
					json = Encoding.UTF8.GetString(stream.ToArray());
				}
			}
			catch (Exception e)
			{
				// Any serializer failure is rethrown as a plain Exception with the original as
				// InnerException, so callers never get a partial string.
				throw new Exception("uDHSP_GatewayConfiguration:JsonSerialization failed: ", e);
			}

			return json;
		}

		/// <summary>
		/// DataContractJsonSerializer builds the object without running constructors or field
		/// initializers, so Init is not called and members absent from the JSON keep type defaults:
		/// m_TimeBaseEpoch is 0, GatewayMode is 0 rather than 1, and the certificate arrays are
		/// null unless present.
		/// </summary>
		public static uDHSP_GatewayConfiguration JsonDeserialization(string jsonString)
		{
			uDHSP_GatewayConfiguration dhsp = null;

			try
			{
				// The buffer is sized by GetByteCount so the following GetBytes fills it exactly;
				// a null jsonString throws here and is wrapped below.
				byte[] buffer = new byte[Encoding.UTF8.GetByteCount(jsonString)];
				Encoding.UTF8.GetBytes(jsonString, 0, jsonString.Length, buffer, 0);
				using (var stream = new MemoryStream(buffer))
				{
					// The target type is fixed, so JSON written by a subclass is read back as this
					// class, and a document that does not fit this contract throws inside
					// ReadObject.
					dhsp = (uDHSP_GatewayConfiguration)(new DataContractJsonSerializer(typeof(uDHSP_GatewayConfiguration))).ReadObject(stream);
				}
			}
			catch (Exception e)
			{
				throw new Exception("uDHSP_GatewayConfiguration:JsonDeserialization failed: ", e);
			}

			return dhsp;
		}
		#endregion Methods

		#region MessageClassItemCTCredentials
		/// <summary>
		/// Fixed at 1 for this message class; the base class decides what the count is used for.
		/// </summary>
		protected override int GetMessageItemCT()
		{
			return 1;
		}


		#endregion Message Specific Methods

		#region ClassCTClusterSpecificMethods

		/// <summary>
		/// Decodes one attribute record into its property and returns true when the ID has a case;
		/// unknown IDs return false, and decoding failures throw instead of returning false.
		/// </summary>
		protected override bool MapFromAttributs(UInt16 ID, object oData, UInt16 iIndex)
		{
			bool bRet = true;
			try
			{
				// check for serial number attribute
				if (0xF000 == ID) // Get transaction ID from data message
				{
					// The transaction ID record is decoded with TransactionID's own size and type;
					// since 0xF000 matches no case in the switch, the method still returns false
					// after storing it.
					var pData = oData as byte[];
					object result = TransactionID;
	
					// Seeding result with the current value gives DeSerialize a boxed value of the
					// right type, and Marshal.SizeOf on that boxed value gives the byte count;
					// every numeric case below follows the same pattern.
					uDHSP.DeSerialize(ref pData, Marshal.SizeOf(TransactionID), TransactionID.GetType(), ref result);
					TransactionID = Convert.ToUInt32(result);
				}

				switch (ID)
				{
					case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_SERVER_NAME:
					{
						// The direct cast throws InvalidCastException when oData is not a byte[];
						// every byte is decoded as UTF-8, so trailing zero bytes stay in the
						// string as '\0' characters.
						var pdata = (byte[])oData;
						ServerName = Encoding.UTF8.GetString(pdata);
						break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_SERVER_STATIC_IP:
					{
						// For example, a UInt32 seed makes Marshal.SizeOf return 4, so four bytes
						// are decoded and Convert.ToUInt32 unboxes the result into the property.
						var pData = oData as byte[];
						object result = ServerStaticIP;
						uDHSP.DeSerialize(ref pData, Marshal.SizeOf(ServerStaticIP), ServerStaticIP.GetType(), ref result);
						ServerStaticIP = Convert.ToUInt32(result);
				        break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_SERVER_PORT:
					{
						var pData = oData as byte[];
						object result = ServerPort;
						uDHSP.DeSerialize(ref pData, Marshal.SizeOf(ServerPort), ServerPort.GetType(), ref result);
						ServerPort = Convert.ToUInt32(result);
				        break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_DEVICE_STATIC_IP:
					{
						var pData = oData as byte[];
						object result = DeviceStaticIP;
						uDHSP.DeSerialize(ref pData, Marshal.SizeOf(DeviceStaticIP), DeviceStaticIP.GetType(), ref result);
						DeviceStaticIP = Convert.ToUInt32(result);
				        break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_DEFAULT_GATEWAY_IP:
					{
						var pData = oData as byte[];
						object result = DefaultGatewayIP;

						uDHSP.DeSerialize(ref pData, Marshal.SizeOf(DefaultGatewayIP), DefaultGatewayIP.GetType(), ref result);
						DefaultGatewayIP = Convert.ToUInt32(result);
				        break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_SUBNET_MASK:
					{
						var pData = oData as byte[];
						object result = SubNetMask;

						uDHSP.DeSerialize(ref pData, Marshal.SizeOf(SubNetMask), SubNetMask.GetType(), ref result);
						SubNetMask = Convert.ToUInt32(result);
				        break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_LOCAL_DNS_IP:
					{
						var pData = oData as byte[];
						object result = LocalDNSIP;

						uDHSP.DeSerialize(ref pData, Marshal.SizeOf(LocalDNSIP), LocalDNSIP.GetType(), ref result);
						LocalDNSIP = Convert.ToUInt32(result);
				        break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_MESSAGE_ACK_TIMEOUT:
					{
						var pData = oData as byte[];
						object result = MessageAckTimeout;
						
						// A byte seed gives a size of 1, so only the first byte is decoded;
						// Convert.ToByte cannot overflow here because result is already a byte.
						uDHSP.DeSerialize(ref pData, Marshal.SizeOf(MessageAckTimeout), MessageAckTimeout.GetType(), ref result);
						MessageAckTimeout = Convert.ToByte(result);
				        break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_MESSAGE_RETRY:
					{
						var pData = oData as byte[];
						object result = MessageRetry;
						
						uDHSP.DeSerialize(ref pData, Marshal.SizeOf(MessageRetry), MessageRetry.GetType(), ref result);
						MessageRetry = Convert.ToByte(result);
				        break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_LOCAL_DOMAIN_NAME:
					{
						var pdata = (byte[])oData;
						LocalDomainName = Encoding.UTF8.GetString(pdata);
						break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_CHANNEL_MASK:
					{
						var pData = oData as byte[];
						object result = ChannelMask;
						
						uDHSP.DeSerialize(ref pData, Marshal.SizeOf(ChannelMask), ChannelMask.GetType(), ref result);
						ChannelMask = Convert.ToUInt32(result);
				        break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_EXTENDED_PANID:
					{
						// The array assigned here is replaced at once by the incoming one, so the
						// stored length is whatever the record carried.
						ExtendedPANID = new byte[8];
						ExtendedPANID = (byte[])oData;
						break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_GATEWAY_MODE:
					{
						var pData = oData as byte[];
						object result = GatewayMode;
						
						uDHSP.DeSerialize(ref pData, Marshal.SizeOf(GatewayMode), GatewayMode.GetType(), ref result);
						GatewayMode = Convert.ToByte(result);
				        break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_STATUS_REPORT_INTERVAL:
					{
						var pData = oData as byte[];
						object result = StatusReportInterval;
							
						uDHSP.DeSerialize(ref pData, Marshal.SizeOf(StatusReportInterval), StatusReportInterval.GetType(), ref result);
						StatusReportInterval = Convert.ToByte(result);
						break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_LINK_STATUS_INTERVAL:
					{
						var pData = oData as byte[];
						object result = LinkStatusInterval;
							
						uDHSP.DeSerialize(ref pData, Marshal.SizeOf(LinkStatusInterval), LinkStatusInterval.GetType(), ref result);
						LinkStatusInterval = Convert.ToByte(result);
				       break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_TIME_BASE_EPOCH:
					{
						var pData = oData as byte[];
						// The epoch is decoded as a UInt32, turned into a DateTime, and the
						// property setter turns it back into the stored count.
						UInt32 timestamp = 0;
						object result = timestamp;
					
						uDHSP.DeSerialize(ref pData, Marshal.SizeOf(timestamp), timestamp.GetType(), ref result);
						timestamp = Convert.ToUInt32(result);
						// Here convert to a valid date time
						TimeBaseEpoch = DHSP.ConvertToDateTime(timestamp);
						break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_RECONNECT_SHORT:
					{
						var pData = oData as byte[];
						object result = ReconnectShort;

						// UInt16 properties make Marshal.SizeOf return 2, so two bytes are
						// decoded.
						uDHSP.DeSerialize(ref pData, Marshal.SizeOf(ReconnectShort), ReconnectShort.GetType(), ref result);
						ReconnectShort = Convert.ToUInt16(result);
						break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_RECONNECT_ATTEMPTS:
					{
						var pData = oData as byte[];
						object result = ReconnectAttempts;
					
						uDHSP.DeSerialize(ref pData, Marshal.SizeOf(ReconnectAttempts), ReconnectAttempts.GetType(), ref result);
						ReconnectAttempts = Convert.ToUInt16(result);
						break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_RECONNECT_LONG:
					{
						var pData = oData as byte[];
						object result = ReconnectLong;

						uDHSP.DeSerialize(ref pData, Marshal.SizeOf(ReconnectLong), ReconnectLong.GetType(), ref result);
						ReconnectLong = Convert.ToUInt16(result);
						break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_RECONNECT_DELTA:
					{
						var pData = oData as byte[];
						object result = ReconnectDelta;
						
						uDHSP.DeSerialize(ref pData, Marshal.SizeOf(ReconnectDelta), ReconnectDelta.GetType(), ref result);
						ReconnectDelta = Convert.ToUInt16(result);
						break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_GATEWAY_ID:
					{
						var pData = oData as byte[];
						// GatewayID is decoded with its own size and type, then stored through
						// Convert.ToUInt16, which throws OverflowException if the decoded value
						// exceeds 65535.
						object result = GatewayID;
					
						uDHSP.DeSerialize(ref pData, Marshal.SizeOf(GatewayID), GatewayID.GetType(), ref result);
						GatewayID = Convert.ToUInt16(result);
						break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_ZIGBEE_KEY_ROTATE:
					{
						var pData = oData as byte[];
						object result = ZigBeeKeyRotate;
						
						uDHSP.DeSerialize(ref pData, Marshal.SizeOf(ZigBeeKeyRotate), ZigBeeKeyRotate.GetType(), ref result);
						ZigBeeKeyRotate = Convert.ToByte(result);
						break;
					}
				
				// IDs with no case here, including TLS options, the certificates, the client key
				// and 0xF000, return false.
				default:
					bRet = false;
					break;
				}
			}
			catch (Exception exception)
			{
				bRet = false;
				// Any exception from a decode or a cast is wrapped with the original as
				// InnerException, so the caller sees a throw, not false.
				throw new Exception("DHSP_GatewayConfiguration:MapFromAttributs failed: ", exception);
			}
			return bRet;
		}

		/// <summary>
		/// Fills oData with the value for one attribute ID and AType with its wire type, returning
		/// false for IDs without a case; oData and AType are left untouched in that case.
		/// </summary>
		protected override bool MapToAttributs(UInt16 ID, ref object oData, ref eAttributeTypes AType, UInt16 iIndex)
		{
			bool bRet = true;
			try
			{
				switch (ID)
				{
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_SERVER_STATIC_IP:
					{
						// The address fields go out as INT32U, matching the four bytes
						// MapFromAttributs reads for them.
						oData = ServerStaticIP;
						AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
				        break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_SERVER_PORT:
					{
						oData = ServerPort;
						AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
				        break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_DEVICE_STATIC_IP:
					{
						oData = DeviceStaticIP;
						AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
				        break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_DEFAULT_GATEWAY_IP:
					{
						oData = DefaultGatewayIP;
						AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
				        break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_SUBNET_MASK:
					{
						oData = SubNetMask;
						AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
				        break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_LOCAL_DNS_IP:
					{
						oData = LocalDNSIP;
						AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
				        break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_MESSAGE_ACK_TIMEOUT:
					{
						oData = MessageAckTimeout;
						AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE;
				        break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_MESSAGE_RETRY:
					{
						oData = MessageRetry;
						AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE;
				        break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_CHANNEL_MASK:
					{
						oData = ChannelMask;
						AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
				        break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_EXTENDED_PANID:
					{
						// Hands out the stored array itself, which is null until something sets
						// it.
						oData = ExtendedPANID;
						AType = eAttributeTypes.ZCL_OCTET_STRING_ATTRIBUTE_TYPE;
						break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_GATEWAY_MODE:
					{
						oData = GatewayMode;
						AType = eAttributeTypes.ZCL_ENUM8_ATTRIBUTE_TYPE;
				        break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_STATUS_REPORT_INTERVAL:
					{
						oData = StatusReportInterval;
						AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE;
						break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_LINK_STATUS_INTERVAL:
					{
						oData = LinkStatusInterval;
						AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE;
				       break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_TIME_BASE_EPOCH:
					{
						// Here convert to datetime into timestamp
						oData = DHSP.ConvertDateTimeToZCL(TimeBaseEpoch);
						AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
						break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_RECONNECT_SHORT:
					{
						oData = ReconnectShort;
						AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
						break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_RECONNECT_ATTEMPTS:
					{
						oData = ReconnectAttempts;
						AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
						break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_RECONNECT_LONG:
					{
						oData = ReconnectLong;
						AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
						break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_RECONNECT_DELTA:
					{
						oData = ReconnectDelta;
						AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
						break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_GATEWAY_ID:
					{
						oData = GatewayID;
						AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
						break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_ZIGBEE_KEY_ROTATE:
					{
						oData = ZigBeeKeyRotate;
						AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE;
						break;
					}
				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_TLS_OPTIONS:
					{
						oData = TLSOption;
						AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE;
						break;
					}

				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_CA_CERT:
					{
						// The CRC is computed over the whole certificate with a seed of 0, turned
						// into bytes by BitConverter in host byte order, and appended after the
						// certificate; a 100-byte certificate with a four-byte checksum gives a
						// 104-byte payload with the checksum at offset 100.
						var crc = BitConverter.GetBytes(CRCFirmware32.computeCRC32(0, ref m_CACert));
						var certWithCrc = new byte[m_CACert.Length + crc.Length];
						Buffer.BlockCopy(m_CACert, 0, certWithCrc, 0, m_CACert.Length);
						Buffer.BlockCopy(crc, 0, certWithCrc, m_CACert.Length, crc.Length);
						oData = certWithCrc;
						AType = eAttributeTypes.EPLEX_CUSTOM_BLOB_ATTRIBUTE_TYPE;
						break;
					}

				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_CLIENT_CERT:
					{
						// Same layout as the CA certificate: client certificate bytes first, then
						// the checksum of those bytes.
						var crc = BitConverter.GetBytes(CRCFirmware32.computeCRC32(0, ref m_ClientCert));
						var certWithCrc = new byte[m_ClientCert.Length + crc.Length];
						Buffer.BlockCopy(m_ClientCert, 0, certWithCrc, 0, m_ClientCert.Length);
						Buffer.BlockCopy(crc, 0, certWithCrc, m_ClientCert.Length, crc.Length);
						oData = certWithCrc;
						AType = eAttributeTypes.EPLEX_CUSTOM_BLOB_ATTRIBUTE_TYPE;
						break;
					}

				case (UInt16)eGatewayConfigurationAttributes.ESGIP_CONFIG_CLIENT_KEY:
					{
						// The client key gets the same payload layout, with its checksum appended
						// after the key bytes.
						var crc = BitConverter.GetBytes(CRCFirmware32.computeCRC32(0, ref m_ClientKey));
						var keyWithCrc = new byte[m_ClientKey.Length + crc.Length];
						Buffer.BlockCopy(m_ClientKey, 0, keyWithCrc, 0, m_ClientKey.Length);
						Buffer.BlockCopy(crc, 0, keyWithCrc, m_ClientKey.Length, crc.Length);
						oData = keyWithCrc;
						AType = eAttributeTypes.EPLEX_CUSTOM_BLOB_ATTRIBUTE_TYPE;
						break;
					}

				// ServerName, LocalDomainName and any ID outside the enum land here and return
				// false.
				default:
					bRet = false;
					break;
				}
			}
			catch (Exception exception)
			{
				bRet = false;
				// Failures such as a null certificate array are wrapped with the original as
				// InnerException, so a failed mapping throws rather than returning false.
				throw new Exception("DHSP_GatewayConfiguration:MapToAttributs failed: ", exception);
			}
			return bRet;
		}

		/// <summary>
		/// Returns every value of eGatewayConfigurationAttributes, including IDs that one or both
		/// mapping methods reject with false.
		/// </summary>
		protected override Array ClassAttributeEnumType()
		{
			// Any member would do here; the value is only used to reach the enum type.
			var enumGW = eGatewayConfigurationAttributes.ESGIP_CONFIG_GATEWAY_ID;
			return Enum.GetValues(enumGW.GetType());
		}

        #endregion
    }
}
