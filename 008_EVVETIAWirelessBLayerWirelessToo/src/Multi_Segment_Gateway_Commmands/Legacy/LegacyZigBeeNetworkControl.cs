using System;
using System.Runtime.Serialization;
using EVVETIA.Wireless.BLayer.WirelessTools;

namespace Multi_Segment_Gateway_Commmands.Legacy
{
    /// <summary>Opens, closes, destroys a legacy gateway's ZigBee network or changes its channel (XDHSP_ZigBeeNetworkControl).</summary>
    [Serializable]
    [DataContract(Name = "LegacyZigBeeNetworkControl")]
    public class LegacyZigBeeNetworkControl : LegacyMessage
    {
        // The message class it becomes, so that M_XDHSP.SetMessage takes the message built from it
        [DataMember(Name = "Message_ID")]
        public eLegacyMessageClass Message_ID { get { return eLegacyMessageClass.ZigBeeNetworkControl; } private set { } }

        [DataMember(Name = "ZigBeeNetworkControlType")]
        public ZigBeeNetworkControlTypes ZigBeeNetworkControlType { get; set; }

        /// <summary>How long the network stays open for joining.</summary>
        [DataMember(Name = "JoinOnDuration", EmitDefaultValue = false)]
        public byte JoinOnDuration { get; set; }

        [DataMember(Name = "ZigBeeChannel", EmitDefaultValue = false)]
        public byte ZigbeeChannel { get; set; }
    }
}
