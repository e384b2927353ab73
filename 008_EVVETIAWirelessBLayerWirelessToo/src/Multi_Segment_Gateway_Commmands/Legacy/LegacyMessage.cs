using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using EVVETIA.Wireless.BLayer.WirelessTools;

namespace Multi_Segment_Gateway_Commmands.Legacy
{
    /// <summary>
    /// The header fields of a legacy (XDHSP) message (MessageHeader and MessageTTL), under the JSON names of the
    /// XDHSP data members, shared by the legacy command DTOs; Serialize gives the JSON from which the XDHSP_*
    /// message is built.
    /// </summary>
    [Serializable]
    [DataContract(Name = "LegacyMessage")]
    public abstract class LegacyMessage : MessageHeader
    {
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
