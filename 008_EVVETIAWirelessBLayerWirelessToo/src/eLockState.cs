namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    public enum eLockState:ushort
    {
        NONE = 0,
        LOW_BATTERY = 1,
        DEADBOLT_ENGAGED = 2,
        MECHANICAL_KEY_OVERRIDE = 4,
        LOCKOUT_ENABLED = 8,
        PASSAGE_ENABLED = 16,
        EXTERNAL_FLASH_FAIL = 32,
        undefined_0040 = 0x0040,
        undefined_0080 = 0x0080,
        undefined_0100 = 0x0100,
        undefined_0200 = 0x0200,
        undefined_0400 = 0x0400,
        undefined_0800 = 0x0800,
        undefined_1000 = 0x1000,
        undefined_2000 = 0x2000,

        //Lock commisioning flags - stored in 0x2003 cluster and is not part of status string message field
        LOCK_DELETED        = 0x4000,
        LOCK_OFFLINE        = 0x8000,                
    }
}
