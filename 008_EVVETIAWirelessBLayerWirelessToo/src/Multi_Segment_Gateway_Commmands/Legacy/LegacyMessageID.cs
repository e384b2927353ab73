using System;

namespace Multi_Segment_Gateway_Commmands.Legacy
{
    /// <summary>
    /// Class of a legacy message that HMS forwards to the server. The values are those of eLegacyMessageClass,
    /// which the message's JSON carries.
    /// </summary>
    [Serializable]
    public enum LegacyMessageID
    {
        GatewayRouterIdentification = 0x20,
        GatewayRouterStatus = 0x21,
        ZigbeeNetworkTopology = 0x22,
        LockIdentification = 0x23,
        LockEvent = 0x24,
        LockAudit = 0x25,
        LockUpdateProgress = 0x26,
        MiscellaneousRequest = 0x27,
        TransactionResponse = 0x28,
        LockRFState = 0x29,
        LockStatus = 0x30,
        ZACRequest = 0x31,
        Heartbeat = 0xFFFE
    }
}
