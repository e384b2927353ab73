using System;
using System.Runtime.Serialization;
using EVVETIA.Wireless.BLayer.WirelessTools;

namespace Multi_Segment_Gateway_Commmands.Legacy
{
    /// <summary>Asks a legacy gateway for the identity or status of its devices (XDHSP_StatusRequest).</summary>
    [Serializable]
    [DataContract(Name = "LegacyStatusRequest")]
    public class LegacyStatusRequest : LegacyMessage
    {
        // The message class it becomes, so that M_XDHSP.SetMessage takes the message built from it
        [DataMember(Name = "Message_ID")]
        public eLegacyMessageClass Message_ID { get { return eLegacyMessageClass.StatusRequest; } private set { } }

        [DataMember(Name = "RequestType")]
        public XDHSP_StatusRequest.eRequestTypeMasks RequestType { get; set; }

        [DataMember(Name = "StatusRequest")]
        public XDHSP_StatusRequest.eStatusRequestAttributes StatusRequest { get; set; }
    }
}
