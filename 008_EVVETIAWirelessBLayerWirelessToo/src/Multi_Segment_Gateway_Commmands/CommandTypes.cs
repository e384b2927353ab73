using System;

namespace Multi_Segment_Gateway_Commmands
{
    /// <summary>
    /// What a GatewayControl command asks of the gateway. The values are those of
    /// uDHSP_GatewayControl.eCommandTypeMasks, which they become through the JSON name "GatewayControlType".
    /// </summary>
    [Serializable]
    public enum GatewayControlTypes
    {
        SyncClock = 0x00,
        GatewayIdentify = 0x01,
        GatewayStatus = 0x02,
        DeviceStatus = 0x04,
        FirmwareStoreStatus = 0x08,
        EventLog = 0x10,
        SetCommunicationState = 0x20,
        PasswordRecoveryMode = 0x40,
        Reboot = 0x4000,
        Reset = 0x8000
    }

    /// <summary>
    /// What a LockControl command asks of a lock. Where uDHSP_LockControl.eRemoteLockCommand has the same
    /// request, the value is that one (JSON name "LockControlType").
    /// </summary>
    [Serializable]
    public enum LockControlTypes
    {
        Unlatch = 4,
        Unsecure = 6,
        Lock = 7,
        CancelUnsecure = 8,
        RequestAudit = 9,
        NodeProvision = 0x0A,
        Disdatch = 0x0B,
        RequestTamperStatus = 0x0C,
        ClearTamper = 0x0D,
        Request = 0x0E,
        ZACResponse = 0x40
    }

    /// <summary>The action a FirmwareUpdate command asks for.</summary>
    [Serializable]
    public enum FirmwareUpdateActionTypes
    {
        NoAction = 0,
        ManualVerify,
        AutomaticVerify,
        ProgramLock,
        ClearUpdate,
        VersionRequest,
        RestartModule
    }

    /// <summary>
    /// What a legacy ZigBee network control asks for. The values are those of
    /// XDHSP_ZigBeeNetworkControl.eZigBeeNetworkControlAttributes (JSON name "ZigBeeNetworkControlType").
    /// </summary>
    [Serializable]
    public enum ZigBeeNetworkControlTypes
    {
        OpenNetwork = 0x200,
        CloseNetwork = 0x201,
        DestroyNetwork = 0x202,
        ChangeChannel = 0x203
    }

    /// <summary>Result of a ZAC (lock join) authentication.</summary>
    [Serializable]
    public enum ZACStatus
    {
        ZACFailed = 0,
        ZACSucceeded = 1
    }
}
