/*
 * Converts a multi-segment command or message to and from JSON text with
 * DataContractJsonSerializer. Deserialize reads a UTF-8 JSON string into a Command, and Serialize
 * writes the current object back out. The class is a flat set of optional members, one group per
 * message kind, and the code that builds or reads a Command decides which members a given message
 * fills. Almost every member sets EmitDefaultValue to false, so a member holding its type's
 * default (0, false, null, DateTime.MinValue) is left out of the output, and a member missing from
 * the input reads back as that default.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Collections.Generic;
using EVVETIA.Wireless.BLayer.WirelessTools;

namespace Multi_Segment_Gateway_Commmands
{
    /// <summary>
    /// A multi-segment command / message as JSON: the data members of the uDHSP message it stands for
    /// </summary>
    [DataContract(Name = "Command")]
    public class Command : MessageHeader
    {
        /// <summary>
        /// This is the one member declared here without EmitDefaultValue set to false, so its key
        /// is written even when it is null. The MessageID contract decides its JSON shape.
        /// </summary>
        [DataMember(Name = "Message_ID")]
        public MessageID Message_ID { get; set; }

        // Audit records of a lock status (uDHSP_LockStatus.AssembleAudit)
        [DataMember(Name = "Audit", EmitDefaultValue = false)]
        public string Audit { get; set; }

        // header (DHSP / uDHSP): the members of MessageHeader, and
        [DataMember(Name = "MessageExpiry", EmitDefaultValue = false)]
        public ushort MessageExpiry { get; set; }
        /// <summary>
        /// A sequence of 0 is not written. A reader therefore gets 0 both for an explicit 0 and for
        /// a missing key.
        /// </summary>
        [DataMember(Name = "MessageSequence", EmitDefaultValue = false)]
        public uint MessageSequence { get; set; }

        // commands to a gateway: GatewayControl
        [DataMember(Name = "GatewayControlType", EmitDefaultValue = false)]
        public GatewayControlTypes GatewayControlType { get; set; }
        [DataMember(Name = "ResetToken", EmitDefaultValue = false)]
        public uint ResetToken { get; set; }
        [DataMember(Name = "SetGatewayClock", EmitDefaultValue = false)]
        public uint SetGatewayClock { get; set; }
        [DataMember(Name = "UTCOffset", EmitDefaultValue = false)]
        public uint UTCOffset { get; set; }
        /// <summary>
        /// A JSON number outside 0..65535 cannot be stored in this ushort and makes ReadObject
        /// fail.
        /// </summary>
        [DataMember(Name = "DSTYear", EmitDefaultValue = false)]
        public ushort DSTYear { get; set; }
        [DataMember(Name = "DSTStartTime", EmitDefaultValue = false)]
        public uint DSTStartTime { get; set; }
        [DataMember(Name = "DSTEndTime", EmitDefaultValue = false)]
        public uint DSTEndTime { get; set; }
        /// <summary>
        /// Only null is omitted. An empty string is not the default for string, so it is written as
        /// "".
        /// </summary>
        [DataMember(Name = "TimeZone", EmitDefaultValue = false)]
        public string TimeZone { get; set; }
        /// <summary>
        /// The JSON key is DTSOffset exactly as spelled, so other parties must use that same key.
        /// </summary>
        [DataMember(Name = "DTSOffset", EmitDefaultValue = false)]
        public ushort DTSOffset { get; set; }

        // ZigBeeNetworkControl
        [DataMember(Name = "ZigBeeNetworkControlType", EmitDefaultValue = false)]
        public uDHSP_ZigBeeNetworkControl.eControlTypeMasks ZigBeeNetworkControlType { get; set; }
        [DataMember(Name = "JoinOnDuration", EmitDefaultValue = false)]
        public byte JoinOnDuration { get; set; }
        [DataMember(Name = "DeviceNodeID", EmitDefaultValue = false)]
        public ushort DeviceNodeID { get; set; }
        /// <summary>
        /// The JSON key is ZigBeeChannel, but the property is named ZigbeeChannel. Code uses the
        /// property name, while JSON text uses the key.
        /// </summary>
        [DataMember(Name = "ZigBeeChannel", EmitDefaultValue = false)]
        public byte ZigbeeChannel { get; set; }

        // LockControl, LockRequest
        [DataMember(Name = "LockControlType", EmitDefaultValue = false)]
        public LockControlTypes LockControlType { get; set; }
        /// <summary>
        /// False is omitted, so this key appears in the output only when the value is true.
        /// </summary>
        [DataMember(Name = "ZACStatus", EmitDefaultValue = false)]
        public bool ZACStatus { get; set; }
        [DataMember(Name = "RequestAudit", EmitDefaultValue = false)]
        public ushort RequestAudit { get; set; }
        [DataMember(Name = "LockID", EmitDefaultValue = false)]
        public ushort LockID { get; set; }
        [DataMember(Name = "AuditControl", EmitDefaultValue = false)]
        public byte AuditControl { get; set; }
        [DataMember(Name = "RestartSeq", EmitDefaultValue = false)]
        public ushort RestartSeq { get; set; }
        /// <summary>
        /// Enums are written as their underlying numbers, not as names. The enum value that equals
        /// 0 is omitted like any other default.
        /// </summary>
        [DataMember(Name = "LockRequestType", EmitDefaultValue = false)]
        public uDHSP_LockRequest.RequestTypes LockRequestType { get; set; }

        // FirmwareUpdate (LockInformation: the lock to program), OTAMessage
        [DataMember(Name = "FirmwareUpdateAction", EmitDefaultValue = false)]
        public FirmwareUpdateActionTypes FirmwareUpdateAction { get; set; }
        /// <summary>
        /// The serializer writes a byte array as a JSON array of numbers, for example bytes 0x01
        /// 0xFF become [1,255]. Each byte takes up to four characters, so a large image grows
        /// several times in text. An empty array is written as [], because only null is omitted.
        /// </summary>
        [DataMember(Name = "FirmwareData", EmitDefaultValue = false)]
        public byte[] FirmwareData { get; set; }
        /// <summary>
        /// Written as a nested object by the LockSettings contract, and left out when null.
        /// </summary>
        [DataMember(Name = "LockInformation", EmitDefaultValue = false)]
        public LockSettings LockInformation { get; set; }
        [DataMember(Name = "ZigBeeMessage", EmitDefaultValue = false)]
        public byte[] ZigBeeMessage { get; set; }

        // GatewayConfiguration
        [DataMember(Name = "ServerName", EmitDefaultValue = false)]
        public string ServerName { get; set; }
        [DataMember(Name = "ServerStaticIP", EmitDefaultValue = false)]
        public uint ServerStaticIP { get; set; }
        [DataMember(Name = "ServerPort", EmitDefaultValue = false)]
        public uint ServerPort { get; set; }
        [DataMember(Name = "DeviceStaticIP", EmitDefaultValue = false)]
        public uint DeviceStaticIP { get; set; }
        [DataMember(Name = "DefaultGatewayIP", EmitDefaultValue = false)]
        public uint DefaultGatewayIP { get; set; }
        [DataMember(Name = "SubNetMask", EmitDefaultValue = false)]
        public uint SubNetMask { get; set; }
        [DataMember(Name = "LocalDNSIP", EmitDefaultValue = false)]
        public uint LocalDNSIP { get; set; }
        [DataMember(Name = "ChannelMask", EmitDefaultValue = false)]
        public uint ChannelMask { get; set; }
        [DataMember(Name = "ExtendedPANID", EmitDefaultValue = false)]
        public byte[] ExtendedPANID { get; set; }
        [DataMember(Name = "TLSOption", EmitDefaultValue = false)]
        public byte TLSOption { get; set; }
        /// <summary>
        /// Certificates and keys follow the byte-array rule: a JSON number array, with [] for empty
        /// and the key absent for null.
        /// </summary>
        [DataMember(Name = "CACert", EmitDefaultValue = false)]
        public byte[] CACert { get; set; }
        [DataMember(Name = "ClientCert", EmitDefaultValue = false)]
        public byte[] ClientCert { get; set; }
        [DataMember(Name = "ClientKey", EmitDefaultValue = false)]
        public byte[] ClientKey { get; set; }

        // messages from a gateway: ChannelScanReport, DeviceStatus, GatewayEventLog, GatewayFirmwareStoreStatus, GatewayRequest
        [DataMember(Name = "RSSI", EmitDefaultValue = false)]
        public byte[] RSSI { get; set; }
        /// <summary>
        /// An offline state (false) is never written. A reader sees Online only when it is true and
        /// must treat a missing key as false.
        /// </summary>
        [DataMember(Name = "Online", EmitDefaultValue = false)]
        public bool Online { get; set; }
        [DataMember(Name = "EventLog", EmitDefaultValue = false)]
        public string EventLog { get; set; }
        /// <summary>
        /// Written as a JSON array of objects, each shaped by the FirmwareStoreInfo contract. An
        /// empty list gives [], and a null list omits the key.
        /// </summary>
        [DataMember(Name = "FirmwareStoreInfoList", EmitDefaultValue = false)]
        public List<uDHSP_GatewayFirmwareStoreStatus.FirmwareStoreInfo> FirmwareStoreInfoList { get; set; }
        [DataMember(Name = "GatewayRequest", EmitDefaultValue = false)]
        public byte GatewayRequest { get; set; }

        // GatewayStatus
        [DataMember(Name = "ZigBeeNodeID", EmitDefaultValue = false)]
        public ushort ZigBeeNodeID { get; set; }
        [DataMember(Name = "UpTime", EmitDefaultValue = false)]
        public uint UpTime { get; set; }
        [DataMember(Name = "LockCount", EmitDefaultValue = false)]
        public byte LockCount { get; set; }
        [DataMember(Name = "RouterCount", EmitDefaultValue = false)]
        public byte RouterCount { get; set; }
        [DataMember(Name = "ZigBeePANID", EmitDefaultValue = false)]
        public ushort ZigBeePANID { get; set; }
        [DataMember(Name = "ZigBeeXPANID", EmitDefaultValue = false)]
        public byte[] ZigBeeXPANID { get; set; }
        [DataMember(Name = "PermitJoinOn", EmitDefaultValue = false)]
        public bool PermitJoinOn { get; set; }
        [DataMember(Name = "DownloadReady", EmitDefaultValue = false)]
        public bool DownloadReady { get; set; }

        // GatewayIdentification
        [DataMember(Name = "ControllerType", EmitDefaultValue = false)]
        public byte ControllerType { get; set; }
        [DataMember(Name = "GatewayFWFamilyID", EmitDefaultValue = false)]
        public ushort GatewayFWFamilyID { get; set; }
        [DataMember(Name = "GatewayVersion", EmitDefaultValue = false)]
        public ushort GatewayVersion { get; set; }
        [DataMember(Name = "GatewayFirmwareID", EmitDefaultValue = false)]
        public ushort GatewayFirmwareID { get; set; }
        /// <summary>
        /// DateTime values use the serializer's "\/Date(milliseconds since 1970)\/" form, with an
        /// offset suffix for non-UTC kinds. DateTime.MinValue, the default, is omitted.
        /// </summary>
        [DataMember(Name = "GatewayBuildDate", EmitDefaultValue = false)]
        public DateTime GatewayBuildDate { get; set; }
        [DataMember(Name = "GatewayBootVersion", EmitDefaultValue = false)]
        public ushort GatewayBootVersion { get; set; }
        [DataMember(Name = "GatewayBootID", EmitDefaultValue = false)]
        public ushort GatewayBootID { get; set; }
        [DataMember(Name = "RFFWFamilyID", EmitDefaultValue = false)]
        public ushort RFFWFamilyID { get; set; }
        [DataMember(Name = "RFFirmwareVersion", EmitDefaultValue = false)]
        public ushort RFFirmwareVersion { get; set; }
        [DataMember(Name = "RFFirmwareID", EmitDefaultValue = false)]
        public ushort RFFirmwareID { get; set; }
        [DataMember(Name = "ZigBeeMAC", EmitDefaultValue = false)]
        public byte[] ZigBeeMAC { get; set; }
        [DataMember(Name = "NetConfig", EmitDefaultValue = false)]
        public byte NetConfig { get; set; }
        [DataMember(Name = "ServerIP", EmitDefaultValue = false)]
        public uint ServerIP { get; set; }
        [DataMember(Name = "DeviceIP", EmitDefaultValue = false)]
        public uint DeviceIP { get; set; }
        [DataMember(Name = "NetworkGatewayIP", EmitDefaultValue = false)]
        public uint NetworkGatewayIP { get; set; }
        [DataMember(Name = "DeviceNetMask", EmitDefaultValue = false)]
        public uint DeviceNetMask { get; set; }

        // OTAFileTransferStatus, TransactionStatus, ZigbeeNetworkTopology
        [DataMember(Name = "PercentDone", EmitDefaultValue = false)]
        public byte PercentDone { get; set; }
        /// <summary>
        /// Because enums go out as numbers, the error code whose value is 0 is never written. A
        /// missing ErrorCode therefore reads back as that code.
        /// </summary>
        [DataMember(Name = "ErrorCode", EmitDefaultValue = false)]
        public uDHSP_TransactionStatus.eErrorCode ErrorCode { get; set; }
        [DataMember(Name = "ErrorString", EmitDefaultValue = false)]
        public string ErrorString { get; set; }
        /// <summary>
        /// A list of nested topology objects, written with the same list rules as
        /// FirmwareStoreInfoList.
        /// </summary>
        [DataMember(Name = "TopologyInfoList", EmitDefaultValue = false)]
        public List<uDHSP_ZigbeeNetworkTopology.ControllerTopologyInfo> TopologyInfoList { get; set; }

        // LockIdentification, DeviceSecureFirmwareUpdateInformation
        [DataMember(Name = "LockInternalID", EmitDefaultValue = false)]
        public ushort LockInternalID { get; set; }
        [DataMember(Name = "ProductString", EmitDefaultValue = false)]
        public string ProductString { get; set; }
        [DataMember(Name = "LockFWVersion", EmitDefaultValue = false)]
        public uint LockFWVersion { get; set; }
        [DataMember(Name = "AVRVersion", EmitDefaultValue = false)]
        public ushort AVRVersion { get; set; }
        [DataMember(Name = "AVRBootVersion", EmitDefaultValue = false)]
        public ushort AVRBootVersion { get; set; }
        [DataMember(Name = "EmberVersion", EmitDefaultValue = false)]
        public ushort EmberVersion { get; set; }
        [DataMember(Name = "LockBootVersion", EmitDefaultValue = false)]
        public ushort LockBootVersion { get; set; }
        /// <summary>
        /// Follows the same DateTime form and MinValue omission as GatewayBuildDate.
        /// </summary>
        [DataMember(Name = "ConfigTimeStamp", EmitDefaultValue = false)]
        public DateTime ConfigTimeStamp { get; set; }
        [DataMember(Name = "LockZACID", EmitDefaultValue = false)]
        public uint LockZACID { get; set; }
        [DataMember(Name = "LockMainProductID", EmitDefaultValue = false)]
        public ushort LockMainProductID { get; set; }
        [DataMember(Name = "LockBootProductID", EmitDefaultValue = false)]
        public ushort LockBootProductID { get; set; }
        [DataMember(Name = "InternalDeviceID", EmitDefaultValue = false)]
        public ushort InternalDeviceID { get; set; }
        [DataMember(Name = "DeviceFirmwareFamilyID", EmitDefaultValue = false)]
        public ushort DeviceFirmwareFamilyID { get; set; }
        [DataMember(Name = "DeviceFirmwareProductID", EmitDefaultValue = false)]
        public ushort DeviceFirmwareProductID { get; set; }
        /// <summary>
        /// The version is carried as raw bytes and written as a number array. Nothing here checks
        /// its length.
        /// </summary>
        [DataMember(Name = "DeviceFirmwareVersion", EmitDefaultValue = false)]
        public byte[] DeviceFirmwareVersion { get; set; }

        // LockStatus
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
        /// <summary>
        /// The raw event bytes travel as a number array. Null omits the key, and an empty array is
        /// written as [].
        /// </summary>
        [DataMember(Name = "LockEvent", EmitDefaultValue = false)]
        public byte[] LockEvent { get; set; }
        [DataMember(Name = "AuditCRC32", EmitDefaultValue = false)]
        public uint AuditCRC32 { get; set; }
        [DataMember(Name = "AuditCount", EmitDefaultValue = false)]
        public byte AuditCount { get; set; }

        /// <summary>
        /// Turns json into UTF-8 bytes so the serializer can read from a stream. A null json throws
        /// from GetBytes, and malformed text or an out-of-range number makes ReadObject throw. Keys
        /// that no DataMember names are skipped, and members whose keys are missing keep their
        /// defaults.
        /// </summary>
        public static Command Deserialize(string json)
        {
            // The using block disposes the stream when ReadObject returns or throws.
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                // A new serializer is built on each call. Building it for Command also covers the
                // nested contract types its members reach.
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(Command));
                return (Command)ser.ReadObject(ms);
            }
        }

        /// <summary>
        /// Returns the JSON text of this object. For example, a Command with only LockID set to 5
        /// writes "LockID":5, Message_ID as null, and whatever header members MessageHeader emits,
        /// with no other keys from this class.
        /// </summary>
        public string Serialize()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(Command));
                ser.WriteObject(ms, this);
                // ToArray copies only the bytes written, not the whole internal buffer, so the
                // decoded text ends exactly at the end of the JSON.
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }
    }
}
