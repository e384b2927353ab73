/*
 * Transport choice. None is 0, IP is 1 and USB is 2.
 */
namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    public enum eCommunicationProtocol
    {
        None = 0,
        IP = 1,        
        USB = 2,        
    }
}
