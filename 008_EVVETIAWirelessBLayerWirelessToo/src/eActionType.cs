/*
 * Tags a message by direction and peer. Values count up from 1, so MessageToAllLocks is 7 and no
 * member has the value 0.
 */
namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    public enum eActionType:int
    {
        MessageToCoordinator = 0x01,
        MessageToLock,
        MessageToRouter,
        MessageFromCoordinator,
        MessageFromLock,
        MessageFromRouter,
        MessageToAllLocks,
    }
}
