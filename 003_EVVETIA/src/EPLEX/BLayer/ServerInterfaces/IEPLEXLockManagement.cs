/*
 * Declares the lock management contract: name checks, door groups, door lists, firmware handling
 * and door alarms with notes. Most members take the session authentication info, and lookups come
 * back as DataTables. The firmware members cover storing and deleting files, reading versions,
 * recording an upgrade date and sending update or clear commands to a hub.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Data;


using EVVETIA.EPLEX.BLayer.EPLEXTools;
using EVVETIA.Wireless.BLayer.WirelessTools;
using EVVETIA.GEN.Tools;

namespace EVVETIA.EPLEX.BLayer.ServerInterfaces
{
    /// <summary>
	/// This interface is to handle lock management.
	/// </summary>
	public interface IEPLEXLockManagement
	{
      
        /// <summary>
        /// The search outcome is written to bExist, separate from the bool return value; uiID is
        /// passed with the name being checked.
        /// </summary>
        bool IsNameExist(CSessionAuthenticationInfo sessionInfo, EVVETIA.EPLEX.BLayer.EPLEXTools.EPlexNamesToSearch eName, string sInName,  ref bool bExist, uint uiID);
        /// <summary>
        /// Same as the previous overload, with a second name, sInName1, to check.
        /// </summary>
        bool IsNameExist(CSessionAuthenticationInfo sessionInfo, EVVETIA.EPLEX.BLayer.EPLEXTools.EPlexNamesToSearch eName, string sInName, string sInName1, ref bool bExist,  uint uiID);
        DateTime GetResponseDateFromTransactionRequest(Int64 TransactionRequestID);

        DataTable GetDoorGroupList(CSessionAuthenticationInfo sessionInfo);
        DataTable GetThisDoorGroupInfo(CSessionAuthenticationInfo sessionInfo, UInt32 uiDoorGroupID);
        /// <summary>
        /// bRefreshNow is a caller-chosen flag passed with the synchronization query.
        /// </summary>
        bool IsAllDoorsSynched(CSessionAuthenticationInfo sessionInfo, bool bRefreshNow);

        DataTable GetDoorListFromView(CSessionAuthenticationInfo sessionInfo);

        #region FirmwareIssue
        bool InsertFirmwareFile(CSessionAuthenticationInfo SessionAuthenticationInfo, CFirmwareData firmware);
        /// <summary>
        /// The number of deleted files comes back through the ref FilesDeleted.
        /// </summary>
        bool DeleteFirmwareFiles(CSessionAuthenticationInfo SessionAuthenticationInfo, ref int FilesDeleted);
        DataTable GetFirmwareVersions(CSessionAuthenticationInfo SessionAuthenticationInfo);
        bool UpdateFirmwareUpgradeDate(CSessionAuthenticationInfo SessionAuthenticationInfo, int doorID, int hubID);
        /// <summary>
        /// hubID is a ushort here, while UpdateFirmwareUpgradeDate takes int IDs; legacy is passed
        /// with the command.
        /// </summary>
        bool SendFirmwareUpdateCommand(CSessionAuthenticationInfo SessionAuthenticationInfo, ushort hubID, bool legacy);
        bool SendClearFirmwareCommand(CSessionAuthenticationInfo SessionAuthenticationInfo, ushort hubID, bool legacy);
        #endregion

        #region EPlexLock5700_Alarms
        /// <summary>
        /// Signals that this alarm can be cleared from the array now, since the user saw it
        /// </summary>
        bool AcknowledgeDoorAlarm(CSessionAuthenticationInfo SessionAuthenticationInfo, UInt32 deviceID, UInt32 transactionID, string note);
        /// <summary>
        /// Notes are added as a CNoteData object and read back by an int noteID through GetNote.
        /// </summary>
        bool AddNote(CSessionAuthenticationInfo sessionInfo, CNoteData noteData);
        DataTable GetNote(CSessionAuthenticationInfo SessionAuthenticationInfo, int noteID);
        #endregion

    }
}
