using System.Data;

using EVVETIA.Wireless.BLayer.WirelessTools;
using EVVETIA.EPLEX.BLayer.EPLEXTools;

namespace EVVETIA.Wireless.BLayer.ServerInterface
{
    public interface IWirelessWebServiceAPI
    {
        bool Test(ref string Message);

        CWirelessReturnStatus Unlock(string DoorName);


        /// <summary>
        /// Receives the codes for the emergency states
        /// </summary>
        /// <param name="dtDoors">List of doors to send the command to</param>
        /// <param name="iCommandType">The emergency command to send</param>
        CWirelessReturnStatus SendEmergencyCommand(DataTable dtDoors, eWirelessCommandType iCommandType);


        CWirelessReturnStatus GetDoorList(ref CDoorInfo[] DoorInfo);

        /// <summary>
        /// Get the list of Hubs + Doors from the database
        /// </summary>
        /// <param name="DoorInfo">Gets a table of filled records</param>
        CWirelessReturnStatus GetHubsDoorsList(ref DataTable DoorInfo);
    }
}
