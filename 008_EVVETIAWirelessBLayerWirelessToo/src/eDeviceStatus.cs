/*
 * Device status codes. LockOnline is 32, not 2, and LockOffline is 0.
 */
namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    public enum eDeviceStatus:int
    {
        LockOnline = 32,
        LockNotInService = 1,
        LockOffline = 0,
    }
}
