/*
 * Radio commands. JoinOn is 0, JoinOff is 1 and Destroy is 2.
 */
namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    public enum eRF_MSG_TYPE:int
    {
        JoinOn = 0,
        JoinOff = 1,
        Destroy = 2,
    }
}
