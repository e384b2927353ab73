using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Multi_Segment_Gateway_Commmands
{
    /// <summary>
    /// A multi-segment command / message as JSON: the data members of the uDHSP message it stands for
    /// </summary>
    [DataContract(Name = "Command")]
    public class Command
    {
        [DataMember(Name = "Message_ID")]
        public MessageID Message_ID { get; set; }

        // Audit records of a lock status (uDHSP_LockStatus.AssembleAudit)
        [DataMember(Name = "Audit", EmitDefaultValue = false)]
        public string Audit { get; set; }

        public static Command Deserialize(string json)
        {
            using (MemoryStream ms = new MemoryStream(Encoding.Default.GetBytes(json)))
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(Command));
                return (Command)ser.ReadObject(ms);
            }
        }

        public string Serialize()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(Command));
                ser.WriteObject(ms, this);
                return Encoding.Default.GetString(ms.ToArray());
            }
        }
    }
}
