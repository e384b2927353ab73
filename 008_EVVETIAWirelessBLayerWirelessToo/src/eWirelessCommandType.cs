/*
 * Numeric codes for commands and messages exchanged with gateways, routers and locks. Every member
 * except None carries an explicit value, so adding or reordering members never shifts an existing
 * code. The numbers have gaps and are not listed in order.
 */
namespace EVVETIA.Wireless.BLayer.WirelessTools
{
	public enum eWirelessCommandType
	{
		None = 0,
		// This status is for sending Firmware Upgrade the information only. Once it is done the lock will send a status message later which will be updated the status accordinly.
		FirmwareUpgrade = 5,

		GatewayConfiguration = 6,

		/// <summary>
		/// Identification, status, topology, event, progress and time sync messages use codes 17
		/// and 32 to 42.
		/// </summary>
		LockIdentification = 17,
		GatewayRouterIdentification = 32,

		GatewayRouterStatus = 33,

		ZigbeeNetworkTopology = 34,
		
		LockEvent = 36,

		LockUpdateProgress=38,

		TimeSynchRequest = 39,

		TransactionResponse = 40,

		RFState = 41,

		LockStatus= 42,

    /// <summary>
    /// The emergency and remote door commands use codes 43 to 50.
    /// </summary>
    ZACRequest = 43,
    EmergencySystemLockdown = 44,
    EmergencySystemPassage = 45,
    EmergencyNormal = 46,
		RemoteUnlock=47,
		RemotePageDoor=48,
		RemotePassage = 49,
		RemoteLockdown = 50,
		
		CancelPassageLockDown = 51,
		JoinModeON=52,
		JoinModeOFF=53,
		NetworkDestroy=54,
		AuditLock=55,
		ResetToFactory = 56,
		GetLockStatus = 57,
		RebootGateway = 58,
		RebootRouters = 59,
		SendTimeSynch = 60,
		ProgramLock=61,
		OutOfService=62,

		/// <summary>
		/// Identity requests 63 to 66 follow the order gateway, routers, locks, all, and the status
		/// requests 67 to 70 repeat that order.
		/// </summary>
		RequestIdentityGateway = 63,
		RequestIdentityRouters = 64,
		RequestIdentityLocks   = 65,
		RequestIdentityAll     = 66,

		RequestStatusGateway = 67,
		RequestStatusRouters = 68,
		RequestStatusLocks   = 69,
		RequestStatusAll     = 70,

		RequestRSSI = 71,

		RequestIdentityStatusRSSI=72,
		
		RequestLockProgrammingReadyStatus = 73,
    RequestRegisterLock = 74,
    RequestUnRegisterLock = 75,

    RequestGenerateZAC = 76,
    RequestCancelCode = 77,
    RequestCancelTemporaryCard = 77,
    GatewayConnectionStatus = 78,
    LockConnectionStatus = 79,
    
    MiscellaneousRequest = 80,
    RequestExtendStay = 81,
    
    ReenableJoinButton = 82,
    
    LoopBack = 83,

    Idle12Hour = 84,
    
    RequestEarlyCheckin = 85,

    /// <summary>
    /// The codes jump here to 120 through 125, past the ZigBee channel and network commands at 114
    /// to 117 listed below.
    /// </summary>
    ReminderSent = 120,
    SetCommunicationState = 121,
    PasswordRecoveryMode = 122,
    RemoteNodeProvision = 123,
    RemoteDisdatch = 124,
    RequestTamperStatus = 125,

		/// <summary>
		/// These ZigBee commands use 114 to 117, numerically before the 120 to 125 block above.
		/// </summary>
		ChangeZigbeeChannel = 114,
		ZigbeeChannelScan = 115,
		DeleteChildNode = 116,
		DestroyZigBeeNetwork = 117
	}
}
