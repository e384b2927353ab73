/*
 * Declares the configuration and login contract used by clients of the EPLEX server. Most calls
 * take a CSessionAuthenticationInfo, and lookups of lock types, card types, credentials, keys,
 * operators and languages come back as DataTables. Login, Logout and the master-user reset calls
 * return EVVETIATools.eMonRetCodes instead of bool. Login and both reset calls take the session
 * info by ref, so they can write it back to the caller.
 */
using System;
using System.Data;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections;
using System.Globalization;

using EVVETIA.GEN.Tools;
using EVVETIA.EPLEX.BLayer.EPLEXTools;

namespace EVVETIA.EPLEX.BLayer.ServerInterfaces
{
    public interface IEPLEXConfigurator
    {
        void ClearTraceFile();
        string GetApplicationName();
        bool GetApplicationInfo(ref string strMachineName, ref string strAppPath);
        /// <summary>
        /// Takes a raw ulong session ticket instead of the CSessionAuthenticationInfo object most
        /// other members take.
        /// </summary>
        string GetHotelCode(ulong ulSessionTicket);
        DataTable GetLockTypes(CSessionAuthenticationInfo SessionAuthenticationInfo);
		string GetThisLockTypeName(CSessionAuthenticationInfo SessionAuthenticationInfo, UInt32 TypeID);
        DataTable GetE7900CardTypes(CSessionAuthenticationInfo sessionInfo);
        DataTable GetEPLexCardTypes(CSessionAuthenticationInfo sessionInfo, string LockType);
        /// <summary>
        /// Track data comes back through the ref ints nTrack and nTotalOfTracks; the bool return is
        /// separate from them.
        /// </summary>
        bool GetMagEncoderTrackInfo(CSessionAuthenticationInfo SessionAuthenticationInfo, ref int nTrack, ref int nTotalOfTracks);
        bool GetMagEncoderInfo();
        DataTable GetMasterCredentials(CSessionAuthenticationInfo SessionAuthenticationInfo);
        DataTable GetKeys(CSessionAuthenticationInfo SessionAuthenticationInfo);
        DaylightTime GetServerDST(CSessionAuthenticationInfo SessionAuthenticationInfo);
        Hashtable hDoorCountByType(CSessionAuthenticationInfo SessionAuthenticationInfo);
        DataTable GetOperators(CSessionAuthenticationInfo SessionAuthenticationInfo, ulong ulSessionTicket);
        /// <summary>
        /// This overload has no RunInMonitoringMode flag; the next one adds it.
        /// </summary>
        EVVETIATools.eMonRetCodes Login(string login, string password, ref CSessionAuthenticationInfo SessionAuthenticationInfo, bool newSession);
        EVVETIATools.eMonRetCodes Login(string login, string password, ref CSessionAuthenticationInfo SessionAuthenticationInfo, bool newSession,bool RunInMonitoringMode);
        EVVETIATools.eMonRetCodes Logout(CSessionAuthenticationInfo SessionAuthenticationInfo);
        bool GetIsEPlexServiceReady();
        EVVETIATools.eMonRetCodes IsResetMasterUser(string login, string password, ref CSessionAuthenticationInfo SessionAuthenticationInfo);
        /// <summary>
        /// Unlike IsResetMasterUser, this call also takes a passNo string; GetPassNo returns an
        /// int.
        /// </summary>
        EVVETIATools.eMonRetCodes LoginResetMasterUser(string login, string password, string passNo, ref CSessionAuthenticationInfo SessionAuthenticationInfo);
        int GetPassNo();
        DataTable GetLanguages(CSessionAuthenticationInfo sessInfo);
        bool bSystemHasDataEntered(CSessionAuthenticationInfo SessionAuthenticationInfo);


	}
}
