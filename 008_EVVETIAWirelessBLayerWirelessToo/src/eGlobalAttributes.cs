/*
 * Global attribute identifiers. The 0xf0xx block holds the end, ack, transaction id, CRC32 and
 * door list ids, and ESGIP_MSG_NONE is 0.
 */
namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    public enum eGlobalAttributes:int
    {
        ESGIP_MSG_VIP_SPECIAL = 0x0002,
        ESGIP_MSG_EOS = 0xf0ff,
        ESGIP_MSG_ACK = 0xf0fe,
        ESGIP_TRANS_ID = 0xf000,
        ESGIP_CRC32 = 0xf001,
        ESGIP_DOORLIST = 0xf002,
        ESGIP_MSG_NONE = 0x0000,
    }
}
