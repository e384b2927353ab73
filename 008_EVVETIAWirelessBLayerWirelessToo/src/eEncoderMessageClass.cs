/*
 * Encoder message class codes that can be serialized, grouped into numeric blocks for commands,
 * acknowledgements and another message family.
 */
using System;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    [Serializable]
    public enum eEncoderMessageClass
    {
        EncoderConfiguration = 0x01,
        EncoderIdentify,
        ACSPropertyCode,
        EncodeMIFAREExpress,
        ReadMIFAREExpress,
        ReadMIFAREResult,
        ReadMIFAREStandard,
        WriteMIFAREStandard,
        TransactionStatus,
        FirmwareUpdate, //VIP firmware transfer
        /// <summary>
        /// FirmwareUpdate falls on 0x0A by auto-increment, and the values then jump to 0x10.
        /// </summary>
        MiscellaneousControl = 0x10,
        CancelPendingOps = 0x11,

        CreateCommissioningKey = 0x12,

        /// <summary>
        /// The 0xFEF0–0xFEF3 block holds acknowledgement and status values. The first three match
        /// those in eMultiSegmentMessageClass.
        /// </summary>
        AsyncMesgAckSuccess = 0xFEF0,
        AsyncMesgAckError = 0xFEF1,
        AsyncMesgAckUnsupportedMesg = 0xFEF2,
        InternalDeviceStatusMesg = 0xFEF3,

        ESSDeviceConfigMesg = 0x200,
        /// <summary>
        /// Auto-increment gives 0x201 here and 0x202 for ESSEventMesg.
        /// </summary>
        ESSDBSyncMesg,
        ESSEventMesg,
        UNDEFINDED = 0xffff,
    }
}
