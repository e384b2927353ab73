using System;
using System.Runtime.Serialization;
using EVVETIA.Wireless.BLayer.WirelessTools;

namespace Multi_Segment_Gateway_Commmands.Legacy
{
    /// <summary>ZAC answer or remote command to a lock behind a legacy gateway (XDHSP_LockControl).</summary>
    [Serializable]
    [DataContract(Name = "LegacyLockControl")]
    public class LegacyLockControl : LegacyMessage
    {
        // The message class it becomes, so that M_XDHSP.SetMessage takes the message built from it
        [DataMember(Name = "Message_ID")]
        public eLegacyMessageClass Message_ID { get { return eLegacyMessageClass.LockControl; } private set { } }

        [DataMember(Name = "SelectedLockControl")]
        public LockControl LockControl { get; set; }

        [DataMember(Name = "RemoteCommandType", EmitDefaultValue = false)]
        public RemoteLockCommand RemoteLockCommand { get; set; }

        [DataMember(Name = "ZACState", EmitDefaultValue = false)]
        public ZACStatus ZACAuthenticated { get; set; }

        [DataMember(Name = "ZACNodeID", EmitDefaultValue = false)]
        public ushort ZACNodeID { get; set; }
    }
}
