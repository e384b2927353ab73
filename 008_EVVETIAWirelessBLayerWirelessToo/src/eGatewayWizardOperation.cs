/*
 * Device wizard operations, numbered 0 to 4, with None as 0.
 */
namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    public enum eGatewayWizardOperation:int
    {
        None = 0,
        AddDevice = 1,
        ModifyDevice = 2,
        DeleteDevice = 3,
        DiscoveryMode = 4,        
    }
}
