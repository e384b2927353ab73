/*
 * Hub radio states. RF_OFF is 0, RF_ON is 1 and Permit_Join is 2.
 */
namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    public enum eHubRFStatus:int
    {
        RF_OFF = 0,
        RF_ON,
        Permit_Join,    
    }
}
