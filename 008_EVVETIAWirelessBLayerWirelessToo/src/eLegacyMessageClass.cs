/*
 * Values run in several blocks by auto-increment.
 */
using System;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    /// <summary>
    /// enum to represent different legacy message classes
    /// </summary>
    [Serializable]
    public enum eLegacyMessageClass
    {
        GatewayConfiguration = 0x01,
        ZigBeeNetworkControl,
        StatusRequest,
        ZigbeeMiscControl,
        ZigbeeFirmwareMiscControl,
        /// <summary>
        /// DeleteDevice jumps to 7, leaving 6 unused after ZigbeeFirmwareMiscControl (5).
        /// </summary>
        DeleteDevice = 0x07,
        LockConfig = 0x10,
        LockControl,
        /// <summary>
        /// This block runs from 0x20 to 0x29, ending at RFState.
        /// </summary>
        GatewayRouterIdentification = 0x20,
        GatewayRouterStatus,
        ZigbeeNetworkTopology,
        LockIdentification,
        LockEvent,
        LockAudit,
        LockUpdateProgress,
        MiscellaneousRequest,
        TransactionResponse,
        RFState,
        /// <summary>
        /// These are 0x30, 0x31 and 0x32.
        /// </summary>
        LockStatus=0x30,
        ZacRequest,
        TestReport,
        LockProgrammingAborted = 0x3D,
        /// <summary>
        /// VIPMessageEvent follows as 0x1002.
        /// </summary>
        VIPMessageCommand = 0x1001,
        VIPMessageEvent,
        /// <summary>
        /// This block runs from 0xC000 to 0xC003, with HEARTBEAT last.
        /// </summary>
        GatewayConnectionStatus = 0xC000,
        MessageDeliveryStatus,
        LockConnectionStatus,
        HEARTBEAT,
        /// <summary>
        /// EplexToPMSMessage follows as 0xC101.
        /// </summary>
        PMSToEplexMessage = 0xC100,
        EplexToPMSMessage,
        ProgressTransactionUpdate=0xEEEE, 
        UNDEFINDED = 0xffff,
    }
}
