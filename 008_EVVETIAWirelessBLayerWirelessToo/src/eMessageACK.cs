/*
 * Acknowledgement results, numbered 0 to 4, with DecodeError as 0.
 */
using System;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    [Serializable]
    public enum eMessageACK
    {
        DecodeError = 0,
        UnknownMsgClass,
        eACK,
        NACKEndSession,
        ACKEndSession
    }
}
