/*
 * Keeps an in-memory registry of monitored clients and encoders for the whole process, one
 * CMonObjDesc record per client ID and type, and answers login, session-ticket, heartbeat and
 * status calls against it. Login stages a new record's values in static fields, and AddObject then
 * copies them into the shared ArrayList. Most other public calls first validate a ticket, find a
 * record with GetObject, change its fields and write it back with UpdateObject. Every list access
 * is wrapped in TakeResource and ReleaseResource, a recursive mutex that must be released once per
 * acquisition on the same thread. Two 5-second timers, once started, log out clients whose
 * heartbeat or ticket has gone stale and restart the message thread when its flag is found set.
 * State changes queue a small integer for that thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Threading;
using System.Timers;
using System.Configuration;

namespace EVVETIA.GEN.Server.Tools
{
    #region Classes

    public class CMonitoringManagerBase
    {
        #region "Declaration Section"

        /// <summary>
        /// Name handed to the logger. The constructor replaces it with the hostAppName application
        /// setting when that setting holds a non-empty string.
        /// </summary>
        private String appName = "SYMELOR";

        #region "Objects"

        #region "Shared data member"

        #region "Thread declarations"
        /// <summary>
        /// Static queue shared by every instance. State-changing calls in this class enqueue 1
        /// after a status change and 2 after a login or logout, and SendToSubscriberThread dequeues
        /// them one at a time.
        /// </summary>
        private static System.Collections.Queue m_Messages = new Queue();
        /// <summary>
        /// Holds the thread created by the latest StartSendToSubscriberThread call.
        /// StopSendToSubscriberThread aborts whatever thread this refers to, and the field stays
        /// null until the first start.
        /// </summary>
        private System.Threading.Thread SendToSubscriberThreadID;
        #endregion

        #region "Logging"

        /// <summary>
        /// Static logger shared by all instances and used by every catch block. The constructor
        /// creates it under appName, and SetEventLog can replace it later for everyone.
        /// </summary>
        private static EVVETIA.GEN.Tools.LogMessages m_EventLogger = null;

        #endregion

        #region "Flags"

        /// <summary>
        /// Flag raised and lowered by SendToSubscriberThread around each message. When the watchdog
        /// timer finds it set on one of its ticks, it restarts that thread.
        /// </summary>
        private static bool bSendEventInProgress = false;

        #endregion

        #region "Session ticket"

        /// <summary>
        /// Drawn once per process by GenerateServerSessionTicket. ValidateSessionTicket accepts
        /// this value without any list lookup.
        /// </summary>
        private static ulong ulServerSessionTicket = 0;
        /// <summary>
        /// GetClientSessionTicket clears this to 0 on each call and then copies the found record's
        /// ticket into it.
        /// </summary>
        private static ulong ulClientSessionTicket = 0;
        /// <summary>
        /// Counts server-ticket draws, so that GenerateServerSessionTicket draws a ticket only on
        /// its first call and afterwards returns the stored value.
        /// </summary>
        private static int ServerSessionTicketGenerationCount = 0;

        #endregion

        #region "CCardRecord"

        /// <summary>
        /// One monitored client or encoder. Records are found by m_ClientID together with
        /// m_ClientType, and by m_eWinAppType as well only for OPERATOR_GUI clients. A logged-out
        /// record stays in the list with ticket 0 until the next Login for the same key removes it
        /// and adds a fresh one.
        /// </summary>
        public class CMonObjDesc
        {
            public ulong m_ClientID;
            /// <summary>
            /// Part of the lookup key together with m_ClientID, so the same numeric ID under two
            /// client types forms two separate records.
            /// </summary>
            public EVVETIA.GEN.Tools.EVVETIATools.eClientType m_ClientType;
            /// <summary>
            /// Session-level state such as LOGGED_IN, LOGGED_OUT, WAITING_FOR_SERVICE or
            /// NOT_AVAILABLE. Most checks in this class single out LOGGED_OUT and treat every other
            /// value as present.
            /// </summary>
            public EVVETIA.GEN.Tools.EVVETIATools.eClientStatus m_ClientStatus;
            /// <summary>
            /// Local time, set at login; m_LastLogout holds BaseTime until the first real logout
            /// and then the local time of the latest one.
            /// </summary>
            public DateTime m_LastLogin;
            public DateTime m_LastLogout;
            /// <summary>
            /// UTC time of the last heartbeat, pause or resume. The heartbeat timer logs the client
            /// out once now minus this exceeds its timeout, for example 61 s of silence for an OPR
            /// client under the default 60 s.
            /// </summary>
            public DateTime m_LastHeartbeatDetectionUTC;
            /// <summary>
            /// While true, the heartbeat timer skips this record entirely, so neither the heartbeat
            /// timeout nor the ticket expiry applies to it.
            /// </summary>
            public Boolean m_HeartbeatPaused;
            /// <summary>
            /// Filled by ClientRequestEncoder and read back by GetEncoderStatus. AddObject starts
            /// this and m_RequesterName as empty strings.
            /// </summary>
            public String m_ReqComputerName;
            public String m_RequesterName;

            // Tracks when encoders ticket was issued and last validated 
            public ulong m_SessionTicket = 0;
            /// <summary>
            /// UTC time refreshed by every successful ValidateSessionTicket with this record's
            /// ticket. The heartbeat timer logs out a ticketed client when this is older than
            /// TicketExpiryTimeMinutes, for example 1801 s old against the default 30 minutes.
            /// </summary>
            public DateTime m_SessionTicketLastValidation;
            public long m_SiteID = 1;


            /// <summary>
            /// Device-level state such as READY, PROCESSING or LOGGED_OUT, kept apart from
            /// m_ClientStatus. Logout refuses to log out an encoder while this is PROCESSING.
            /// </summary>
            public EVVETIA.GEN.Tools.EVVETIATools.eObjStatus m_eObjectStatus;
            /// <summary>
            /// Part of the lookup key only for OPERATOR_GUI records; the encoder status calls
            /// always store UNDEFINED here.
            /// </summary>
            public EVVETIA.GEN.Tools.EVVETIATools.eWinAppType m_eWinAppType;
            /// <summary>
            /// State of the transaction in m_TransID, set by the encoder calls and by
            /// SetTransStatus; LogoutAutomatic sets it to COMPLETED.
            /// </summary>
            public EVVETIA.GEN.Tools.EVVETIATools.eTransStatus m_eTransStatus;
            /// <summary>
            /// UTC time of the latest encoder request, set by ClientRequestEncoder and, for OPR
            /// clients, by SetClientStatus.
            /// </summary>
            public DateTime m_LastRequestStartTimeUTC;
            /// <summary>
            /// Local time of the latest status or transaction change; GetNext copies it into
            /// TDateTime.
            /// </summary>
            public DateTime m_LastRequest;
            /// <summary>
            /// Cycle count reported by EncoderIsReadyToEncode. GetEncoderStatus compares it with
            /// NumberOfCyclesBeforeCleaning to say whether the encoder needs cleaning.
            /// </summary>
            public int m_CyclesSinceLastCleaning;
            /// <summary>
            /// Set from the CleanEncoder argument of ClientRequestEncoder and cleared again when
            /// the encoder reports ready.
            /// </summary>
            public Boolean m_CleaningEncoderInProgress;
            /// <summary>
            /// For records made by Login this holds the workstation string passed in, and the two
            /// batch heartbeat methods match encoder and PMS records by it.
            /// </summary>
            public String m_ExtraInfo;

            /// <summary>
            /// Web session ID given at Login. OPR heartbeat, pause and resume calls must present
            /// the same value, and both logout paths clear it to an empty string.
            /// </summary>
            public String m_SessionID;
            /// <summary>
            /// Copy of the clientName passed to Login.
            /// </summary>
            public String m_sUniqueName;

            // Transaction Id
            public long m_TransID = 0;

            /// <summary>
            /// When true, the heartbeat timer does not apply ticket expiry to this record, the same
            /// exemption PMS and encoder records always get.
            /// </summary>
            public Boolean m_SkipTicketValidation = false;
        }

        #endregion

        #region "Mutex"
        /// <summary>
        /// Process-wide lock around ListOfMonObj, taken by TakeResource and released by
        /// ReleaseResource. A Mutex is recursive for the thread that owns it, so a method already
        /// holding it can call GetObject or UpdateObject, but every WaitOne needs its own
        /// ReleaseMutex on that same thread.
        /// </summary>
        private static System.Threading.Mutex MutexChangingCollection = new System.Threading.Mutex();
        /// <summary>
        /// Nesting depth of the mutex: TakeResource adds one and ReleaseResource subtracts one.
        /// </summary>
        private static int MutexCounter = 0;
        #endregion

        #region "Timers"

        /// <summary>
        /// The constructor argument is the interval in milliseconds, so each of these timers fires
        /// every 5 s once a handler is attached and it is enabled.
        /// </summary>
        private static System.Timers.Timer CheckSessionTicketExpiryTimer = new System.Timers.Timer(5000);
        /// <summary>
        /// Drives OnTimedEventCheckClientHeartbeat once StartHeartbeatChecker has run.
        /// </summary>
        private static System.Timers.Timer CheckClientHeartbeatTimer = new System.Timers.Timer(5000);
        private static System.Timers.Timer CheckRequestExpiryTimer = new System.Timers.Timer(5000);
        /// <summary>
        /// Drives OnCheckSendEventToMonitoringManagerThreadWatchdogTimer once
        /// StartCheckSendEventToMonitoringManagerThreadWatchdogTimer has run.
        /// </summary>
        private static System.Timers.Timer CheckSendEventToMonitoringManagerThreadWatchdogTimer = new System.Timers.Timer(5000);

        #endregion


        #region "Common cient members"

        #region "Object related"
        public delegate void  MyDelegate();
        // Object ID
        private static ulong ulObjectID = 0;
        // ASP.Net session ID
        private static String sUniqueName = String.Empty;
        // ID for browser instance on the Web Admin Gui.
        private static String sSessionID = String.Empty;
        // Transaction ID
        private static long TransID = 0;
        // Extra client information.
        private static String ExtraInfo = String.Empty;
        #endregion
        #region "DateTime"
        /// <summary>
        /// Marks a logout that has not happened yet. Login puts this in LastLogoutDateTime for a
        /// client that has no record so far.
        /// </summary>
        private static DateTime BaseTime = new DateTime(1990, 1, 1, 0, 0, 0, 0);
        /// <summary>
        /// Returned by GetTDateTime. It starts as the time the class is first used, and GetNext
        /// then overwrites it with the cursor record's m_LastRequest.
        /// </summary>
        private static DateTime TDateTime = DateTime.Now;
        /// <summary>
        /// These static DateTime and client-info fields form the staging area for the next record.
        /// Login sets them and AddObject copies them into a new CMonObjDesc, while GetNext
        /// overwrites several of them with the record under its cursor. Being static, they are
        /// shared by all instances and all threads.
        /// </summary>
        private static DateTime LastLoginDateTime = BaseTime;
        private static DateTime LastLogoutDateTime = BaseTime;
        private static DateTime LastHeartbeatDetectionUTC = DateTime.Now.ToUniversalTime();
        private static DateTime LastRequestStartTimeUTC = DateTime.Now.ToUniversalTime();
        #endregion
        #region "Client info"

        /// <summary>
        /// Ticket for the record about to be added. Login draws a new value only for OPERATOR_GUI,
        /// ADMIN and OPR clients and stages 0 for PMS and encoder clients, and GetNext also overwrites it.
        /// </summary>
        private static ulong SessionTicket = 0;
        private static DateTime SessionTicketLastValidation = DateTime.MinValue;
        private static bool HeartbeatPaused = false;
        private static bool CleaningEncoderInProgress = false;
        private static bool SkipTicketValidation = false;

        #endregion

        #endregion
        #region "Soundbeep"
        /// <summary>
        /// When true, Login and both logout paths play short beep patterns through SymelorSound;
        /// SetActiveSound sets it.
        /// </summary>
        private static bool ActivateSound = false;
        #endregion

        #region "Monitoring Manager"
        private static bool bNotifyMMClientsOnEvent = false;
        #endregion

        #region "Client operational status"
        // Client type
        private static EVVETIA.GEN.Tools.EVVETIATools.eClientType ClientType = EVVETIA.GEN.Tools.EVVETIATools.eClientType.none;
        // Client current status.
        private static EVVETIA.GEN.Tools.EVVETIATools.eClientStatus ClientStatus = EVVETIA.GEN.Tools.EVVETIATools.eClientStatus.ServerNotAvailable;
        // Object status
        private static EVVETIA.GEN.Tools.EVVETIATools.eObjStatus ObjectStatus = EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.none;
        // Transaction status
        private static EVVETIA.GEN.Tools.EVVETIATools.eTransStatus TransStatus = EVVETIA.GEN.Tools.EVVETIATools.eTransStatus.none;
        // Application type
        private static EVVETIA.GEN.Tools.EVVETIATools.eWinAppType WinAppType = EVVETIA.GEN.Tools.EVVETIATools.eWinAppType.none;

        #endregion


        #endregion

        #region "Monitoring Lists"

        /// <summary>
        /// An encoder needs cleaning once its reported cycle count reaches this value, that is 5000
        /// or more with the default. SetNumberOfCyclesBeforeCleaning ignores values of 0 or less.
        /// </summary>
        private static int NumberOfCyclesBeforeCleaning = 5000;
        /// <summary>
        /// Idle lifetime of a ticket in minutes. A ticketed client whose last validation is older
        /// than this is logged out by the heartbeat timer, where 30 minutes is compared as 1800 s.
        /// The setter keeps it above 0.
        /// </summary>
        private static int TicketExpiryTimeMinutes = 30;
        /// <summary>
        /// Zero keeps the per-type heartbeat timeouts of 120 s for ADMIN, 60 s for OPR and 30 s for
        /// the rest. Any positive value replaces all of them for every client type, not only web
        /// clients.
        /// </summary>
        private static double WebClientHeartbeatTimeout = 0;


        #region "Potential Application Clients"

        #endregion

        #region "Current Application Clients"

        /// <summary>
        /// The registry itself, static and created by the first constructor with room for 600
        /// entries before it grows. Every read or write of it goes through TakeResource and
        /// ReleaseResource.
        /// </summary>
        private static ArrayList ListOfMonObj = null;

        private static ArrayList LoggedInEncoders = new ArrayList();

        #endregion
        #endregion


        #endregion

        #endregion

        #region"Constructor and destructor declaration"

        /// <summary>
        /// Reads hostAppName from the application settings, builds the shared logger, and creates
        /// the shared list only if no earlier instance has, so every instance sees the same
        /// records.
        /// </summary>
        public CMonitoringManagerBase()
        {
            try
            {
                String sApp = null;

                AppSettingsReader configurationAppSettings = new AppSettingsReader();

                sApp = ConfigurationManager.AppSettings["hostAppName"] == null ? null : (String)(configurationAppSettings.GetValue("hostAppName", typeof(System.String)));
                // A null or empty setting keeps the default appName.
                if (sApp != null && sApp != String.Empty)
                {
                    appName = sApp;
                }

                m_EventLogger = new EVVETIA.GEN.Tools.LogMessages(appName);

                // The null test makes the list a one-time creation, so constructing another
                // instance never clears the clients already registered.
                if (ListOfMonObj == null)
                {
                    ListOfMonObj = new ArrayList(600);
                }
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB001", ex);

            }
        }

        #endregion


        #region "Private subroutines"

        /// <summary>
        /// Copies the staged static fields into a new CMonObjDesc and appends it. An existing
        /// record for the same key blocks the add unless it is logged out, in which case it is
        /// removed first, so each key keeps at most one record.
        /// </summary>
        private EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes AddObject()
        {
            try
            {
                EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes eRet = EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.Success;
                CMonObjDesc oData = null;
                int iObjectIndex = 0;

                // check is not there already
                oData = GetObject(ulObjectID, ClientType, WinAppType, ref iObjectIndex);
                // A record in any state other than LOGGED_OUT, for example LOGGED_IN or
                // WAITING_FOR_SERVICE, makes the add return SYMELOR_MON_OBJECT_EXIST_BUTLOGGED_OUT
                // without touching the list.
                if (oData != null)
                {
                    if (oData.m_ClientStatus.Equals(EVVETIA.GEN.Tools.EVVETIATools.eClientStatus.LoggedOut) == false)
                    {
                        return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.ObjectExistButLoggedOut;
                    }
                    else
                    {
                        // Delete first.
                        eRet = RemoveObject(ulObjectID, ClientType, WinAppType);
                    }
                }

                // Add object
                oData = new CMonObjDesc();
                // Every field here comes from the static staging values set by Login, so those
                // statics must be filled before this method runs.
                oData.m_ClientID = ulObjectID;
                oData.m_ClientType = ClientType;
                oData.m_ClientStatus = ClientStatus;
                oData.m_SessionTicket = SessionTicket;
                oData.m_SessionTicketLastValidation = SessionTicketLastValidation;
                oData.m_LastLogin = LastLoginDateTime;
                oData.m_LastLogout = LastLogoutDateTime;
                oData.m_LastHeartbeatDetectionUTC = LastHeartbeatDetectionUTC;
                oData.m_HeartbeatPaused = HeartbeatPaused;
                oData.m_ReqComputerName = String.Empty;
                oData.m_RequesterName = String.Empty;
                oData.m_SessionID = sSessionID.ToString();
                oData.m_sUniqueName = sUniqueName.ToString();

                // The request time starts as the current local time, unlike the heartbeat and
                // request-start stamps, which are UTC.
                oData.m_LastRequest = System.DateTime.Now;
                oData.m_CleaningEncoderInProgress = CleaningEncoderInProgress;
                oData.m_LastRequestStartTimeUTC = LastRequestStartTimeUTC;
                oData.m_ExtraInfo = ExtraInfo;
                oData.m_TransID = TransID;
                oData.m_eTransStatus = TransStatus;
                oData.m_eWinAppType = WinAppType;
                oData.m_eObjectStatus = ObjectStatus;
                oData.m_SkipTicketValidation = SkipTicketValidation;

                // Login, the caller, holds the mutex through the whole add; the lookup, the removal
                // and the Add take it again (it is recursive).
                TakeResource();
                ListOfMonObj.Add(oData);
                ReleaseResource();

                return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.Success;
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB048", ex);
            }
            return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.InvalidSessionTicket;
        }

        /// <summary>
        /// The client type must be SYMELOR_MON_ADMIN
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="clientType"></param>
        /// <param name="ulSessionTicket"></param>
        /// <returns></returns>
        public EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes ClientCloseRequest(UInt64 clientId, EVVETIA.GEN.Tools.EVVETIATools.eClientType clientType, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType winAppType, UInt64 ulSessionTicket)
        {
            try
            {
                // Ends a pending encoder request. Only a client in WAITING_FOR_SERVICE, the state
                // ClientRequestEncoder puts OPR clients in, moves back to LOGGED_IN. A missing
                // record and any other state each get their own code.
                EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes eRet = EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.UnmanagedError;
                CMonObjDesc oData = null;
                int iObjectIndex = 0;

                // Check ticket
                if (ValidateSessionTicket(ulSessionTicket) == true)
                {
                    // check is not there already
                    oData = GetObject(clientId, clientType, winAppType, ref iObjectIndex);
                    // No record for this client ID, type and app type.
                    if (oData == null)
                    {
                        return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.ClientNotRegistered;
                    }
                    else
                        if (oData.m_ClientStatus.Equals(EVVETIA.GEN.Tools.EVVETIATools.eClientStatus.WaitingServiceResponse) == false)
                        {
                            return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.NoRequestMade;
                        }
                        else // Update status
                        {
                            // SetClientStatus looks the record up again, stores the new status and
                            // queues a status-change message.
                            eRet = SetClientStatus(clientId, clientType, winAppType, EVVETIA.GEN.Tools.EVVETIATools.eClientStatus.LoggedIn);
                        }
                }
                else
                {
                    eRet = EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.InvalidSessionTicket;
                }
                return eRet;
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB022", ex);
            }
            return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.UnmanagedError;
        }

        /// <summary>
        /// The client type must be SYMELOR_MON_PMS or SYMELOR_MON_OPR
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="clientType"></param>
        /// <param name="EncID"></param>
        /// <param name="ulSessionTicket"></param>
        /// <returns></returns>
        public EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes ClientRequestEncoder(UInt64 clientId, EVVETIA.GEN.Tools.EVVETIATools.eClientType clientType, UInt64 EncID, long TransID, String ReqComputerName, String RequesterName, Boolean CleanEncoder, UInt64 ulSessionTicket)
        {
            try
            {
                // Records who asked for an encoder, marks the encoder as processing the
                // transaction and, for OPR callers, moves the caller to WAITING_FOR_SERVICE. The
                // ticket is checked here and again inside EncoderIsProcessingRequest, which also
                // refreshes its validation time.
                EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes eRet = EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.UnmanagedError;
                CMonObjDesc oData = null;
                int iObjectIndex = 0;

                // Check ticket
                if (ValidateSessionTicket(ulSessionTicket) == true)
                {
                    // Update encoder info
                    oData = GetObject(EncID, EVVETIA.GEN.Tools.EVVETIATools.eClientType.EncoderClient, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType.none, ref iObjectIndex);
                    // The requester fields are set on the encoder's record only when it exists; the
                    // encoder status step below runs either way.
                    if (oData != null)
                    {
                        oData.m_ReqComputerName = ReqComputerName;
                        oData.m_RequesterName = RequesterName;
                        oData.m_LastRequestStartTimeUTC = DateTime.Now.ToUniversalTime();
                        oData.m_CleaningEncoderInProgress = CleanEncoder;
                        UpdateObject(oData, iObjectIndex);
                    }

                    // EncoderIsProcessingRequest looks up the DEV_ENCODER record for EncID and
                    // returns SYMELOR_MON_ENCODER_NOT_REGISTERED when there is none.
                    eRet = EncoderIsProcessingRequest(EncID, TransID, ulSessionTicket);

                    // For OPR callers the client-status result is returned in place of the encoder
                    // result.
                    if (clientType == EVVETIA.GEN.Tools.EVVETIATools.eClientType.WebClient)
                    {
                        return  SetClientStatus(clientId, clientType, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType.none, EVVETIA.GEN.Tools.EVVETIATools.eClientStatus.WaitingServiceResponse);
                    }
                    return eRet;
                }
                return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.InvalidSessionTicket;
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB029", ex);
            }
            return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.InvalidSessionTicket;
        }

        /// <summary>
        /// Passes an empty session ID, so for an OPR client this overload succeeds only when the
        /// record's m_SessionID is empty too.
        /// </summary>
        public EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes ClientSignalHeartbeat(UInt64 clientId, EVVETIA.GEN.Tools.EVVETIATools.eClientType clientType, UInt64 ulSessionTicket)
        {
            return ClientSignalHeartbeat(clientId, clientType, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType.none, String.Empty, ulSessionTicket);
        }

        /// <summary>
        /// The client type must be SYMELOR_MON_OPERATOR_GUI or SYMELOR_MON_PROD_MNGT_SYS
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="clientType"></param>
        /// <param name="ulSessionTicket"></param>
        /// <returns></returns>
        public EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes ClientSignalHeartbeat(UInt64 clientId, EVVETIA.GEN.Tools.EVVETIATools.eClientType clientType, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType winAppType, String sessionID, UInt64 ulSessionTicket)
        {
            try
            {
                // Refreshes m_LastHeartbeatDetectionUTC for a registered, logged-in client.
                // DEV_ENCODER and PMS callers need no ticket. Other types are checked by
                // ValidateSessionTicketOnClientSignalHeartbeat, which searches client records
                // only, so the server ticket is not accepted on this path.
                EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes eRet = EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.UnmanagedError;
                CMonObjDesc oData = null;
                int iObjectIndex = 0;
                bool bSessionTicketIsRequired = true;

                // Encoders and PMS skip the ticket check, so their heartbeat passes even with
                // ticket 0.
                if (clientType == EVVETIA.GEN.Tools.EVVETIATools.eClientType.EncoderClient || clientType == EVVETIA.GEN.Tools.EVVETIATools.eClientType.PMSClient)
                {
                    bSessionTicketIsRequired = false;
                }

                // Check ticket
                if ((bSessionTicketIsRequired == false) || (ValidateSessionTicketOnClientSignalHeartbeat(ulSessionTicket) == true))
                {
                    // check is not there already
                    oData = GetObject(clientId, clientType, winAppType, ref iObjectIndex);
                    if (oData == null)
                    {
                        // The not-registered code depends on the type: PMS and DEV_ENCODER get
                        // their own codes, and every other type gets the generic client code.
                        switch (clientType)
                        {
                            case EVVETIA.GEN.Tools.EVVETIATools.eClientType.WindowsClient:
                            case EVVETIA.GEN.Tools.EVVETIATools.eClientType.AdminClient:
                            case EVVETIA.GEN.Tools.EVVETIATools.eClientType.WebClient:
                            case EVVETIA.GEN.Tools.EVVETIATools.eClientType.PICClient:
                                return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.ClientNotRegistered;
                            case EVVETIA.GEN.Tools.EVVETIATools.eClientType.PMSClient:
                                return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.PMSNotRegistered;
                            case EVVETIA.GEN.Tools.EVVETIATools.eClientType.EncoderClient:
                                return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.EncoderNotRegistered;
                            default:
                                return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.ClientNotRegistered;
                        }
                    }
                    else
                        if (oData.m_ClientStatus == EVVETIA.GEN.Tools.EVVETIATools.eClientStatus.LoggedOut)
                        {
                            return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.ClientNotRegistered;
                        }

                    // An OPR client must also present the session ID stored at Login. A mismatch,
                    // for example another browser session, is reported as not registered and
                    // leaves the heartbeat time unchanged.
                    if (clientType == EVVETIA.GEN.Tools.EVVETIATools.eClientType.WebClient && oData.m_SessionID != sessionID)
                    {
                        eRet = EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.ClientNotRegistered;
                    }
                    else
                    {
                        oData.m_LastHeartbeatDetectionUTC = DateTime.Now.ToUniversalTime();
                        // oData is the list's own object, so the assignment above has already
                        // changed the stored record; UpdateObject puts the same reference back at
                        // its index.
                        UpdateObject(oData, iObjectIndex);
                        eRet = EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.Success;
                    }
                }
                else
                {
                    // A rejected ticket gives SYMELOR_MON_CLIENT_STATUS_NOT_AVAILABLE here, while
                    // most other methods return SYMELOR_MON_IVALID_SESSIONTICKET.
                    eRet = EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.ClientStatusNotAvailable;
                }
                return eRet;
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB011", ex);
            }
            return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.UnmanagedError;
        }

        /// <summary>
        /// The client type must be SYMELOR_MON_ADMIN, SYMELOR_MON_OPR, SYMELOR_MON_PMS or SYMELOR_MON_OPERATOR_GUI or SYMELOR_MON_PROD_MNGT_SYS
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="clientType"></param>
        /// <param name="ulSessionTicket"></param>
        /// <returns></returns>
        public EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes ClientUnavailable(UInt64 clientId, EVVETIA.GEN.Tools.EVVETIATools.eClientType clientType, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType winAppType, UInt64 ulSessionTicket)
        {
            try
            {
                // Marks the client NOT_AVAILABLE. It is still counted by GetLoggedClientQty and
                // watched by the heartbeat timer, because both of them exclude only LOGGED_OUT.
                if (ValidateSessionTicket(ulSessionTicket) == true)
                {
                    return SetClientStatus(clientId, clientType, winAppType, EVVETIA.GEN.Tools.EVVETIATools.eClientStatus.NotAvailable);
                }
                return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.InvalidSessionTicket;
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB023", ex);
            }
            return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.UnmanagedError;
        }


        /// <summary>
        /// The client type must be SYMELOR_MON_DEV_ENCODER
        /// </summary>
        /// <param name="sWorkstationName"></param>
        /// <param name="ulSessionTicket"></param>
        /// <returns></returns>
        public EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes EncoderBatchSignalHeartbeat(String sWorkstationName, UInt64 ulSessionTicket)
        {
            try
            {
                // Refreshes the heartbeat of every DEV_ENCODER record whose m_ExtraInfo equals
                // sWorkstationName, which is the workstation string given at Login. The fields are
                // set directly on the list's objects while the mutex is held.
                if (ValidateSessionTicket(ulSessionTicket) == true)
                {
                    TakeResource();
                    EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes eRet = EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.Success;
                    foreach (CMonObjDesc SearchData in ListOfMonObj)
                    {
                        if (SearchData.m_ClientType == EVVETIA.GEN.Tools.EVVETIATools.eClientType.EncoderClient)
                        {
                            if (SearchData.m_ExtraInfo == sWorkstationName)
                            {
                                // A matching record that is logged out or unavailable makes the result
                                // SYMELOR_MON_ENCODER_NOT_REGISTERED; the scan goes on, so the live
                                // encoders after it are refreshed too.
                                if ((SearchData.m_ClientStatus == EVVETIA.GEN.Tools.EVVETIATools.eClientStatus.LoggedOut) ||
                                    (SearchData.m_ClientStatus == EVVETIA.GEN.Tools.EVVETIATools.eClientStatus.ServerNotAvailable) ||
                                    (SearchData.m_ClientStatus == EVVETIA.GEN.Tools.EVVETIATools.eClientStatus.NotAvailable))
                                {
                                    eRet = EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.EncoderNotRegistered;
                                    continue;
                                }
                                // Update status
                                SearchData.m_LastHeartbeatDetectionUTC = DateTime.Now.ToUniversalTime();
                            }
                        }
                    }
                    // Success also when no record matched the workstation name.
                    return eRet;
                }
                return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.InvalidSessionTicket;
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB033", ex);
            }
            finally
            {
                ReleaseResource();
            }
            return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.InvalidSessionTicket;
        }

        /// <summary>
        /// The client type must be SYMELOR_MON_DEV_ENCODER
        /// </summary>
        /// <param name="ulSessionTicket"></param>
        /// <returns></returns>
        public ArrayList EncoderGetAllLoggedIn(UInt64 ulSessionTicket)
        {
            try
            {
                if (ValidateSessionTicket(ulSessionTicket) == true)
                {
                    LoggedInEncoders.Clear();
                    TakeResource();
                    return LoggedInEncoders;
                }
                return null;
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB040", ex);
            }
            finally
            {
                ReleaseResource();
            }
            return null;
        }

        public EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes EncoderIsBusy(UInt64 EncID, UInt64 ulSessionTicket)
        {
            try
            {
                // Sets the encoder's object status to BUSY through SetObjectStatus, which also
                // stamps m_LastRequest and queues a status message. An unknown encoder gives
                // SYMELOR_MON_NOT_REGISTERED.
                if (ValidateSessionTicket(ulSessionTicket) == true)
                {
                    return SetObjectStatus(EncID, EVVETIA.GEN.Tools.EVVETIATools.eClientType.EncoderClient, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType.none, EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.Busy);
                }
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB037", ex);
            }
            return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.InvalidSessionTicket;
        }

        public EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes EncoderIsFaulty(UInt64 EncID, UInt64 ulSessionTicket)
        {
            try
            {
                // Same path as EncoderIsBusy with FAULTY. The state lasts until another status
                // call, such as EncoderIsReadyToEncode, overwrites it.
                if (ValidateSessionTicket(ulSessionTicket) == true)
                {
                    return SetObjectStatus(EncID, EVVETIA.GEN.Tools.EVVETIATools.eClientType.EncoderClient, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType.none, EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.Faulty);
                }
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB034", ex);
            }
            return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.InvalidSessionTicket;
        }

        public EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes EncoderIsProcessingCardReadingEncodingStarted(long EncID, long pTransID, UInt64 ulSessionTicket)
        {
            try
            {
                // EncID arrives as long and is cast to UInt64 for the lookup below. The cast is
                // unchecked, so a negative ID becomes a very large unsigned value, for example -1
                // becomes UInt64.MaxValue.
                if (ValidateSessionTicket(ulSessionTicket) == true)
                {
                    CMonObjDesc oData = null;
                    int iObjectIndex = 0;

                    oData = GetObject((UInt64)EncID, EVVETIA.GEN.Tools.EVVETIATools.eClientType.EncoderClient, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType.none, ref iObjectIndex);
                    if (oData == null)
                    {
                        return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.EncoderNotRegistered;
                    }

                    // Object status and transaction status change together here and the
                    // transaction ID is replaced, so GetTransactionStatus for the new ID now finds
                    // this encoder.
                    oData.m_eObjectStatus = EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.ProcReqCardReadEncStarted;
                    oData.m_LastRequest = System.DateTime.Now;
                    oData.m_eTransStatus = EVVETIA.GEN.Tools.EVVETIATools.eTransStatus.TransPendingCardReadEncStarted;
                    oData.m_TransID = pTransID;
                    // Forced to UNDEFINED, the app type every encoder lookup in this class passes.
                    oData.m_eWinAppType = EVVETIA.GEN.Tools.EVVETIATools.eWinAppType.none;
                    UpdateObject(oData, iObjectIndex);
                    // Notify MM
                    SendMessageToMonitoringManager(1);
                    return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.Success;
                }
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB041A", ex);
            }
            return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.InvalidSessionTicket;
        }

        public EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes EncoderIsProcessingData(UInt64 EncID, UInt64 ulSessionTicket)
        {
            try
            {
                // Sets PROCESSING like EncoderIsProcessingRequest but leaves the transaction ID
                // and transaction status as they were. While the status is PROCESSING, Logout for
                // this encoder returns SYMELOR_MON_ENCODER_IS_MANAGING_PREVIOUS_REQUEST.
                if (ValidateSessionTicket(ulSessionTicket) == true)
                {
                    return SetObjectStatus(EncID, EVVETIA.GEN.Tools.EVVETIATools.eClientType.EncoderClient, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType.none, EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.ProcReq);
                }
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB037", ex);
            }
            return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.InvalidSessionTicket;
        }

        public EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes EncoderIsProcessingRequest(UInt64 EncID, long pTransID, UInt64 ulSessionTicket)
        {
            try
            {
                if (ValidateSessionTicket(ulSessionTicket) == true)
                {
                    // Marks the encoder PROCESSING with transaction status IN_PROGRESS and the
                    // caller's transaction ID. ClientRequestEncoder calls this after filling in
                    // the requester fields.
                    CMonObjDesc oData = null;
                    int iObjectIndex = 0;

                    oData = GetObject(EncID, EVVETIA.GEN.Tools.EVVETIATools.eClientType.EncoderClient, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType.none, ref iObjectIndex);
                    if (oData == null)
                    {
                        return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.EncoderNotRegistered;
                    }

                    // PROCESSING is the one object status that makes Logout refuse this encoder,
                    // so the encoder cannot be logged out by Logout until a later status call
                    // replaces it.
                    oData.m_eObjectStatus = EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.ProcReq;
                    oData.m_LastRequest = System.DateTime.Now;
                    oData.m_eTransStatus = EVVETIA.GEN.Tools.EVVETIATools.eTransStatus.TransPending;
                    oData.m_TransID = pTransID;
                    oData.m_eWinAppType = EVVETIA.GEN.Tools.EVVETIATools.eWinAppType.none;
                    UpdateObject(oData, iObjectIndex);
                    // Notify MM
                    SendMessageToMonitoringManager(1);
                    return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.Success;
                }
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB035", ex);
            }
            return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.InvalidSessionTicket;
        }

        public EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes EncoderIsProcessingRequestRemoveCard(long EncID, long pTransID, UInt64 ulSessionTicket)
        {
            try
            {
                if (ValidateSessionTicket(ulSessionTicket) == true)
                {
                    CMonObjDesc oData = null;
                    int iObjectIndex = 0;

                    oData = GetObject((UInt64)EncID, EVVETIA.GEN.Tools.EVVETIATools.eClientType.EncoderClient, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType.none, ref iObjectIndex);
                    if (oData == null)
                    {
                        return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.EncoderNotRegistered;
                    }

                    // The remove-card state has its own object and transaction statuses. It does
                    // not block Logout, GetObjectStatusMessage shows it as processing, and the
                    // encoder table of GetObjStatusMessage has no entry for it, so that method
                    // gives an empty string.
                    oData.m_eObjectStatus = EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.ProcReqRemoveCard;
                    oData.m_LastRequest = System.DateTime.Now;
                    oData.m_eTransStatus = EVVETIA.GEN.Tools.EVVETIATools.eTransStatus.TransPendingRemoveCard;
                    oData.m_TransID = pTransID;
                    oData.m_eWinAppType = EVVETIA.GEN.Tools.EVVETIATools.eWinAppType.none;
                    UpdateObject(oData, iObjectIndex);
                    // Notify MM
                    SendMessageToMonitoringManager(1);
                    return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.Success;
                }
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB041", ex);
            }
            return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.InvalidSessionTicket;
        }

        public EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes EncoderIsReadyToEncode(UInt64 EncID, int CyclesSinceLastCleaning, UInt64 ulSessionTicket)
        {
            try
            {
                if (ValidateSessionTicket(ulSessionTicket) == true)
                {
                    CMonObjDesc oData = null;
                    int iObjectIndex = 0;

                    oData = GetObject(EncID, EVVETIA.GEN.Tools.EVVETIATools.eClientType.EncoderClient, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType.none, ref iObjectIndex);
                    if (oData == null)
                    {
                        return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.EncoderNotRegistered;
                    }

                    // An encoder already logged out at the device level cannot go back to READY
                    // through this call and is reported as not registered.
                    if (oData.m_eObjectStatus == EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.LoggedOut)
                    {
                        return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.EncoderNotRegistered;
                    }

                    oData.m_eObjectStatus = EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.Ready;
                    oData.m_LastRequest = System.DateTime.Now;
                    oData.m_eWinAppType = EVVETIA.GEN.Tools.EVVETIATools.eWinAppType.none;
                    // Stored for GetEncoderStatus, which compares it with
                    // NumberOfCyclesBeforeCleaning.
                    oData.m_CyclesSinceLastCleaning = CyclesSinceLastCleaning;
                    // Reaching READY ends any cleaning flagged by ClientRequestEncoder.
                    oData.m_CleaningEncoderInProgress = false;
                    UpdateObject(oData, iObjectIndex);

                    // Notify MM
                    SendMessageToMonitoringManager(1);

                    return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.Success;
                }
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB038", ex);
            }
            return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.InvalidSessionTicket;
        }

        public EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes EncoderIsStarting(UInt64 EncID)
        {
            try
            {
                // No ticket is asked for, so a device can report STARTING before it holds one. An
                // unregistered encoder still gets SYMELOR_MON_NOT_REGISTERED.
                return SetObjectStatus(EncID, EVVETIA.GEN.Tools.EVVETIATools.eClientType.EncoderClient, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType.none, EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.Starting);
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB036", ex);
            }
            return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.InvalidSessionTicket;
        }

        private ulong GenerateServerSessionTicket()
        {
            try
            {
                // Only the first call draws a ticket; later calls skip this block and return the
                // stored value.
                if (ServerSessionTicketGenerationCount == 0)
                {
                    ulServerSessionTicket = GenerateSessionTicket(0, String.Empty, EVVETIA.GEN.Tools.EVVETIATools.eClientType.none, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType.none);
                    // We want the session ticket to stay the same until we restart the service
                    ServerSessionTicketGenerationCount++;
                }
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB042", ex);
            }
            return ulServerSessionTicket;
        }

        private ulong GenerateSessionTicket(ulong clientId, String workstation, EVVETIA.GEN.Tools.EVVETIATools.eClientType clientType, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType winAppType)
        {
            try
            {
                // Fills 8 bytes from the cryptographic random generator and reads them as one
                // UInt64, so a ticket can take any value in the 64-bit range except 0.
                byte[] data = new byte[8];
                ulong sessionTicket = 0;
                using (System.Security.Cryptography.RNGCryptoServiceProvider rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
                {
                    // Zero means "no ticket", so draw again in that case
                    while (sessionTicket == 0)
                    {
                        rng.GetBytes(data);
                        sessionTicket = BitConverter.ToUInt64(data, 0);
                    }
                }
                return sessionTicket;
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB059", ex);
            }
            // Returns 0, the value meaning no ticket, if the generator fails;
            // ValidateSessionTicket rejects 0.
            return 0;
        }

        /// <summary>
        /// Returns the session ticket for client
        /// </summary>
        /// <param name="clientID"></param>
        /// <param name="clientType"></param>
        /// <param name="ulSessionTicket"></param>
        /// <returns></returns>
        public ulong GetClientSessionTicket(UInt64 clientID, EVVETIA.GEN.Tools.EVVETIATools.eClientType clientType, ref UInt64 ulSessionTicket)
        {
            return GetClientSessionTicket(clientID, clientType, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType.none, ref ulSessionTicket);
        }

        /// <summary>
        /// Returns the session ticket for client
        /// </summary>
        /// <param name="clientID"></param>
        /// <param name="clientType"></param>
        /// <param name="ulSessionTicket"></param>
        /// <returns></returns>
        public ulong GetClientSessionTicket(UInt64 clientID, EVVETIA.GEN.Tools.EVVETIATools.eClientType clientType, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType winAppType, ref UInt64 ulSessionTicket)
        {
            try
            {
                CMonObjDesc oData = null;
                int iObjectIndex = 0;

                // Cleared first, so a rejected ticket or an unknown client leaves 0 in
                // ulClientSessionTicket, while a found record leaves its ticket there.
                ulClientSessionTicket = 0;

                // The return value is a status, not the ticket: 0 when the ticket is rejected and
                // when the lookup succeeds, the NOT_REGISTERED code as a number when no record
                // matches, and 1 after an exception.
                if (ValidateSessionTicket(ulSessionTicket) == true)
                {
                    oData = GetObject(clientID, clientType, winAppType, ref iObjectIndex);
                    if (oData == null)
                    {
                        return (UInt64)EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.NotRegistered;
                    }
                    else
                    {
                        ulClientSessionTicket = oData.m_SessionTicket;
                    }
                    return 0;
                }
                return 0;
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB010", ex);
            }
            return 1;
        }

        /// <summary>
        /// Returns the staged ClientStatus, which Login sets to LOGGED_IN and GetNext overwrites
        /// with the cursor record's status.
        /// </summary>
        public EVVETIA.GEN.Tools.EVVETIATools.eClientStatus GetClientStatus(UInt64 ulSessionTicket)
        {
            if (ValidateSessionTicket(ulSessionTicket) == false)
            {
                return EVVETIA.GEN.Tools.EVVETIATools.eClientStatus.ServerNotAvailable;
            }
            return ClientStatus;
        }

        public ulong GetClientStatus(UInt64 clientId, ref long retStatus, EVVETIA.GEN.Tools.EVVETIATools.eClientType clientType, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType winAppType, UInt64 ulSessionTicket)
        {
            try
            {
                // On success the record's client status is written into retStatus as its enum
                // number and 0 is returned. Every other outcome returns an eMonRetCodes value cast
                // to ulong and leaves retStatus untouched.
                if (ValidateSessionTicket(ulSessionTicket) == true)
                {
                    CMonObjDesc oData = null;
                    int iObjectIndex = 0;

                    oData = GetObject(clientId, clientType, winAppType, ref iObjectIndex);
                    if (oData == null)
                    {
                        return (UInt64)EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.NotRegistered;
                    }
                    retStatus = (int)oData.m_ClientStatus;
                    return 0;
                }
                else
                {
                    return (UInt64)EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.InvalidSessionTicket;
                }
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB014", ex);
            }
            return (UInt64)EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.UnmanagedError;
        }

        public ulong GetClientStatus(UInt64 clientId, EVVETIA.GEN.Tools.EVVETIATools.eClientType clientType, UInt64 ulSessionTicket)
        {
            UInt64 retCode = (UInt64)EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.InvalidSessionTicket;
            
            try
            {
                if (ValidateSessionTicket(ulSessionTicket) == true)
                {
                    int iObjectIndex = 0;

                    // Only tells whether a record exists for the ID and type with app type
                    // UNDEFINED, which for OPERATOR_GUI clients finds only records stored with
                    // that app type. The result is 0 if found and the NOT_REGISTERED code if not.
                    if (GetObject(clientId, clientType, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType.none, ref iObjectIndex) != null)
                    {
                        retCode = 0;
                    }
                    else
                    {
                        retCode = (UInt64)EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.NotRegistered;
                    }
                    return retCode;
                }
                else
                {
                    return retCode;
                }
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB015", ex);
            }
            return (UInt64)EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.InvalidSessionTicket;
        }

        public String GetClientStatusMessage(EVVETIA.GEN.Tools.EVVETIATools.eClientStatus eStatus, UInt64 ulSessionTicket)
        {
            try
            {
                if (ValidateSessionTicket(ulSessionTicket) == true)
                {
                    // Statuses outside this switch, and a rejected ticket, fall through to an
                    // empty string.
                    switch (eStatus)
                    {
                        case EVVETIA.GEN.Tools.EVVETIATools.eClientStatus.LoggedIn:
                            return "Logged IN";
                        case EVVETIA.GEN.Tools.EVVETIATools.eClientStatus.LoggedOut:
                            return "Logged OUT";
                        case EVVETIA.GEN.Tools.EVVETIATools.eClientStatus.WaitingServiceResponse:
                            return "Waiting for Service...";
                        case EVVETIA.GEN.Tools.EVVETIATools.eClientStatus.NotAvailable:
                        case EVVETIA.GEN.Tools.EVVETIATools.eClientStatus.ServerNotAvailable:
                            return "N/A";
                    }
                }
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB017", ex);
            }
            return String.Empty;
        }

        /// <summary>
        /// Like the other getters without a client key, returns the staged static value, here the
        /// type from the last Login or from the GetNext cursor record.
        /// </summary>
        public EVVETIA.GEN.Tools.EVVETIATools.eClientType GetClientType(UInt64 ulSessionTicket)
        {
            if (ValidateSessionTicket(ulSessionTicket) == false)
            {
                return EVVETIA.GEN.Tools.EVVETIATools.eClientType.none;
            }
            return ClientType;
        }

        public ulong GetEncoderStatus(UInt64 encoderId,
                                        ref long retStatus,
                                        ref String ReqComputerName,
                                        ref String RequesterName,
                                        ref Boolean DoesEncoderNeedCleaning,
                                        UInt64 ulSessionTicket)
        {
            try
            {

                // Copies an encoder record's object status, requester fields and cleaning need
                // into the ref parameters and returns 0. For an unknown encoder they are left
                // untouched and SYMELOR_MON_ENCODER_NOT_REGISTERED is returned.
                CMonObjDesc oData = null;
                int iObjectIndex = 0;

                oData = GetObject(encoderId, EVVETIA.GEN.Tools.EVVETIATools.eClientType.EncoderClient, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType.none, ref iObjectIndex);
                if (oData == null)
                {
                    return (UInt64)EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.EncoderNotRegistered;
                }

                retStatus = (int)oData.m_eObjectStatus;

                ReqComputerName = oData.m_ReqComputerName;
                RequesterName = oData.m_RequesterName;
                // A count below the limit means no cleaning is needed: with the default 5000, a
                // count of 4999 gives false and 5000 gives true.
                if (oData.m_CyclesSinceLastCleaning < NumberOfCyclesBeforeCleaning)
                {
                    DoesEncoderNeedCleaning = false;
                }
                else
                {
                    DoesEncoderNeedCleaning = true;
                }


                return 0;
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB016", ex);
            }
            return (UInt64)EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.UnmanagedError;
        }

        public String GetExtraInfo(UInt64 clientID, EVVETIA.GEN.Tools.EVVETIATools.eClientType clientType, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType winAppType, UInt64 ulSessionTicket)
        {
            try
            {
                String sRet = String.Empty;
                if (ValidateSessionTicket(ulSessionTicket) == true)
                {
                    CMonObjDesc oData = null;
                    int iObjectIndex = 0;

                    oData = GetObject(clientID, clientType, winAppType, ref iObjectIndex);
                    // An unknown client and a rejected ticket both give an empty string, the same
                    // value as a record whose m_ExtraInfo is empty.
                    if (oData != null)
                    {
                        sRet = oData.m_ExtraInfo;
                    }
                    return sRet;
                }
                else
                {
                    return String.Empty;
                }
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB019", ex);
            }
            return String.Empty;
        }

        public EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes GetFirst(UInt64 ulSessionTicket)
        {
            try
            {
                if (ValidateSessionTicket(ulSessionTicket) == true)
                {
                    CMonObjDesc SearchData = new CMonObjDesc();
                    // GetNext with null moves the cursor to the first record and copies its fields
                    // into the static staging values that GetObjectID, GetClientType and the other
                    // getters without a client key return. An empty list gives
                    // SYMELOR_MON_IVALID_SESSIONTICKET, the same code as a rejected ticket.
                    if (GetNext(null) != null)
                    {
                        return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.Success;
                    }
                    else
                    {
                        return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.InvalidSessionTicket;
                    }
                }
                else
                {
                    return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.InvalidSessionTicket;
                }
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB025", ex);
            }
            return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.UnmanagedError;
        }

        /// <summary>
        /// Returns a client last login date time.
        /// </summary>
        /// <param name="clientID"></param>
        /// <param name="clientType"></param>
        /// <param name="ulSessionTicket"></param>
        /// <returns></returns>
        public DateTime GetLastLoginDateTime(UInt64 clientID, EVVETIA.GEN.Tools.EVVETIATools.eClientType clientType, UInt64 ulSessionTicket)
        {
            // With app type UNDEFINED, an OPERATOR_GUI record is found here only if it was stored
            // with that app type.
            return GetLastLoginDateTime(clientID, clientType, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType.none, ulSessionTicket);
        }

        /// <summary>
        /// Returns a client last login date time.
        /// </summary>
        /// <param name="clientID"></param>
        /// <param name="clientType"></param>
        /// <param name="ulSessionTicket"></param>
        /// <returns></returns>
        public DateTime GetLastLoginDateTime(UInt64 clientID, EVVETIA.GEN.Tools.EVVETIATools.eClientType clientType, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType winAppType, UInt64 ulSessionTicket)
        {
            // DateTime.MinValue is returned for a rejected ticket, an unknown client or an error;
            // a found record gives its local login time.
            DateTime oRetVal = DateTime.MinValue;

            try
            {
                CMonObjDesc oData = null;
                int iObjectIndex = 0;

                if (ValidateSessionTicket(ulSessionTicket) == false)
                {
                    return oRetVal;
                }

                oData = GetObject(clientID, clientType, winAppType, ref iObjectIndex);
                if (oData != null)
                {
                    oRetVal = oData.m_LastLogin;
                }
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB012", ex);
            }

            return oRetVal;
        }

        /// <summary>
        /// Returns a client last logout date time.
        /// </summary>
        /// <param name="clientID"></param>
        /// <param name="clientType"></param>
        /// <param name="ulSessionTicket"></param>
        /// <returns></returns>
        public DateTime GetLastLogoutDateTime(UInt64 clientID, EVVETIA.GEN.Tools.EVVETIATools.eClientType clientType, UInt64 ulSessionTicket)
        {
            return GetLastLogoutDateTime(clientID, clientType, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType.none, ulSessionTicket);
        }

        /// <summary>
        /// Returns a client last logout date time.
        /// </summary>
        /// <param name="clientID"></param>
        /// <param name="clientType"></param>
        /// <param name="ulSessionTicket"></param>
        /// <returns></returns>
        public DateTime GetLastLogoutDateTime(UInt64 clientID, EVVETIA.GEN.Tools.EVVETIATools.eClientType clientType, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType winAppType, UInt64 ulSessionTicket)
        {
            DateTime oRetVal = DateTime.MinValue;

            try
            {
                CMonObjDesc oData = null;
                int iObjectIndex = 0;

                if (ValidateSessionTicket(ulSessionTicket) == false)
                {
                    return oRetVal;
                }

                oData = GetObject(clientID, clientType, winAppType, ref iObjectIndex);
                if (oData != null)
                {
                    // A client that has never logged out holds BaseTime here, not
                    // DateTime.MinValue, so the two values tell an unknown client from one that
                    // has not logged out yet.
                    oRetVal = oData.m_LastLogout;
                }
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB013", ex);
            }

            return oRetVal;
        }

        public int GetLoggedClientQty(UInt64 ulSessionTicket)
        {
            try
            {
                TakeResource();  // before the ticket check: finally releases it on every path
                if (ValidateSessionTicket(ulSessionTicket) == true)
                {
                    int iRetVal = 0;
                    foreach (CMonObjDesc SearchData in ListOfMonObj)
                    {
                        // Counts every record that is not LOGGED_OUT, so clients and encoders in
                        // NOT_AVAILABLE or WAITING_FOR_SERVICE are included.
                        if (SearchData.m_ClientStatus != EVVETIA.GEN.Tools.EVVETIATools.eClientStatus.LoggedOut)
                        {
                            iRetVal++;
                        }
                    }
                    return iRetVal;
                }
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB021", ex);
            }
            finally
            {
                ReleaseResource();
            }
            return 0;
        }


        public DataTable GetMonObjectList(UInt64 ulSessionTicket)
        {
            DataSet retDS = new DataSet();
            DataTable retVal = new DataTable();
            String message1 = String.Empty;
            String message2 = String.Empty;
            String message3 = String.Empty;
            String message4 = String.Empty;
            int iCounter = 0;

            try
            {
                TakeResource();  // before the ticket check: finally releases it on every path
                if (ValidateSessionTicket(ulSessionTicket) == true)
                {
                    // Builds a table of four Int32 columns with one row per record, in list order,
                    // while the mutex is held.
                    DataColumn objColumn = new DataColumn();
                    objColumn.ColumnName = "OBJECT_ID";
                    objColumn.DataType = System.Type.GetType("System.Int32");
                    objColumn.ReadOnly = true;
                    objColumn.Unique = false;
                    retVal.Columns.Add(objColumn);

                    objColumn = new DataColumn();
                    objColumn.ColumnName = "OBJECT_TYPE";
                    objColumn.DataType = System.Type.GetType("System.Int32");
                    objColumn.ReadOnly = true;
                    objColumn.Unique = false;
                    retVal.Columns.Add(objColumn);

                    objColumn = new DataColumn();
                    objColumn.ColumnName = "OBJECT_WINAPPTYPE";
                    objColumn.DataType = System.Type.GetType("System.Int32");
                    objColumn.ReadOnly = true;
                    objColumn.Unique = false;
                    retVal.Columns.Add(objColumn);

                    objColumn = new DataColumn();
                    objColumn.ColumnName = "OBJECT_STATUS";
                    objColumn.DataType = System.Type.GetType("System.Int32");
                    objColumn.ReadOnly = true;
                    objColumn.Unique = false;
                    retVal.Columns.Add(objColumn);

                    foreach (CMonObjDesc SearchData in ListOfMonObj)
                    {
                        // The four message strings capture the row being built, so if a conversion
                        // throws, the catch below logs the row count and the fields read so far.
                        message1 = String.Empty;
                        message2 = String.Empty;
                        message3 = String.Empty;
                        message4 = String.Empty;
                        iCounter++;

                        DataRow NewRow = retVal.NewRow();
                        message1 = "OBJECT_ID: " + SearchData.m_ClientID.ToString();
                        // Convert.ToInt32 throws OverflowException for an ID above Int32.MaxValue,
                        // for example 3000000000, and that ends the whole table with null after
                        // logging.
                        NewRow["OBJECT_ID"] = Convert.ToInt32(SearchData.m_ClientID);
                        message2 = "OBJECT_TYPE: " + SearchData.m_ClientType.ToString();
                        NewRow["OBJECT_TYPE"] = Convert.ToInt32(SearchData.m_ClientType);
                        message3 = "OBJECT_WINAPPTYPE: " + SearchData.m_eWinAppType.ToString();
                        NewRow["OBJECT_WINAPPTYPE"] = Convert.ToInt32(SearchData.m_eWinAppType);
                        message4 = "OBJECT_STATUSL: " + SearchData.m_ClientStatus.ToString();
                        // This column carries m_ClientStatus, the session-level status, not
                        // m_eObjectStatus.
                        NewRow["OBJECT_STATUS"] = Convert.ToInt32(SearchData.m_ClientStatus);

                        retVal.Rows.Add(NewRow);
                    }
                    return retVal;
                }
                return null;
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("\r\n\r\nMONMB024\r\n\r\nDEBUG CNT: " + iCounter.ToString() + "\r\n" + message1 + "\r\n" + message2 + "\r\n" + message3 + "\r\n" + message4, ex);
            }
            finally
            {
                ReleaseResource();
                retDS.Dispose();
                retVal.Dispose();
            }
            return null;
        }

        public String GetMonRetCodesMessage(EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes eCode, UInt64 ulSessionTicket)
        {
            try
            {
                if (ValidateSessionTicket(ulSessionTicket) == true)
                {
                    // Maps a return code to a display text. SYMELOR_MON_INVALID,
                    // SYMELOR_MON_OBJECT_EXIST_BUTLOGGED_OUT, SYMELOR_MON_UNMANAGED_ERROR, any
                    // unlisted code and a rejected ticket all give an empty string.
                    switch (eCode)
                    {
                        case EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.Success:
                            return "Success";
                        case EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.Invalid:
                        case EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.ObjectExistButLoggedOut:
                        case EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.UnmanagedError:
                            return String.Empty;
                        case EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.NotRegistered:
                            return "Resource is not registered";
                        case EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.ResourceIsProcessingRequest:
                            return "Encoder is processing request";
                        case EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.NotReady:
                            return "Encoder not ready.";
                        case EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.NoRequestMade:
                            return "No request made.";
                        case EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.EncoderNotRegistered:
                            return "Encoder not registered.";
                        case EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.ClientNotRegistered:
                            return "Client not registered.";
                        case EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.TransNotRegistered:
                            return "Transaction not logged.";
                        case EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.AdminNotRegistered:
                            return "ADMIN not registered.";
                        case EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.PMSNotRegistered:
                            return "PMS not registered.";
                        default:
                            return String.Empty;
                    }
                }
                return String.Empty;
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB018", ex);
            }
            return String.Empty;
        }

        public EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes GetNext(UInt64 ulSessionTicket)
        {
            try
            {
                if (ValidateSessionTicket(ulSessionTicket) == true)
                {
                    // Rebuilds the cursor key from the staged ulObjectID, ClientType and
                    // WinAppType, so the walk continues from whatever record GetFirst or the
                    // previous GetNext left there. A Login in between moves the key to the newly
                    // logged-in client.
                    CMonObjDesc SearchData = new CMonObjDesc();
                    SearchData.m_ClientID = ulObjectID;
                    SearchData.m_ClientType = ClientType;
                    SearchData.m_eWinAppType = WinAppType;

                    if (GetNext(SearchData) != null)
                    {
                        return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.Success;
                    }
                    else
                    {
                        // Past the last record this returns SYMELOR_MON_IVALID_SESSIONTICKET, and
                        // that is how the end of the walk shows.
                        return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.InvalidSessionTicket;
                    }
                }
                else
                {
                    return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.InvalidSessionTicket;
                }
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB026", ex);
            }
            return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.UnmanagedError;
        }

        /// <summary>
        /// Returns the record after the one matching ID's client ID, type and app type: on the
        /// match ID is set to null, so the next pass of the loop takes the null branch. With ID
        /// null the first record is returned, and when the match is the last record or nothing
        /// matches the result is null.
        /// </summary>
        private CMonObjDesc GetNext(CMonObjDesc ID)
        {
            try
            {
                TakeResource();
                foreach (CMonObjDesc SearchData in ListOfMonObj)
                {
                    if (ID == null)
                    {
                        // The returned record's fields are copied into the static staging values
                        // read by the getters without a client key. Object status, heartbeat
                        // fields, pause flag and cleaning flag are not copied.
                        ulObjectID = SearchData.m_ClientID;
                        ClientType = SearchData.m_ClientType;
                        ClientStatus = SearchData.m_ClientStatus;

                        SessionTicket = SearchData.m_SessionTicket;
                        SessionTicketLastValidation = SearchData.m_SessionTicketLastValidation;

                        LastLoginDateTime = SearchData.m_LastLogin;
                        LastLogoutDateTime = SearchData.m_LastLogout;

                        sSessionID = SearchData.m_SessionID.ToString();
                        sUniqueName = SearchData.m_sUniqueName.ToString();

                        TDateTime = SearchData.m_LastRequest;
                        ExtraInfo = SearchData.m_ExtraInfo;
                        TransID = SearchData.m_TransID;
                        TransStatus = SearchData.m_eTransStatus;
                        WinAppType = SearchData.m_eWinAppType;

                        return SearchData;
                    }
                    else if (SearchData.m_ClientID == ID.m_ClientID && SearchData.m_ClientType == ID.m_ClientType && SearchData.m_eWinAppType == ID.m_eWinAppType)
                    {
                        if (SearchData.m_ClientType != EVVETIA.GEN.Tools.EVVETIATools.eClientType.WindowsClient)
                        {
                            ID = null;
                        }
                        else if (SearchData.m_eWinAppType == ID.m_eWinAppType)
                        {
                            ID = null;
                        }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB051", ex);
            }
            finally
            {
                ReleaseResource();
            }
            return null;
        }

        /// <summary>
        /// Linear scan for the first record with this client ID and type. winAppType narrows the
        /// match only for OPERATOR_GUI, so an encoder with ID 7 is found whatever app type is
        /// passed. iObjectIndex ends at the record's position, or -1 when there is no match, for a
        /// later UpdateObject.
        /// </summary>
        private CMonObjDesc GetObject(UInt64 clientID, EVVETIA.GEN.Tools.EVVETIATools.eClientType clientType, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType winAppType, ref int iObjectIndex)
        {
            try
            {
                // The mutex is held only for the scan. The returned object is read and changed by
                // callers after it has been released.
                TakeResource();

                iObjectIndex = 0;
                foreach (CMonObjDesc SearchData in ListOfMonObj)
                {
                    if (SearchData.m_ClientID == clientID && SearchData.m_ClientType == clientType)
                    {
                        if (SearchData.m_ClientType != EVVETIA.GEN.Tools.EVVETIATools.eClientType.WindowsClient)
                        {
                            return SearchData;
                        }
                        else if (SearchData.m_eWinAppType == winAppType)
                        {
                            return SearchData;
                        }
                    }
                    // Advances only past records that did not match, so on a match it holds that
                    // record's position.
                    iObjectIndex++;
                }

                iObjectIndex = -1;
                return null;
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB053", ex);
            }
            finally
            {
                ReleaseResource();
            }
            return null;
        }

        /// <summary>
        /// Returns the staged ulObjectID, or the SYMELOR_MON_IVALID_SESSIONTICKET code as a number
        /// when the ticket is rejected.
        /// </summary>
        public UInt64 GetObjectID(UInt64 ulSessionTicket)
        {
            if (ValidateSessionTicket(ulSessionTicket) == false)
            {
                return (UInt64)EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.InvalidSessionTicket;
            }
            return ulObjectID;
        }

        /// <summary>
        /// ObjectStatus is staged by Login as REGISTERED and is not copied by GetNext, so this
        /// reports the value from the last Login.
        /// </summary>
        public EVVETIA.GEN.Tools.EVVETIATools.eObjStatus GetObjectStatus(UInt64 ulSessionTicket)
        {
            if (ValidateSessionTicket(ulSessionTicket) == false)
            {
                return EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.none;
            }
            return ObjectStatus;
        }

        public String GetObjectStatusMessage(EVVETIA.GEN.Tools.EVVETIATools.eObjStatus eStatus, UInt64 ulSessionTicket)
        {
            try
            {
                String sRet = String.Empty;
                if (ValidateSessionTicket(ulSessionTicket) == true)
                {
                    // Generic labels for an object status. All three processing states read
                    // "Processing Request...", and statuses not listed give an empty string.
                    switch (eStatus)
                    {
                        case EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.Ready: // Green (or Blue for PMS)
                            sRet = "Ready";
                            break;
                        case EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.LoggedIn: // Blue
                            sRet = "Logged IN";
                            Thread.Sleep(500);
                            break;
                        case EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.LoggedOut:
                            sRet = "Logged OUT";
                            break;
                        case EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.ProcReq: // Blue
                            sRet = "Processing Request...";
                            break;
                        case EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.TimedOut: // Orange
                            sRet = "Timed Out";
                            break;
                        case EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.Reseting: // Black
                            sRet = "Resetting...";
                            break;
                        case EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.Faulty: // Red
                            sRet = "Faulty";
                            break;
                        case EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.Busy: // Orange
                            sRet = "Busy";
                            break;
                        case EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.none:
                            sRet = "N/A";
                            break;
                        case EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.Starting: // Grey
                            sRet = "Starting";
                            break;
                        case EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.ProcReqRemoveCard: // Blue
                            sRet = "Processing Request...";
                            break;
                        case EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.ProcReqCardReadEncStarted: // Blue
                            sRet = "Processing Request...";
                            break;
                    }
                    return sRet;
                }
                return String.Empty;
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB032", ex);
                return String.Empty;
            }
        }

        /// <summary>
        /// Finds the first record whose m_SessionTicket equals the given ticket and leaves its
        /// position in iObjectIndex, or returns null with -1. Logged-out records hold 0, and all
        /// three validators reject 0 before calling, so only live tickets can match.
        /// </summary>
        private CMonObjDesc GetObjectWithMatchingSessionTicket(ulong ulSessionTicket, ref int iObjectIndex)
        {
            try
            {
                TakeResource();

                iObjectIndex = 0;
                ulong PosSessionTicket = 0;
                int iPos = 0;

                foreach (CMonObjDesc SearchData in ListOfMonObj)
                {
                    PosSessionTicket = SearchData.m_SessionTicket;
                    iPos++;

                    if (PosSessionTicket != ulSessionTicket)
                    {
                        iObjectIndex++;
                    }
                    else
                    {
                        return SearchData;
                    }
                }

                iObjectIndex = -1;
                return null;

            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB052", ex);
            }
            finally
            {
                ReleaseResource();
            }
            return null;
        }

        /// <summary>
        /// Provide client cardreading and encoding status
        /// </summary>
        /// <param name="objStatus"></param>
        /// <param name="clientType"></param>
        /// <param name="ulSessionTicket"></param>
        /// <returns></returns>
        public String GetObjStatusMessage(EVVETIA.GEN.Tools.EVVETIATools.eObjStatus objStatus, EVVETIA.GEN.Tools.EVVETIATools.eClientType clientType, UInt64 ulSessionTicket)
        {
            try
            {
                String sRet = String.Empty;
                if (ValidateSessionTicket(ulSessionTicket) == true)
                {
                    // Non-encoder clients get short labels and DEV_ENCODER records get labels that
                    // begin with Encoder. Each table covers its own set of statuses, so for
                    // example STARTING reads "Starting..." for a client but gives an empty string
                    // for an encoder, as does any unlisted status or a rejected ticket.
                    if (clientType != EVVETIA.GEN.Tools.EVVETIATools.eClientType.EncoderClient)
                        #region "Encoder Status" //when !EVVETIA.GEN.Tools.EVVETIATools.eClientType.EncoderClient
                    {
                        switch (objStatus)
                        {
                            case EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.Ready: // Green (or Blue for PMS)
                                sRet = "Ready";
                                break;
                            case EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.LoggedIn: // Blue
                                sRet = "Logged IN";
                                Thread.Sleep(500);
                                break;
                            case EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.LoggedOut:
                                sRet = "Logged OUT";
                                break;
                            case EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.ProcReq: // Blue
                                sRet = "Processing Request...";
                                break;
                            case EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.TimedOut: // Orange
                                sRet = "Timed Out";
                                break;
                            case EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.Reseting: // Black
                                sRet = "Resetting...";
                                break;
                            case EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.Faulty: // Red
                                sRet = "Faulty";
                                break;
                            case EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.Busy: // Orange
                                sRet = "Busy";
                                break;
                            case EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.none:
                                sRet = "N/A";
                                break;
                            case EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.Starting: // Grey
                                sRet = "Starting...";
                                break;
                        }
                    }
                        #endregion "Encoder Status" //when !EVVETIA.GEN.Tools.EVVETIATools.eClientType.EncoderClient
                    else
                        #region "Client Status" // when  EVVETIA.GEN.Tools.EVVETIATools.eClientType.EncoderClient
                    {
                        switch (objStatus)
                        {
                            case EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.Ready: // Green (or Blue for PMS)
                                sRet = "Encoder ready";
                                break;
                            case EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.LoggedIn: // Blue
                                sRet = "Registered";
                                break;
                            case EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.LoggedOut:
                                sRet = "Unregistered";
                                break;
                            case EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.ProcReq: // Blue
                                sRet = "Encoder processing request";
                                break;
                            case EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.TimedOut: // Orange
                                sRet = "Encoder timed-Out";
                                break;
                            case EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.Reseting: // Black
                                sRet = "Encoder resetting";
                                break;
                            case EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.Faulty: // Red
                                sRet = "Encoder faulty";
                                break;
                            case EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.Busy: // Orange
                                sRet = "Encoder busy";
                                break;
                            case EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.none:
                                sRet = "Status unavailable";
                                break;
                        }
                    }
                        #endregion " Client Status" // when  EVVETIA.GEN.Tools.EVVETIATools.eClientType.EncoderClient
                    return sRet;
                }
                else
                {
                    return sRet;
                }
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB020", ex);
            }
            return String.Empty;
        }

        /// <summary>
        /// Hands out the process-wide server ticket and draws it on the first call. Whoever holds
        /// it passes every ValidateSessionTicket check without owning a record.
        /// </summary>
        public ulong GetServerSessionTicket()
        {
            UInt64 ret = 0;
            try
            {
                ret = GenerateServerSessionTicket();
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB006", ex);
            }
            return ret;
        }

        /// <summary>
        /// Returns the m_LastRequest of the latest GetNext cursor record, or the class start time
        /// if the cursor has not moved yet.
        /// </summary>
        public DateTime GetTDateTime(UInt64 ulSessionTicket)
        {
            if (ValidateSessionTicket(ulSessionTicket) == false)
            {
                return DateTime.MinValue;
            }

            return TDateTime;
        }

        /// <summary>
        /// Returns the first OPR record with this client ID in any client status, LOGGED_OUT
        /// included; WebIsOperatorAlreadyLoggedIN decides from its ticket whether it counts as
        /// logged in.
        /// </summary>
        private CMonObjDesc GetThisWebLoggedInOperator(UInt64 clientID)
        {
            try
            {
                TakeResource();
                foreach (CMonObjDesc SearchData in ListOfMonObj)
                {
                    // Check if the operator is already logged in
                    if (SearchData.m_ClientID == clientID)
                    {
                        if (SearchData.m_ClientType == EVVETIA.GEN.Tools.EVVETIATools.eClientType.WebClient)
                        {
                            return SearchData;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB061", ex);
            }
            finally
            {
                ReleaseResource();
            }
            return null;
        }

        /// <summary>
        /// Finds the first record of any type whose m_SessionID equals webSessionID, with no ticket
        /// check. Logout clears m_SessionID to an empty string, so an empty webSessionID can match
        /// a logged-out record.
        /// </summary>
        public CMonObjDesc GetThisWebObject(String webSessionID)
        {
            try
            {
                TakeResource();
                foreach (CMonObjDesc SearchData in ListOfMonObj)
                {
                    if (SearchData.m_SessionID == webSessionID)
                    {
                        return SearchData;
                    }
                }
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB060", ex);
            }
            finally
            {
                ReleaseResource();
            }
            return null;
        }

        /// <summary>
        /// Returns the record's transaction ID cast from long to UInt64, or 0 when the client is
        /// unknown or an error occurs; no ticket is asked for.
        /// </summary>
        public UInt64 GetTransactionId(UInt64 clientId, EVVETIA.GEN.Tools.EVVETIATools.eClientType clientType, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType winAppType)
        {
            UInt64 iRetVal = 0;
            try
            {
                int iObjectIndex = 0;
                CMonObjDesc oData = GetObject(clientId, clientType, winAppType, ref iObjectIndex);
                if (oData != null)
                {
                    iRetVal = (UInt64)oData.m_TransID;
                }
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB039", ex);
            }
            return iRetVal;
        }

        /// <summary>
        /// Returns the staged TransStatus, which Login resets to NOT_AVAILABLE and GetNext copies
        /// from the cursor record.
        /// </summary>
        public EVVETIA.GEN.Tools.EVVETIATools.eTransStatus GetTransactionStatus(UInt64 ulSessionTicket)
        {
            if (ValidateSessionTicket(ulSessionTicket) == false)
            {
                return EVVETIA.GEN.Tools.EVVETIATools.eTransStatus.none;
            }
            return TransStatus;
        }

        public EVVETIA.GEN.Tools.EVVETIATools.eTransStatus GetTransactionStatus(long TransID, UInt64 ulSessionTicket)
        {
            try
            {
                if (ValidateSessionTicket(ulSessionTicket) == true)
                {
                    TakeResource();
                    // Returns the status of the first record holding this transaction ID. Login
                    // stores TransID 0 for every new record, so asking about 0 returns whichever
                    // such record comes first in the list.
                    foreach (CMonObjDesc SearchData in ListOfMonObj)
                    {
                        if (SearchData.m_TransID.Equals(TransID))
                        {
                            return SearchData.m_eTransStatus;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB027", ex);
            }
            finally
            {
                ReleaseResource();
            }
            return EVVETIA.GEN.Tools.EVVETIATools.eTransStatus.none;
        }

        /// <summary>
        /// Returns the staged WinAppType from the last Login or from the GetNext cursor record.
        /// </summary>
        public EVVETIA.GEN.Tools.EVVETIATools.eWinAppType GetWinAppType(UInt64 ulSessionTicket)
        {
            if (ValidateSessionTicket(ulSessionTicket) == false)
            {
                return EVVETIA.GEN.Tools.EVVETIATools.eWinAppType.none;
            }
            return WinAppType;
        }

        /// <summary>
        /// Login without an app type, client name or session ID. The ref ticket changes only for
        /// the ticketed client types.
        /// </summary>
        public EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes Login(UInt64 clientId, String workstation, EVVETIA.GEN.Tools.EVVETIATools.eClientType clientType, ref UInt64 ulSessionTicket)
        {
            return Login(clientId, workstation, clientType, ref ulSessionTicket, false);
        }

        public EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes Login(UInt64 clientId, String workstation, EVVETIA.GEN.Tools.EVVETIATools.eClientType clientType, ref UInt64 ulSessionTicket, Boolean RunInMonitoringMode)
        {
            // This local empty string hides the static sSessionID of the same name; only the local
            // is passed on.
            String sSessionID = String.Empty;
            return Login(clientId, workstation, clientType, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType.none, String.Empty, sSessionID, ref ulSessionTicket, RunInMonitoringMode);
        }

        public EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes Login(UInt64 clientId, String workstation, EVVETIA.GEN.Tools.EVVETIATools.eClientType clientType, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType winAppType, String clientName, String sessionID, ref UInt64 ulSessionTicket)
        {
            return Login(clientId, workstation, clientType, winAppType, clientName, sessionID, ref ulSessionTicket, false);
        }

        public EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes Login(UInt64 clientId, String workstation, EVVETIA.GEN.Tools.EVVETIATools.eClientType clientType, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType winAppType, String clientName, String sessionID, ref UInt64 ulSessionTicket, Boolean RunInMonitoringMode)
        {
            try
            {
                // Stages every value of the new record in the static fields and then calls
                // AddObject, which copies them into the list. The lookup below decides whether a
                // ticket is drawn and which logout time carries over. The mutex is held throughout,
                // so that logins on other threads (and GetNext) do not stage in between.
                TakeResource();
                CMonObjDesc oData = null;
                int iObjectIndex = 0;

                // check if already logged in
                oData = GetObject(clientId, clientType, winAppType, ref iObjectIndex);

                // The ticketed types OPERATOR_GUI, ADMIN and OPR get a fresh ticket only when they
                // have no record or are logged out. If the record is still logged in, no ticket is
                // drawn, ulSessionTicket stays as passed, and AddObject later returns
                // SYMELOR_MON_OBJECT_EXIST_BUTLOGGED_OUT.
                switch (clientType)
                {
                    case EVVETIA.GEN.Tools.EVVETIATools.eClientType.WindowsClient:
                    case EVVETIA.GEN.Tools.EVVETIATools.eClientType.AdminClient:
                    case EVVETIA.GEN.Tools.EVVETIATools.eClientType.WebClient:
                        if (oData == null)
                        {
                            SessionTicket = GenerateSessionTicket(clientId, workstation, clientType, winAppType);
                            ulSessionTicket = SessionTicket;
                            // Starting the validation clock now gives the new ticket a full
                            // TicketExpiryTimeMinutes before the heartbeat timer can expire it.
                            SessionTicketLastValidation = DateTime.Now.ToUniversalTime();
                            LastLoginDateTime = System.DateTime.Now;
                            LastLogoutDateTime = BaseTime;
                        }
                        else if (oData.m_ClientStatus == EVVETIA.GEN.Tools.EVVETIATools.eClientStatus.LoggedOut)
                        {
                            SessionTicket = GenerateSessionTicket(clientId, workstation, clientType, winAppType);
                            ulSessionTicket = SessionTicket;
                            SessionTicketLastValidation = DateTime.Now.ToUniversalTime();
                            LastLoginDateTime = System.DateTime.Now;
                            // A returning client keeps its previous logout time, while a client
                            // with no record gets BaseTime.
                            LastLogoutDateTime = oData.m_LastLogout;
                        }
                        break;
                    // PIC clients, and any unlisted type in the default branch, are refused with
                    // SYMELOR_MON_IVALID_SESSIONTICKET before any staged value changes.
                    case EVVETIA.GEN.Tools.EVVETIATools.eClientType.PICClient:
                        return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.InvalidSessionTicket;
                    // PMS and encoder logins draw no ticket and leave ulSessionTicket unchanged;
                    // their heartbeats are accepted without one. Their record gets ticket 0 (refused),
                    // not the staged ticket of the previous login.
                    case EVVETIA.GEN.Tools.EVVETIATools.eClientType.PMSClient:
                    case EVVETIA.GEN.Tools.EVVETIATools.eClientType.EncoderClient:
                        SessionTicket = 0;
                        if (oData == null)
                        {
                            LastLoginDateTime = System.DateTime.Now;
                            LastLogoutDateTime = BaseTime;
                        }
                        else
                        {
                            LastLoginDateTime = System.DateTime.Now;
                            LastLogoutDateTime = oData.m_LastLogout;
                        }
                        break;
                    default:
                        return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.InvalidSessionTicket;
                }

                // From here on the staged values describe the new record, with LOGGED_IN and
                // REGISTERED as its starting client and object states.
                ulObjectID = clientId;
                ClientType = clientType;
                WinAppType = winAppType;
                ClientStatus = EVVETIA.GEN.Tools.EVVETIATools.eClientStatus.LoggedIn;
                ObjectStatus = EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.LoggedIn;
                // A fresh heartbeat time gives the client a full timeout window, for example 60 s
                // for OPR, before its first heartbeat is due.
                LastHeartbeatDetectionUTC = DateTime.Now.ToUniversalTime();
                LastRequestStartTimeUTC = DateTime.Now.ToUniversalTime();
                HeartbeatPaused = false;
                sUniqueName = clientName;
                // The workstation string becomes m_ExtraInfo, the value the batch heartbeat
                // methods match by.
                ExtraInfo = workstation;
                TransStatus = EVVETIA.GEN.Tools.EVVETIATools.eTransStatus.none;
                TransID = 0;
                CleaningEncoderInProgress = false;
                sSessionID = sessionID;

                if (ActivateSound == true)
                {
                    EVVETIA.GEN.Tools.SymelorSound.Beep(3000, 100);
                    EVVETIA.GEN.Tools.SymelorSound.Beep(3600, 100);
                    System.Threading.Thread.Sleep(100);
                    EVVETIA.GEN.Tools.SymelorSound.Beep(3600, 100);
                }

                // Notify MM
                SendMessageToMonitoringManager(2);

                // AddObject's code is the result. The message above has already been queued, even
                // if AddObject then refuses the add.
                return AddObject();

            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB007", ex);
            }
            finally
            {
                ReleaseResource();
            }
            return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.UnmanagedError;
        }

        public EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes Logout(UInt64 clientID, EVVETIA.GEN.Tools.EVVETIATools.eClientType clientType, UInt64 ulSessionTicket)
        {
            return Logout(clientID, clientType, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType.none, ulSessionTicket);
        }

        public EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes Logout(UInt64 clientID, EVVETIA.GEN.Tools.EVVETIATools.eClientType clientType, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType winAppType, UInt64 ulSessionTicket)
        {
            try
            {
                if (ValidateSessionTicket(ulSessionTicket) == true)  // Validate session ticket
                {
                    CMonObjDesc oData = null;
                    int iObjectIndex = 0;

                    // check if already logged in
                    oData = GetObject(clientID, clientType, winAppType, ref iObjectIndex);
                    if (oData == null)
                    {
                        return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.NotRegistered;
                    }

                    // Only a record that is not already LOGGED_OUT is changed, so a second logout
                    // returns SYMELOR_MON_NOT_REGISTERED.
                    if (oData.m_ClientStatus.Equals(EVVETIA.GEN.Tools.EVVETIATools.eClientStatus.LoggedOut) == false)
                    {
                        if (clientType == EVVETIA.GEN.Tools.EVVETIATools.eClientType.EncoderClient)
                        {
                            // An encoder busy with a request, with object status PROCESSING,
                            // cannot be logged out, and one already logged out at the device level
                            // reports not registered. Other object states, including the
                            // remove-card and card-reading states, do not block.
                            switch (oData.m_eObjectStatus)
                            {
                                case EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.LoggedOut:
                                    return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.EncoderNotRegistered;
                                case EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.ProcReq:
                                    return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.ResourceIsProcessingRequest;
                            }
                        }
                        // The record stays in the list so its last logout time survives. The
                        // cleared ticket and session ID stop ticket validation and OPR heartbeats
                        // from matching it.
                        oData.m_ClientStatus = EVVETIA.GEN.Tools.EVVETIATools.eClientStatus.LoggedOut;
                        oData.m_eObjectStatus = EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.LoggedOut;
                        oData.m_LastLogout = System.DateTime.Now;
                        oData.m_LastRequest = System.DateTime.Now;
                        oData.m_SessionTicket = 0;
                        oData.m_SessionTicketLastValidation = DateTime.MinValue;
                        // The app type given by the caller is stored, while LogoutAutomatic resets
                        // it to UNDEFINED.
                        oData.m_eWinAppType = winAppType;
                        oData.m_SessionID = String.Empty;

                        UpdateObject(oData, iObjectIndex);

                        if (ActivateSound == true)
                        {
                            EVVETIA.GEN.Tools.SymelorSound.Beep(3600, 100);
                            System.Threading.Thread.Sleep(100);
                            EVVETIA.GEN.Tools.SymelorSound.Beep(3600, 100);
                            EVVETIA.GEN.Tools.SymelorSound.Beep(3000, 100);
                        }

                        // Notify MM
                        SendMessageToMonitoringManager(2);

                        return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.Success;
                    }
                    return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.NotRegistered;
                }
                else
                {
                    return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.InvalidSessionTicket;
                }
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB008", ex);
            }
            return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.UnmanagedError;
        }

        /// <summary>
        /// Deal with log out generated from heart beat check
        /// </summary>
        /// <param name="clientID"></param>
        /// <param name="clientType"></param>
        /// <returns></returns>
        public EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes LogoutAutomatic(UInt64 clientID, EVVETIA.GEN.Tools.EVVETIATools.eClientType clientType, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType winAppType)
        {
            try
            {
                // Same end state as Logout, but without a ticket check and without the encoder
                // PROCESSING guard, so a busy encoder is logged out too.
                CMonObjDesc oData = null;
                int iObjectIndex = 0;

                // check if already logged in
                oData = GetObject(clientID, clientType, winAppType, ref iObjectIndex);
                if (oData == null)
                {
                    return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.ClientNotRegistered;
                }

                if (oData.m_ClientStatus.Equals(EVVETIA.GEN.Tools.EVVETIATools.eClientStatus.LoggedOut) == false)
                {
                    oData.m_eObjectStatus = EVVETIA.GEN.Tools.EVVETIATools.eObjStatus.LoggedOut;
                    oData.m_ClientStatus = EVVETIA.GEN.Tools.EVVETIATools.eClientStatus.LoggedOut;
                    oData.m_LastRequest = System.DateTime.Now;
                    oData.m_LastLogout = System.DateTime.Now;
                    oData.m_eWinAppType = EVVETIA.GEN.Tools.EVVETIATools.eWinAppType.none;
                    oData.m_SessionID = String.Empty;
                    oData.m_SessionTicket = 0;
                    oData.m_SessionTicketLastValidation = DateTime.MinValue;

                    // In case the transaction status was not changed from read and encode.
                    oData.m_eTransStatus = EVVETIA.GEN.Tools.EVVETIATools.eTransStatus.TransCompletedSuccess;

                    UpdateObject(oData, iObjectIndex);
                    if (ActivateSound == true)
                    {
                        EVVETIA.GEN.Tools.SymelorSound.Beep(3600, 100);
                        EVVETIA.GEN.Tools.SymelorSound.Beep(3000, 100);
                    }

                    // Notify MM
                    SendMessageToMonitoringManager(2);
                    return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.Success;
                }
                // An already logged-out record gives the same SYMELOR_MON_CLIENT_NOT_REGISTERED as
                // a missing one.
                return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.ClientNotRegistered;
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB009", ex);
            }
            return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.UnmanagedError;
        }

        public void NotifyMMClientsOnEvent(bool bVal)
        {
            bNotifyMMClientsOnEvent = bVal;
        }

        private void OnCheckSendEventToMonitoringManagerThreadWatchdogTimer(System.Object source, ElapsedEventArgs e)
        {
            try
            {
                // On each tick, a set bSendEventInProgress makes this abort the send thread, start
                // a new one and clear the flag; with the flag clear the tick does nothing.
                if (bSendEventInProgress == true)
                {
                    StopSendToSubscriberThread();
                    StartSendToSubscriberThread();
                    bSendEventInProgress = false;
                }
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB055", ex);
            }
        }


        private void OnTimedEventCheckClientHeartbeat(System.Object source, ElapsedEventArgs e)
        {
            try
            {

                // Runs every 5 s on a thread-pool thread. Each pass scans the list under the mutex
                // and stops at the first client it logs out. bSemaphore false then makes the
                // do-while release the mutex and scan again from the start, because LogoutAutomatic writes
                // through the ArrayList indexer, which invalidates the enumerator in use.
                Boolean bSemaphore = false;
                double MaxTimeout;

                do
                {
                    bSemaphore = true;
                    TakeResource();
                    foreach (CMonObjDesc SearchData in ListOfMonObj)
                    {
                        // Logged-out and paused records are skipped, so neither the timeout nor
                        // the ticket expiry applies to them.
                        if ((SearchData.m_ClientStatus.Equals(EVVETIA.GEN.Tools.EVVETIATools.eClientStatus.LoggedOut) == false)
                                && (SearchData.m_HeartbeatPaused == false))
                        {
                            // Determine time out, either default from below or overridden by site param 'ClientHeartbeatTimeout'.
                            TimeSpan span = DateTime.Now.ToUniversalTime() - SearchData.m_LastHeartbeatDetectionUTC;
                            // Age of the last ticket validation, compared below with
                            // TicketExpiryTimeMinutes in seconds.
                            TimeSpan ticketSpan = DateTime.Now.ToUniversalTime() - SearchData.m_SessionTicketLastValidation;
                            // Default heartbeat timeouts in seconds: 120 for ADMIN, 60 for OPR and
                            // 30 for every other type.
                            if (SearchData.m_ClientType == EVVETIA.GEN.Tools.EVVETIATools.eClientType.AdminClient)
                            {
                                MaxTimeout = 120.0;
                            }
                            else if (SearchData.m_ClientType == EVVETIA.GEN.Tools.EVVETIATools.eClientType.WebClient)
                            {
                                MaxTimeout = 60.0;
                            }
                            else
                            {
                                MaxTimeout = 30.0;
                            }

                            // A positive site value replaces all three defaults, so for example 45
                            // gives every client type 45 s.
                            if (WebClientHeartbeatTimeout > 0)
                            {
                                MaxTimeout = WebClientHeartbeatTimeout;
                            }

                            // HeartBean check.
                            if (span.TotalSeconds <= MaxTimeout)
                            {
                                // bModels decides whether ticket expiry applies. PMS and encoder
                                // records, and records flagged m_SkipTicketValidation, are exempt
                                // and stay logged in as long as their heartbeats arrive.
                                Boolean bModels = true;
                                if (SearchData.m_ClientType == EVVETIA.GEN.Tools.EVVETIATools.eClientType.PMSClient || SearchData.m_ClientType == EVVETIA.GEN.Tools.EVVETIATools.eClientType.EncoderClient)
                                {
                                    bModels = false;
                                }
                                else if (SearchData.m_SkipTicketValidation == true)
                                {
                                    bModels = false;
                                }
                                
                                // With the default 30 minutes, a client that still sends
                                // heartbeats but whose ticket was last validated 1801 s ago is
                                // logged out here. Heartbeats through ClientSignalHeartbeat do not
                                // refresh that time; only calls that go through
                                // ValidateSessionTicket do.
                                if (bModels == true && (TicketExpiryTimeMinutes > 0 && ticketSpan.TotalSeconds > (TicketExpiryTimeMinutes * 60)))
                                {
                                    // Ticket expiry check.
                                    LogoutAutomatic(SearchData.m_ClientID, SearchData.m_ClientType, SearchData.m_eWinAppType);
                                    // Warning log msg for QA purposes.
                                    m_EventLogger.LogWarning("MONMB054B: " + "Session ticket expired, user logged out.");
                                    bSemaphore = false;
                                    break;
                                }
                            }
                            else
                            {
                                // A silent client is logged out by LogoutAutomatic, which needs
                                // no ticket and always ends in LOGGED_OUT, so the rescan ends.
                                LogoutAutomatic(SearchData.m_ClientID, SearchData.m_ClientType, SearchData.m_eWinAppType);
                                bSemaphore = false;
                                break;
                            }

                        }
                    }
                    // Released once per pass, matching the single TakeResource above; the nested
                    // calls inside Logout take and release their own levels.
                    ReleaseResource();
                }
                while (bSemaphore == false);
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB055", ex);
            }
        }

        public EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes PauseHeartbeat(UInt64 clientId, EVVETIA.GEN.Tools.EVVETIATools.eClientType clientType, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType winAppType, String sSessionID)
        {
            try
            {
                CMonObjDesc oData = null;
                int iObjectIndex = 0;

                oData = GetObject(clientId, clientType, winAppType, ref iObjectIndex);
                if (oData == null)
                {
                    return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.ClientNotRegistered;
                }
                if (oData.m_ClientStatus == EVVETIA.GEN.Tools.EVVETIATools.eClientStatus.LoggedOut)
                {
                    return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.ClientNotRegistered;
                }
                // No ticket is checked. An OPR client must present its stored session ID, while
                // other types need only the key. Resetting the heartbeat time here and in
                // ResumeHeartbeat gives a resumed client a full timeout before its next heartbeat
                // is due.
                if (clientType != EVVETIA.GEN.Tools.EVVETIATools.eClientType.WebClient || oData.m_SessionID == sSessionID)
                {
                    oData.m_HeartbeatPaused = true;
                    oData.m_LastHeartbeatDetectionUTC = DateTime.Now.ToUniversalTime();
                    UpdateObject(oData, iObjectIndex);
                    return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.Success;
                }
                return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.ClientNotRegistered;
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB030", ex);
            }
            return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.InvalidSessionTicket;
        }

        /// <summary>
        /// The client type must be SYMELOR_MON_PMS
        /// </summary>
        /// <param name="sWorkstationName"></param>
        /// <param name="ulSessionTicket"></param>
        /// <returns></returns>
        public EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes PMSBatchSignalHeartbeat(String sWorkstationName, UInt64 ulSessionTicket)
        {
            try
            {
                // Same scan as EncoderBatchSignalHeartbeat, but over PMS records, matching
                // m_ExtraInfo to the workstation name. A matching PMS that is logged out or
                // unavailable makes the result SYMELOR_MON_PMS_NOT_REGISTERED; the scan goes on.
                if (ValidateSessionTicket(ulSessionTicket) == true)
                {
                    TakeResource();
                    EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes eRet = EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.Success;
                    foreach (CMonObjDesc SearchData in ListOfMonObj)
                    {
                        if (SearchData.m_ClientType == EVVETIA.GEN.Tools.EVVETIATools.eClientType.PMSClient)
                        {
                            if (SearchData.m_ExtraInfo == sWorkstationName)
                            {
                                if ((SearchData.m_ClientStatus == EVVETIA.GEN.Tools.EVVETIATools.eClientStatus.LoggedOut) ||
                                    (SearchData.m_ClientStatus == EVVETIA.GEN.Tools.EVVETIATools.eClientStatus.ServerNotAvailable) ||
                                    (SearchData.m_ClientStatus == EVVETIA.GEN.Tools.EVVETIATools.eClientStatus.NotAvailable))
                                {
                                    eRet = EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.PMSNotRegistered;
                                    continue;
                                }
                                // Update status
                                SearchData.m_LastHeartbeatDetectionUTC = DateTime.Now.ToUniversalTime();
                            }
                        }
                    }
                    return eRet;
                }
                return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.InvalidSessionTicket;
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB033A", ex);
            }
            finally
            {
                ReleaseResource();
            }
            return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.InvalidSessionTicket;
        }

        /// <summary>
        /// Lowers the depth count and releases one level of the recursive mutex. It must run on the
        /// thread that took the mutex, since ReleaseMutex throws ApplicationException otherwise,
        /// and that exception is logged here.
        /// </summary>
        private void ReleaseResource()
        {
            try
            {
                MutexCounter--;
                MutexChangingCollection.ReleaseMutex();
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB057", ex);
            }
        }

        /// <summary>
        /// Deletes the first record matching the key, with the same app-type rule as GetObject. It
        /// returns right after Remove, so the foreach enumerator is never advanced past the change
        /// to the list.
        /// </summary>
        private EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes RemoveObject(UInt64 clientID, EVVETIA.GEN.Tools.EVVETIATools.eClientType clientType, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType winAppType)
        {
            try
            {
                TakeResource();
                foreach (CMonObjDesc SearchData in ListOfMonObj)
                {
                    if (SearchData.m_ClientID == clientID && SearchData.m_ClientType == clientType)
                    {
                        if (SearchData.m_ClientType != EVVETIA.GEN.Tools.EVVETIATools.eClientType.WindowsClient)
                        {
                            ListOfMonObj.Remove(SearchData);
                            return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.Success;
                        }
                        else if (SearchData.m_eWinAppType == winAppType)
                        {
                            ListOfMonObj.Remove(SearchData);
                            return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.Success;
                        }
                    }
                }
                return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.NotRegistered;
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB049", ex);
            }
            finally
            {
                ReleaseResource();
            }
            return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.InvalidSessionTicket;
        }

        public EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes ResumeHeartbeat(UInt64 clientId, EVVETIA.GEN.Tools.EVVETIATools.eClientType clientType, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType winAppType, String sSessionID)
        {
            try
            {
                int iObjectIndex = 0;
                CMonObjDesc oData = GetObject(clientId, clientType, winAppType, ref iObjectIndex);
                if (oData == null)
                {
                    return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.ClientNotRegistered;
                }
                if (oData.m_ClientStatus == EVVETIA.GEN.Tools.EVVETIATools.eClientStatus.LoggedOut)
                {
                    return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.ClientNotRegistered;
                }
                // Clearing the pause puts the record back under the heartbeat timer, and the fresh
                // timestamp gives it a full timeout window from now, for example 60 s for OPR.
                if (clientType != EVVETIA.GEN.Tools.EVVETIATools.eClientType.WebClient || oData.m_SessionID == sSessionID)
                {
                    oData.m_HeartbeatPaused = false;
                    oData.m_LastHeartbeatDetectionUTC = DateTime.Now.ToUniversalTime();
                    UpdateObject(oData, iObjectIndex);
                    return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.Success;
                }
                return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.ClientNotRegistered;
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB031", ex);
            }
            return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.InvalidSessionTicket;
        }

        public void SendMessageToMonitoringManager(Object Message)
        {
            // Monitor.Enter and Exit on this instance guard the Enqueue against the Dequeue in
            // SendToSubscriberThread, since Queue itself has no locking.
            Monitor.Enter(this);
            m_Messages.Enqueue(Message);
            Monitor.Exit(this);
        }


        /// <summary>
        /// Polls the shared queue in an endless loop, taking one message per pass while any are
        /// waiting and sleeping 100 ms whenever the queue is empty. An exception, including the
        /// ThreadAbortException raised by StopSendToSubscriberThread, ends the loop through the
        /// catch.
        /// </summary>
        public void SendToSubscriberThread()
        {
            try
            {
                while (true)
                {
                    if (m_Messages.Count > 0)
                    {
                        Monitor.Enter(this);
                        Convert.ToInt32(m_Messages.Dequeue());
                        Monitor.Exit(this);

                        bSendEventInProgress = true;
                        bSendEventInProgress = false;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                }
            }
            catch (Exception ex)
            {
                String s = ex.Message;
            }
        }

        public void SetActiveSound(bool val)
        {
            ActivateSound = val;
        }

        /// <summary>
        /// Sets m_ClientStatus for the keyed record and queues message 1. For OPR clients the
        /// request-start time is also stamped with the current UTC time.
        /// </summary>
        private EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes SetClientStatus(UInt64 clientId, EVVETIA.GEN.Tools.EVVETIATools.eClientType clientType, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType winAppType, EVVETIA.GEN.Tools.EVVETIATools.eClientStatus eStatus)
        {
            try
            {
                int iClientIndex = 0;

                CMonObjDesc oData = GetObject(clientId, clientType, winAppType, ref iClientIndex);
                if (oData == null)
                {
                    return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.ClientNotRegistered;
                }

                oData.m_ClientStatus = eStatus;

                if (clientType == EVVETIA.GEN.Tools.EVVETIATools.eClientType.WebClient)
                {
                    oData.m_LastRequestStartTimeUTC = DateTime.Now.ToUniversalTime();
                }

                UpdateObject(oData, iClientIndex);

                // Notify MM
                SendMessageToMonitoringManager(1);

                return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.Success;
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB047", ex);
            }
            return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.UnmanagedError;
        }

        /// <summary>
        /// Replaces the logger for every instance, since m_EventLogger is static.
        /// </summary>
        public void SetEventLog(EVVETIA.GEN.Tools.LogMessages EventLog)
        {
            m_EventLogger = EventLog;
        }

        /// <summary>
        /// Values of 0 or less are ignored, keeping the previous limit.
        /// </summary>
        public void SetNumberOfCyclesBeforeCleaning(int val)
        {
            if (val > 0)
            {
                NumberOfCyclesBeforeCleaning = val;
            }
        }

        /// <summary>
        /// Shared worker for the simple encoder status calls. It sets m_eObjectStatus, stamps
        /// m_LastRequest, overwrites m_eWinAppType with the value passed and then queues message 1.
        /// </summary>
        private EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes SetObjectStatus(UInt64 clientId, EVVETIA.GEN.Tools.EVVETIATools.eClientType clientType, EVVETIA.GEN.Tools.EVVETIATools.eWinAppType winAppType, EVVETIA.GEN.Tools.EVVETIATools.eObjStatus eStatus)
        {
            try
            {
                int iObjectIndex = 0;
                CMonObjDesc oData = GetObject(clientId, clientType, winAppType, ref iObjectIndex);
                if (oData == null)
                {
                    return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.NotRegistered;
                }

                oData.m_eObjectStatus = eStatus;
                oData.m_LastRequest = System.DateTime.Now;
                oData.m_eWinAppType = winAppType;

                UpdateObject(oData, iObjectIndex);

                // Notify MM
                SendMessageToMonitoringManager(1);

                return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.Success;
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB046", ex);
            }
            return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.InvalidSessionTicket;
        }

        /// <summary>
        /// Values of 0 or less are ignored, so a call with 0 leaves the previous limit, 30 minutes
        /// by default, in force.
        /// </summary>
        public void SetTicketExpiryTimeMinutes(int val)
        {
            if (val > 0)
            {
                TicketExpiryTimeMinutes = val;
            }
        }

        /// <summary>
        /// Validates the ticket and then hands over to SetTransStatus, which changes the first
        /// record carrying this transaction ID.
        /// </summary>
        public EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes SetTransactionStatus(long TransID,
                                                                        EVVETIA.GEN.Tools.EVVETIATools.eTransStatus transStatus,
                                                                        UInt64 ulSessionTicket)
        {
            try
            {
                if (ValidateSessionTicket(ulSessionTicket) == true)
                {
                    return SetTransStatus(TransID, transStatus);
                }
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB028", ex);
            }
            return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.InvalidSessionTicket;
        }

        private EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes SetTransStatus(long TransID, EVVETIA.GEN.Tools.EVVETIATools.eTransStatus TStatus)
        {
            try
            {
                TakeResource();
                foreach (CMonObjDesc SearchData in ListOfMonObj)
                {
                    if (SearchData.m_TransID.Equals(TransID))
                    {
                        // Changed in place while the mutex is held, with no UpdateObject call,
                        // because the list holds this very object.
                        SearchData.m_eTransStatus = TStatus;
                        SearchData.m_LastRequest = System.DateTime.Now;

                        // Notify MM
                        SendMessageToMonitoringManager(1);

                        return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.Success;
                    }
                }

                // No record carries this transaction ID.
                return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.TransNotRegistered;
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB058", ex);
            }
            finally
            {
                ReleaseResource();
            }
            return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.InvalidSessionTicket;
        }

        /// <summary>
        /// Stored as given: 0 or a negative value keeps the per-type timeouts, and any positive
        /// value overrides all of them.
        /// </summary>
        public void SetWebClientHeartbeatTimeout(int val)
        {
            WebClientHeartbeatTimeout = val;
        }


        /// <summary>
        /// Starts the watchdog timer of the monitoring manager send thread
        /// </summary>
        public void StartCheckSendEventToMonitoringManagerThreadWatchdogTimer()
        {
            // The handler is attached before the timer is enabled, so the first tick, 5 s later,
            // already runs it; AutoReset keeps the timer firing after that.
            try
            {
                CheckSendEventToMonitoringManagerThreadWatchdogTimer.Elapsed +=
                    new ElapsedEventHandler(OnCheckSendEventToMonitoringManagerThreadWatchdogTimer);
                CheckSendEventToMonitoringManagerThreadWatchdogTimer.AutoReset = true;
                CheckSendEventToMonitoringManagerThreadWatchdogTimer.Enabled = true;
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB005A", ex);
            }
        }

        /// <summary>
        /// Starts the heartbeat checking timer
        /// </summary>
        public void StartHeartbeatChecker()
        {
            try
            {
                // The handler must be attached before Enabled is set.
                CheckClientHeartbeatTimer.Elapsed += new ElapsedEventHandler(OnTimedEventCheckClientHeartbeat);
                CheckClientHeartbeatTimer.AutoReset = true;
                CheckClientHeartbeatTimer.Enabled = true;
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB005", ex);
            }
        }


        /// <summary>
        /// Creates and starts a new thread on every call and keeps only the latest in
        /// SendToSubscriberThreadID, which is the one StopSendToSubscriberThread aborts.
        /// </summary>
        public void StartSendToSubscriberThread()
        {
            // Create the thread object via a ThreadStart delegate.
            SendToSubscriberThreadID = new Thread(new ThreadStart(SendToSubscriberThread));
            // Start the thread
            SendToSubscriberThreadID.Start();
        }

        /// <summary>
        /// Thread.Abort raises ThreadAbortException inside SendToSubscriberThread; before any start
        /// the reference is null and nothing is done.
        /// </summary>
        public void StopSendToSubscriberThread()
        {
            if (SendToSubscriberThreadID != null)
            {
                SendToSubscriberThreadID.Abort();
            }
        }

        /// <summary>
        /// Blocks with no timeout until this thread owns the mutex, then raises the depth count.
        /// Each call must be balanced by exactly one ReleaseResource on the same thread.
        /// </summary>
        private void TakeResource()
        {
            try
            {
                MutexChangingCollection.WaitOne();
                MutexCounter++;
                int counter = MutexCounter;
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB056", ex);
            }
        }

        /// <summary>
        /// Stores obj at its place in the list under the mutex. Callers pass the index that GetObject or
        /// GetObjectWithMatchingSessionTicket returned together with obj, which may be stale by now.
        /// </summary>
        private EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes UpdateObject(CMonObjDesc obj, int iObjectIndex)
        {
            try
            {
                TakeResource();

                // obj is the list's own record: its position now, as a record before it may have been
                // removed since GetObject gave the index
                iObjectIndex = ListOfMonObj.IndexOf(obj);
                ListOfMonObj[iObjectIndex] = obj;

                return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.Success;
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB050", ex);
            }
            finally
            {
                ReleaseResource();
            }
            return EVVETIA.GEN.Tools.EVVETIATools.eMonRetCodes.InvalidSessionTicket;
        }

        /// <summary>
        /// Returns true when the ticket is the server ticket or matches the ticket of a monitored object;
        /// in the latter case the object's last validation time is refreshed. Returns false for a zero
        /// or unknown ticket, or when an error occurs.
        /// </summary>
        /// <param name="ulSessionTicket"></param>
        /// <returns></returns>
        public Boolean ValidateSessionTicket(ulong ulSessionTicket)
        {
            try
            {
                // Zero is tested first, so ticket 0 is rejected even before the server ticket has
                // been drawn, while ulServerSessionTicket is still 0.
                if (ulSessionTicket == 0)
                {
                    m_EventLogger.LogError("MONMB002: " + "No session ticket provided");
                    return false;
                }
                else if (ulSessionTicket != ulServerSessionTicket)
                {
                    int iObjectIndex = 0;

                    // Search for matching ticket
                    CMonObjDesc oData = GetObjectWithMatchingSessionTicket(ulSessionTicket, ref iObjectIndex);
                    if (oData == null)
                    {
                        return false;
                    }

                    // Refreshing the validation time is what keeps a ticket alive, since the
                    // heartbeat timer compares this stamp with TicketExpiryTimeMinutes.
                    oData.m_SessionTicketLastValidation = DateTime.Now.ToUniversalTime();
                    UpdateObject(oData, iObjectIndex);

                    return true;
                }
                else
                {
                    // Server ticket
                    return true;
                }
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB004", ex);
                return false;
            }
        }

        /// <summary>
        /// For IE4 which sends signal at upto 1 second interval, we cannot update ticket last validation time because it is
        /// a high load concurrency process
        /// </summary>
        /// <param name="ulSessionTicket"></param>
        /// <returns></returns>
        private Boolean ValidateSessionTicketOnClientSignalHeartbeat(UInt64 ulSessionTicket)
        {
            Boolean bRet;
            try
            {
                // Only client records are searched, so the server ticket is rejected here, and a
                // zero ticket is logged under its own code.
                if (ulSessionTicket != 0)
                {
                    int iObjectIndex = 0;

                    // Search for matching ticket
                    CMonObjDesc oData = GetObjectWithMatchingSessionTicket(ulSessionTicket, ref iObjectIndex);
                    if (oData == null)
                    {
                        bRet = false;
                    }
                    else
                    {
                        bRet = true;
                    }
                }
                else
                {
                    m_EventLogger.LogError("MONMB043: No session ticket provided.");
                    bRet = false;
                }
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB045", ex);
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Same accept rules as ValidateSessionTicket: zero refused, server ticket accepted,
        /// otherwise any record holding the ticket. Nothing is written and a zero ticket is not
        /// logged, so the check does not extend the ticket's life.
        /// </summary>
        public Boolean ValidateSessionTicketWithNoUpdate(ulong ulSessionTicket)
        {
            try
            {
                if (ulSessionTicket == 0)
                {
                    return false;
                }
                else if (ulSessionTicket != ulServerSessionTicket)
                {
                    int iObjectIndex = 0;
                    // Search for matching ticket
                    CMonObjDesc oData = GetObjectWithMatchingSessionTicket(ulSessionTicket, ref iObjectIndex);
                    if (oData == null)
                    {
                        return false;
                    }
                    return true;
                }
                else
                {
                    // Server ticket
                    return true;
                }
            }
            catch (Exception ex)
            {
                m_EventLogger.LogError("MONMB004", ex);
                return false;
            }
        }


        /// <summary>
        /// Reports through the ref parameters whether an OPR record with this ID holds a live
        /// ticket, and if so its session ID. Because logout zeroes the ticket, a logged-out
        /// operator reads as not logged in. The return value is false only when an exception
        /// occurred.
        /// </summary>
        public Boolean WebIsOperatorAlreadyLoggedIN(UInt64 clientID, ref Boolean AlreadyLoggedIN, ref String outSessionID)
        {
            Boolean bSemaphore = true;
            CMonObjDesc oData = null;
            try
            {
                oData = GetThisWebLoggedInOperator(clientID);
                if (oData == null)
                {
                    AlreadyLoggedIN = false;
                    outSessionID = String.Empty;
                }
                else if (oData.m_SessionTicket <= 0)
                {
                    // m_SessionTicket is unsigned, so the test above is true only for 0, the value
                    // a logout leaves.
                    AlreadyLoggedIN = false;
                    outSessionID = String.Empty;
                }
                else
                {
                    AlreadyLoggedIN = true;
                    outSessionID = oData.m_SessionID;
                }
            }
            catch (Exception ex)
            {
                bSemaphore = false;
                m_EventLogger.LogError("MONMB062", ex);
            }
            return bSemaphore;
        }


        #endregion

    }

    #endregion
}
