using System;

namespace Multi_Segment_Gateway_Commmands
{
    /// <summary>
    /// What a legacy lock control carries. ZACResponse and RemoteCommand have the values of
    /// XDHSP_LockControl.eLockControlAttributes (JSON name "SelectedLockControl").
    /// </summary>
    [Serializable]
    public enum LockControl
    {
        ZACResponse = 0x1100,
        RemoteCommand = 0x1102,
        UnrequestedStatus = 0x1103,
        UnrequestedTamper = 0x1104,
        UnrequestedAudits = 0x1105,
        RequestedAudits = 0x1106,
        Synchronize = 0x1107
    }

    /// <summary>
    /// Remote request of a legacy lock control. Where XDHSP_LockControl.eRemoteLockCommand has the request,
    /// the value is that one (JSON name "RemoteCommandType").
    /// </summary>
    [Serializable]
    public enum RemoteLockCommand
    {
        Cancel_Unsecure = 1,
        Node_Provision = 2,
        Disdatch = 3,
        Clear_Tamper = 4,
        Request_Tamper_Status = 5,
        Unlatch = 6,
        Lock = 7,
        Unsecure = 8,
        Request = 9,
        Request_Audits = 10
    }
}
