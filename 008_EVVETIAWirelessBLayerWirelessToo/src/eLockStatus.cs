/*
 * Lock operating states, numbered 0 to 4, with Unknown as 0.
 */
namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    public enum eLockStatus:int
    {
        Unknown = 0,
        Normal,
        Passage,
        EmergencyOpen,
        EmergencyClosed,
    }
}
