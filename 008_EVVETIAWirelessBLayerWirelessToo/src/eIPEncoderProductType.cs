/*
 * Encoder product types. Atlas is 0 and Saflok is 1.
 */
namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    public enum eIPEncoderProductType:int
    {
        Atlas = 0,
        Saflok,
    }
}
