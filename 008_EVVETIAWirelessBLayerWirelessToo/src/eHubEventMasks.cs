/*
 * Bit masks for hub events. Both together make 0x0A.
 */
namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    public enum eHubEventMasks:int
    {
        None = 0,
        EventAjar = 0x08,
        EventEgress = 0x02, 
    }
}
