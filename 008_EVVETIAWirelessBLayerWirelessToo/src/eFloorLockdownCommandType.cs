/*
 * Floor lockdown command kinds, numbered 0 to 3, that can be serialized.
 */
using System;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    [Serializable]
    public enum eFloorLockdownCommandType
    {
        None = 0,
        SetFloorLockDown,
        BackToNormalState,
        GetFlorLockdownStatus,
    }
}
