using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using EVVETIA.Wireless.BLayer.WirelessTools;

namespace Multi_Segment_Gateway_Commmands.Legacy
{
    /// <summary>
    /// The header fields of a legacy (XDHSP) message, under the JSON names of the XDHSP data members, shared by
    /// the legacy command DTOs; Serialize gives the JSON from which the XDHSP_* message is built.
    /// </summary>
    [Serializable]
    [DataContract(Name = "LegacyMessage")]
    public abstract class LegacyMessage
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

        [DataMember(Name = "MessageTime", EmitDefaultValue = false)]
        public DateTime MessageTime { get; set; }

        [DataMember(Name = "DeviceType", EmitDefaultValue = false)]
        public eDeviceTypes DeviceType { get; set; }

        [DataMember(Name = "DeviceID", EmitDefaultValue = false)]
        public uint DeviceID { get; set; }

        [DataMember(Name = "OperatorName", EmitDefaultValue = false)]
        public string OperatorName { get; set; }

        [DataMember(Name = "ClientTransactionID", EmitDefaultValue = false)]
        public uint ClientTransactionID { get; set; }

        [DataMember(Name = "ClientTransactionStatus", EmitDefaultValue = false)]
        public eTransactionStatus ClientTransactionStatus { get; set; }

        [DataMember(Name = "TransactionStatus", EmitDefaultValue = false)]
        public eTransactionStatus TransactionStatus { get; set; }

        [DataMember(Name = "MessageTransactionStatus", EmitDefaultValue = false)]
        public eTransactionStatus MessageTransactionStatus { get; set; }

        [DataMember(Name = "DetailEventID", EmitDefaultValue = false)]
        public eWirelessCommandType DetailEventID { get; set; }

        [DataMember(Name = "MessageTTL", EmitDefaultValue = false)]
        public ushort MessageTTL { get; set; }

        // Marks the JSON of a legacy message, as XDHSP does
        [DataMember(Name = "IsLegacy")]
        public bool IsLegacy { get { return true; } private set { } }

        public string Serialize()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new DataContractJsonSerializer(GetType()).WriteObject(stream, this);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        protected static T Deserialize<T>(string json) where T : LegacyMessage
        {
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
        }
    }
}
