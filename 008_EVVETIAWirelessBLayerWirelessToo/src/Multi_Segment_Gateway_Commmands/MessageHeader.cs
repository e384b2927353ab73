/*
 * Holds the header fields that Command and LegacyMessage inherit. Every member is written only
 * when it differs from its type's default. So null arrays and strings, zero numbers,
 * DateTime.MinValue and enum value 0 all drop out of the JSON, and they read back as defaults.
 */
using System;
using System.Runtime.Serialization;
using EVVETIA.Wireless.BLayer.WirelessTools;

namespace Multi_Segment_Gateway_Commmands
{
    /// <summary>
    /// The header fields that a multi-segment (uDHSP) and a legacy (XDHSP) message share, under the JSON names of
    /// the DHSP data members: the base of Command and of the legacy command DTOs.
    /// </summary>
    [Serializable]
    [DataContract(Name = "MessageHeader")]
    public abstract class MessageHeader
    {
        [DataMember(Name = "GatewayID", EmitDefaultValue = false)]
        public ushort GatewayID { get; set; }
        [DataMember(Name = "GatewayUniqueID", EmitDefaultValue = false)]
        public byte[] GatewayUniqueID { get; set; }
        [DataMember(Name = "NodeID", EmitDefaultValue = false)]
        public ushort NodeID { get; set; }
        [DataMember(Name = "TransactionID", EmitDefaultValue = false)]
        public uint TransactionID { get; set; }
        [DataMember(Name = "Priority", EmitDefaultValue = false)]
        public byte Priority { get; set; }
        /// <summary>
        /// A MessageTime left at DateTime.MinValue is omitted rather than written as that date.
        /// </summary>
        [DataMember(Name = "MessageTime", EmitDefaultValue = false)]
        public DateTime MessageTime { get; set; }
        /// <summary>
        /// As with every enum here, a DeviceType of value 0 is not written, so it reads back as 0
        /// when it is absent.
        /// </summary>
        [DataMember(Name = "DeviceType", EmitDefaultValue = false)]
        public eDeviceTypes DeviceType { get; set; }
        [DataMember(Name = "DeviceID", EmitDefaultValue = false)]
        public uint DeviceID { get; set; }
        [DataMember(Name = "OperatorName", EmitDefaultValue = false)]
        public string OperatorName { get; set; }
        [DataMember(Name = "ClientTransactionID", EmitDefaultValue = false)]
        public uint ClientTransactionID { get; set; }
        /// <summary>
        /// Three transaction statuses are kept apart: the client's, the transaction's and the
        /// message's. Each has its own JSON name and is omitted at value 0.
        /// </summary>
        [DataMember(Name = "ClientTransactionStatus", EmitDefaultValue = false)]
        public eTransactionStatus ClientTransactionStatus { get; set; }
        [DataMember(Name = "TransactionStatus", EmitDefaultValue = false)]
        public eTransactionStatus TransactionStatus { get; set; }
        [DataMember(Name = "MessageTransactionStatus", EmitDefaultValue = false)]
        public eTransactionStatus MessageTransactionStatus { get; set; }
        [DataMember(Name = "DetailEventID", EmitDefaultValue = false)]
        public eWirelessCommandType DetailEventID { get; set; }
    }
}
