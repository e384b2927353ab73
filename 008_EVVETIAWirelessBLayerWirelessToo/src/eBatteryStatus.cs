/*
 * Battery condition levels that can be serialized. Normal is 0, Low is 1 and Dead is 2.
 */
using System;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    [Serializable]
    public enum eBatteryStatus
    {
        Normal = 0,
        Low,
        Dead,
    }
}
