/*
 * Device kinds. None is -1, and Gateway through BeHomeGateway take 0 to 3.
 */
namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    public enum eDeviceTypes:int
    {
        None = -1,
        Gateway = 0x00,
        Router,
        Lock,
        BeHomeGateway,
    }
}
