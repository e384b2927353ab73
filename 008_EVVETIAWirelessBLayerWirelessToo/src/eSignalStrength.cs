/*
 * Link quality levels. LinkOffline is -1, LinkExcellent through LinkNo take 1 to 6, and no member
 * is 0.
 */
namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    public enum eSignalStrength:int
    {
        LinkOffline = -1,
        LinkExcellent = 1,
        LinkVeryGood,
        LinkGood,
        LinkFair,
        LinkPoor,
        LinkNo,
    }
}
