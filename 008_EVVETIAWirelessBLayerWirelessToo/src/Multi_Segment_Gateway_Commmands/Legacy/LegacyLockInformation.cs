using System;
using System.Runtime.Serialization;
using EVVETIA.Wireless.BLayer.WirelessTools;

namespace Multi_Segment_Gateway_Commmands.Legacy
{
    /// <summary>
    /// Lock programming for a legacy gateway (becomes XDHSP_LockConfig): either the lock's settings, from which
    /// the lock image is built, or a ready image in ConfigData.
    /// </summary>
    [Serializable]
    [DataContract(Name = "LegacyLockInformation")]
    public class LegacyLockInformation : LegacyMessage
    {
        // The message class it becomes, so that M_XDHSP.SetMessage takes the message built from it
        [DataMember(Name = "Message_ID")]
        public eLegacyMessageClass Message_ID { get { return eLegacyMessageClass.LockConfig; } private set { } }

        [DataMember(Name = "LockInformation", EmitDefaultValue = false)]
        public LockSettings LockInformation { get; set; }

        [DataMember(Name = "ConfigTimeStamp")]
        public DateTime ConfigTimeStamp { get; set; }

        [DataMember(Name = "ConfigData", EmitDefaultValue = false)]
        public byte[] ConfigData { get; set; }
    }
}
