/*
 * Carries a legacy message as HMS sends it. Message_ID names the message's class, and the other
 * members hold whatever data that class has. Every member except Message_ID is written only when
 * it differs from its type's default. So the JSON holds just the fields that were set, and absent
 * fields read back as zero, false or null. Deserialize is the way in from JSON.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using EVVETIA.Wireless.BLayer.WirelessTools;

namespace Multi_Segment_Gateway_Commmands.Legacy
{
    /// <summary>
    /// A legacy (XDHSP) message as JSON, as HMS forwards it to the server: the header and the data members of
    /// the XDHSP_* classes it stands for. Its JSON carries "IsLegacy":true, by which the listener tells it from
    /// a multi-segment Command.
    /// </summary>
    [Serializable]
    [DataContract(Name = "LegacyCommand")]
    public class LegacyCommand : LegacyMessage
    {
        /// <summary>
        /// Has no EmitDefaultValue=false, so it is always in the JSON. Its type is LegacyMessageID,
        /// whose values are those of eLegacyMessageClass.
        /// </summary>
        [DataMember(Name = "Message_ID")]
        public LegacyMessageID Message_ID { get; set; }

        [DataMember(Name = "FirmwareVersion", EmitDefaultValue = false)]
        public uint FirmwareVersion { get; set; }
        /// <summary>
        /// A zero channel is left out of the JSON and reads back as zero, so an unset channel and
        /// channel 0 look the same.
        /// </summary>
        [DataMember(Name = "ZigBeeChannel", EmitDefaultValue = false)]
        public byte ZigbeeChannel { get; set; }
        [DataMember(Name = "ZigBeePANID", EmitDefaultValue = false)]
        public ushort ZigBeePANID { get; set; }
        /// <summary>
        /// The JSON name "ZigBeeMAC" differs only in case from "ZigbeeMAC" on ZACZigbeeMAC below.
        /// The serializer matches names case-sensitively, so these are two separate keys and must
        /// keep their spellings.
        /// </summary>
        [DataMember(Name = "ZigBeeMAC", EmitDefaultValue = false)]
        public byte[] ZigBeeMAC { get; set; }
        [DataMember(Name = "ControllerStatusInfoList", EmitDefaultValue = false)]
        public List<XDHSP_GatewayRouterStatus.ControllerStatusInfo> ControllerStatusInfoList { get; set; }
        [DataMember(Name = "LockEventInfoList", EmitDefaultValue = false)]
        public List<XDHSP_LockEvent.LockEventInfo> LockEventInfoList { get; set; }
        /// <summary>
        /// The list items use XDHSP_LockAudit's own LockEventInfo type, not the XDHSP_LockEvent one
        /// used by LockEventInfoList.
        /// </summary>
        [DataMember(Name = "LockAuditInfoList", EmitDefaultValue = false)]
        public List<XDHSP_LockAudit.LockEventInfo> LockAuditInfoList { get; set; }
        [DataMember(Name = "LockIdentificationList", EmitDefaultValue = false)]
        public List<XDHSP_LockIdentification.LockInfo> LockIdentificationList { get; set; }
        [DataMember(Name = "LockRFState", EmitDefaultValue = false)]
        public byte LockRFState { get; set; }
        [DataMember(Name = "LockID", EmitDefaultValue = false)]
        public ushort LockID { get; set; }
        [DataMember(Name = "LockStatusInfoList", EmitDefaultValue = false)]
        public List<XDHSP_LockStatus.ControllerInfo> LockStatusInfoList { get; set; }
        [DataMember(Name = "UpdateProgress", EmitDefaultValue = false)]
        public byte UpdateProgress { get; set; }
        [DataMember(Name = "MiscellaneousRequest", EmitDefaultValue = false)]
        public XDHSP_MiscellaneousRequest.eMiscellaneousRequestAttributes MiscellaneousRequest { get; set; }
        /// <summary>
        /// False is omitted, so this key appears in the JSON only when the value is true.
        /// </summary>
        [DataMember(Name = "IsLockBusyProgramming", EmitDefaultValue = false)]
        public bool IsLockBusyProgramming { get; set; }
        [DataMember(Name = "ZigbeeMAC", EmitDefaultValue = false)]
        public byte[] ZACZigbeeMAC { get; set; }
        [DataMember(Name = "LockZACID", EmitDefaultValue = false)]
        public uint LockZACID { get; set; }
        [DataMember(Name = "ZigBeeNetworkTopologyList", EmitDefaultValue = false)]
        public List<XDHSP_ZigbeeNetworkTopology.ControllerTopologyInfo> ZigBeeNetworkTopologyList { get; set; }

        /// <summary>
        /// Reads the JSON with DataContractJsonSerializer through LegacyMessage.Deserialize. Keys
        /// missing from the JSON leave their members at their defaults.
        /// </summary>
        public static LegacyCommand Deserialize(string json)
        {
            return Deserialize<LegacyCommand>(json);
        }
    }
}
