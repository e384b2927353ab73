using System;
using System.Data;
using System.Net;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;

using EVVETIA.Wireless.BLayer.WirelessTools;
using EVVETIA.EPLEX.BLayer.EPLEXTools;


namespace EVVETIA.Wireless.BLayer.ServerInterface
{
    public interface IWirelessInterface
    {

        #region Communication Messages
        

        bool GetRequestRouterIdentificationMessage(CSessionAuthenticationInfo SessionInfo, bool IsLegacy, int nGatewayID, ref byte[] bMessage);
        bool GetRequestInternalStatusMessage(int GatewayID, bool IsLegacy, InternalGatewayStatus eStatus, ref byte[] bMessage);
        bool GetGatewayBusyWithFWUpdate(CSessionAuthenticationInfo SessionInfo, ref System.Data.DataTable dtBusyGateways);
        bool IsGatewayReady(CSessionAuthenticationInfo SessionInfo, UInt16 GatewayID);
        bool Test();
        bool GatewayStatusChange(CSessionAuthenticationInfo SessionInfo, UInt32 GatewayDeviceID, UInt32 status);
        bool NotifyMessageDiscarded(CSessionAuthenticationInfo SessionInfo, UInt32 TransactionID, eTransactionStatus TransactionStatus);
        bool NotifyMessageDeliveredToGateway(CSessionAuthenticationInfo SessionInfo, UInt32 TransactionID);
        bool NotifyInvalidMessage(CSessionAuthenticationInfo SessionInfo, UInt32 TransactionID);

        XDHSP GetXDHSPMessage(CSessionAuthenticationInfo objSessionInfo, Byte[] FullStreamFromGateway, string CalledID, ref bool bResult);


        uDHSP GetuDHSPMessage(CSessionAuthenticationInfo objSessionInfo, Byte[] FullStreamFromGateway, string CalledID, ref bool bResult);

        DHSP GetDHSPMessage(CSessionAuthenticationInfo objSessionInfo, Byte[] FullStreamFromGateway, string CalledID, ref bool bResult);

        bool GetGatewayConfigurationMessage(CSessionAuthenticationInfo SessionInfo, CGatewayRouterWizardInfo deviceInfo, ref Byte[] bMessage);

        bool GetGatewayRebootMessage(CSessionAuthenticationInfo SessionInfo, CGatewayRouterWizardInfo deviceInfo, ref Byte[] bMessage);
        bool GetLastAlarm(ref DateTime LastAlarmDateTime, ref AuditEvents5700 LastLockEventIDAlarm);
        #endregion

        #region Wireless and wired, not actual communication
        /// <summary>
		/// Get the operator name by olerator ID
		/// </summary>
		string GetOperatorNameFromOperatorId(UInt32 lOperatorID);

        /// <summary>
        /// Get the operator name by transaction id
        /// </summary>
        string GetOperatorNameFromTransactionDeviceId(UInt32 transactionId);

        /// <summary>
        /// Get the operator name by transaction id
        /// </summary>
        string GetOperatorNameFromTransactionRequestId(UInt32 transactionId);

        /// <summary>
        /// Gets the operator's name and id from the PIN
        /// </summary>
        /// <param name="PIN">PIN, plain</param>
        /// <param name="outTable">Returned table of info Columns: Name(nvarchar), OperatorID(int)</param>
        /// <returns>True: Success, False: Error</returns>
        bool GetOperatorInfoForPIN(string PIN, ref DataTable outTable, bool activeUser);

        /// <summary>
        /// Get the list of Hubs in the database: Just information, no real synchronization of the status
        /// </summary>
        /// <param name="outTable">Gets a table of filled records</param>
        bool GetHubsList(ref DataTable outTable, CSessionAuthenticationInfo SessionInfo);

        /// <summary>
        /// Gets a list of hubs from the database, based on the type specified
        /// 
        /// </summary>
        /// <param name="hubType">Device type enum value</param>
        /// <param name="isLegacy">IMPORTANT: This means NOT multiple door OR USB, because USB behaves like a multi door</param>
        bool GetHubsListByType(eDeviceTypes hubType, CSessionAuthenticationInfo SessionInfo, bool isLegacy, ref DataTable outTable);

        /// <summary>
        /// Get the list of Doors of a certain Hub
        /// </summary>
        /// <param name="SessionInfo">Session Info</param>
        /// <param name="outTable">Gets a table of filled records</param>
        bool GetHubsDoorsList(int hubID, CSessionAuthenticationInfo SessionInfo, ref DataTable outTable);

        /// <summary>
        /// Get the list of Doors of a certain list of Hubs. THIS IS DB ONLY!!!!!
        /// </summary>
        /// <param name="SessionInfo">Session Info</param>
        /// <param name="outTable">Gets a table of filled records</param>
        bool GetTheseHubsDoors(ArrayList arHubIDs, CSessionAuthenticationInfo SessionInfo, ref DataTable outTable);

        /// <summary>
        /// This function is used when you are trying to change de COM port for a ZigBee Gateway Device
        /// 
        /// </summary>
        /// <param name="outTable">Returns info if a Gateway is existing and it is being used right now (online), this is not going to work if 
        ///  the gateway were just created (not plugged in into the USB port)</param>
        /// <param name="HubID">Pass 0 (zero) if the gateway does not exist. If the gateway exist, you need to pass that hubID to avoid 
        ///                     an error
        /// </param>

        bool IsGatewayUSBExistAndDifferentFromHubID(ref DataTable outTable, int HubID, CSessionAuthenticationInfo SessionInfo);
        /// <param name="outTable">The resulting table</param>
        /// <param name="HubID">ID of the Gateway (actually the ID of the Hub tied to the Gateway or not)</param>
        bool GetHubSettingsInfo(ref DataTable outTable, UInt32 HubID, CSessionAuthenticationInfo SessionInfo);

        /// <summary>
        /// Call to generate a lock audit
        /// </summary>
        bool SaveWirelessLockAudit(CLockAuditInfo DoorAuditInfo, bool bBulkMessage);


        /// <summary>
        /// Get the list of events for the Lock Audit filter
        /// </summary>
        DataTable GetLocAuditkEvents(CSessionAuthenticationInfo SessionInfo);

        /// <summary>
        /// Get the list of Hubs + Doors from the database
        /// </summary>
        DataTable GetDevices();

        #endregion

        DataSet GetDashboardInfo();
        bool GetDoorNameAndZACs(ArrayList DoorList, ref DataTable outTable);

        bool GenerateNewZAC(CSessionAuthenticationInfo sessInfo, ref UInt32 retZAC);

        CSystemEmergencyStateMessage GetCurrentSystemState(CSessionAuthenticationInfo SessionInfo);

        DataTable GetDeviceForDeviceID(CSessionAuthenticationInfo SessionInfo, int GatewayID, int DeviceID);
        DataSet GetDoorGroupsAlreadyInEmergency(CSessionAuthenticationInfo SessionInfo);
        bool CancelTransactions(int iOlderThenNoOfHours);

        bool IsActiveTransaction(List<int> doorIdList, eWirelessCommandType commandType);
        bool IsAnyProgrammingActive();

        bool GetDeliveryInternalStatusMessage(int GatewayID, XDHSP_MessageDeliveryStatus.eDeliveryStatus eStatus, ref byte[] bMessage);

        bool IsClientOnServerStation(IPAddress clientAddress, ref bool bOnServerStation,
                                     ref IPAddress serverAddress, ref string serverName);

        bool GetHubConfigFileSettings(ref int RSSIReportingMinutesVal, ref int StatusReportingHoursVal);

        bool EnableHMSUSBCommunication(bool bEnable);


        bool UpdateCommunicationDevice(CSessionAuthenticationInfo sessInfo, CGatewayRouterWizardInfo deviceInfo, ref int DeviceID);

        bool SignalHMSReloadUSBGatewayList(CSessionAuthenticationInfo sessInfo);
    }
}
