using System;
using System.Runtime.Serialization;
using EVVETIA.Wireless.BLayer.WirelessTools;

namespace Multi_Segment_Gateway_Commmands.Legacy
{
    /// <summary>Controller reset and clock settings for a legacy gateway (XDHSP_ZigbeeMiscControl).</summary>
    [Serializable]
    [DataContract(Name = "LegacyZigbeeMiscControl")]
    public class LegacyZigbeeMiscControl : LegacyMessage
    {
        // The message class it becomes, so that M_XDHSP.SetMessage takes the message built from it
        [DataMember(Name = "Message_ID")]
        public eLegacyMessageClass Message_ID { get { return eLegacyMessageClass.ZigbeeMiscControl; } private set { } }

        [DataMember(Name = "ResetController", EmitDefaultValue = false)]
        public byte ResetController { get; set; }

        [DataMember(Name = "UTCControllerTime", EmitDefaultValue = false)]
        public uint UTCControllerTime { get; set; }

        [DataMember(Name = "UTCOffset", EmitDefaultValue = false)]
        public int UTCOffset { get; set; }

        [DataMember(Name = "DSTOffset", EmitDefaultValue = false)]
        public int DSTOffset { get; set; }
    }
}
