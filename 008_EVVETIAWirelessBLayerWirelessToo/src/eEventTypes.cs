/*
 * Event categories, numbered 1 to 5, with no member at 0.
 */
namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    public enum eEventTypes:int
    {
        BASE_EVENT = 0x01,
        TRANSACTION_EVENT,
        STATISTIC_EVENT,
        SYSTEM_EVENT,
        OPERATION_EVENT,
    }
}
