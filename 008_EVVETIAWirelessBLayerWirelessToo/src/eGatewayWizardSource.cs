/*
 * Entry points for the gateway wizard. None is 0.
 */
namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    public enum eGatewayWizardSource:int
    {
        None = 0,
        MenuToolbar = 1,
        USB_IPConnect = 2,        
    }
}
