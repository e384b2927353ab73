/*
 * Exposes the monitoring operations of MonitoringManager as instance methods. Each public method
 * passes its arguments unchanged to the MonitoringManager member of the same or nearly the same
 * name and returns that member's result. Every forwarded call is wrapped in try/catch, so no
 * exception leaves this class. Instead the exception goes to LogEvent.LogError and a fixed
 * fallback is returned: eMonRetCodes.Failed, null, string.Empty, 0, a "none" enum value,
 * eClientStatus.Problem, eTransStatus.TransCompletedError or DateTime.MinValue. The class has no
 * fields, so callers carry the session ticket on most calls.
 */
using System;
using System.Collections;
using System.Data;
using EVVETIA.GEN.Tools;
using static EVVETIA.GEN.Tools.EVVETIATools;

namespace EVVETIA.GEN.Server.Tools
{
    /// <summary>
    /// Summary description for CMonitoringManager.
    /// </summary>
    public class CMonitoringManager : CMarshalByRefObjectBase
    {
        #region Constructors

        /// <summary>
        /// Empty constructor. With no instance state there is nothing to set up, so every instance
        /// forwards to the same MonitoringManager members.
        /// </summary>
        public CMonitoringManager()
        {
        }

        #endregion

        /// <summary>
        /// Pattern shared by every eMonRetCodes method: an exception is logged, control leaves the
        /// catch and the method returns Failed. A caller cannot tell a thrown error from
        /// MonitoringManager itself returning Failed except through the error log.
        /// </summary>
        public eMonRetCodes ClientCloseRequest(ulong clientId, eClientType clientType, eWinAppType winAppType, ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.ClientCloseRequest(clientId, clientType, winAppType, ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }

            // Reached only after the catch runs, because a successful call has already returned
            // from inside the try.
            return eMonRetCodes.Failed;
        }

        /// <summary>
        /// All eight arguments go through in the same order, including the CleanEncoder flag and
        /// both names. Nothing is checked here, so a null or empty ReqComputerName or RequesterName
        /// reaches MonitoringManager as given.
        /// </summary>
        public eMonRetCodes ClientRequestEncoder(
            ulong clientId,
            eClientType clientType,
            ulong EncID,
            long TransID,
            string ReqComputerName,
            string RequesterName,
            bool CleanEncoder,
            ulong ulSessionTicket
        )
        {
            try
            {
                return MonitoringManager.ClientRequestEncoder(clientId, clientType, EncID, TransID, ReqComputerName, RequesterName, CleanEncoder, ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }
            return eMonRetCodes.Failed;
        }

        /// <summary>
        /// Short overload without app type or session ID. It calls the three-argument
        /// MonitoringManager overload, not the five-argument one with default values filled in.
        /// </summary>
        public eMonRetCodes ClientSignalHeartbeat(ulong clientID, eClientType clientType, ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.ClientSignalHeartbeat(clientID, clientType, ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }
            return eMonRetCodes.Failed;
        }

        /// <summary>
        /// Full heartbeat overload. The winAppType and sessionID pass through untouched, alongside
        /// the ticket.
        /// </summary>
        public eMonRetCodes ClientSignalHeartbeat(ulong clientID, eClientType clientType, eWinAppType winAppType, string sessionID, ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.ClientSignalHeartbeat(clientID, clientType, winAppType, sessionID, ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }
            return eMonRetCodes.Failed;
        }

        /// <summary>
        /// Forwards the same four values as ClientCloseRequest, but to
        /// MonitoringManager.ClientUnavailable, and falls back to Failed the same way.
        /// </summary>
        public eMonRetCodes ClientUnavailable(ulong clientId, eClientType clientType, eWinAppType winAppType, ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.ClientUnavailable(clientId, clientType, winAppType, ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }

            return eMonRetCodes.Failed;
        }

        /// <summary>
        /// Identifies the caller by workstation name rather than by client ID and type. A null name
        /// is forwarded as is.
        /// </summary>
        public eMonRetCodes EncoderBatchSignalHeartbeat(string sWorkstationName, ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.EncoderBatchSignalHeartbeat(sWorkstationName, ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }

            return eMonRetCodes.Failed;
        }

        /// <summary>
        /// Returns null on failure rather than an empty list, so callers must test for null before
        /// iterating. Here the fallback is returned from inside the catch instead of after it.
        /// </summary>
        public ArrayList EncoderGetAllLoggedIn(ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.EncoderGetAllLoggedIn(ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
                return null;
            }
        }

        /// <summary>
        /// Busy, faulty and the other encoder state reports all fall back to eMonRetCodes.Failed.
        /// </summary>
        public eMonRetCodes EncoderIsBusy(ulong EncID, ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.EncoderIsBusy(EncID, ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }

            return eMonRetCodes.Failed;
        }

        public eMonRetCodes EncoderIsFaulty(ulong EncID, ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.EncoderIsFaulty(EncID, ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }

            return eMonRetCodes.Failed;
        }

        /// <summary>
        /// EncID and pTransID are signed long here, while EncoderIsBusy and several others take a
        /// ulong EncID. The values go through without conversion to the matching MonitoringManager
        /// signature.
        /// </summary>
        public eMonRetCodes EncoderIsProcessingCardReadingEncodingStarted(long EncID, long pTransID, ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.EncoderIsProcessingCardReadingEncodingStarted(EncID, pTransID, ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }

            return eMonRetCodes.Failed;
        }

        public eMonRetCodes EncoderIsProcessingData(ulong EncID, ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.EncoderIsProcessingData(EncID, ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }

            return eMonRetCodes.Failed;
        }

        /// <summary>
        /// Takes a ulong EncID but a signed long pTransID, the same mix that
        /// MonitoringManager.EncoderIsProcessingRequest receives.
        /// </summary>
        public eMonRetCodes EncoderIsProcessingRequest(ulong EncID, long pTransID, ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.EncoderIsProcessingRequest(EncID, pTransID, ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }

            return eMonRetCodes.Failed;
        }

        /// <summary>
        /// Signed long EncID again, like EncoderIsProcessingCardReadingEncodingStarted. No
        /// conversion or range check is made before forwarding.
        /// </summary>
        public eMonRetCodes EncoderIsProcessingRequestRemoveCard(long EncID, long pTransID, ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.EncoderIsProcessingRequestRemoveCard(EncID, pTransID, ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }

            return eMonRetCodes.Failed;
        }

        /// <summary>
        /// CyclesSinceLastCleaning is passed as an int with no range check, so zero or negative
        /// counts reach MonitoringManager unchanged.
        /// </summary>
        public eMonRetCodes EncoderIsReadyToEncode(ulong EncID, int CyclesSinceLastCleaning, ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.EncoderIsReadyToEncode(EncID, CyclesSinceLastCleaning, ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }

            return eMonRetCodes.Failed;
        }

        /// <summary>
        /// Unlike the other encoder reports it takes no session ticket, so this wrapper can be
        /// called without holding one.
        /// </summary>
        public eMonRetCodes EncoderIsStarting(ulong EncID)
        {
            try
            {
                return MonitoringManager.EncoderIsStarting(EncID);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }

            return eMonRetCodes.Failed;
        }

        public ulong GetClientSessionTicket(ulong clientID, eClientType clientType, ref ulong ulSessionTicket)
        {
            // ul starts at 0, so a thrown exception yields 0. ulSessionTicket is passed by ref, so
            // whatever MonitoringManager writes to it reaches the caller. After a 0 result its
            // value should not be relied on.
            ulong ul = 0;

            try
            {
                ul = MonitoringManager.GetClientSessionTicket(clientID, clientType, ref ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }

            return ul;
        }

        /// <summary>
        /// Same as the overload above with winAppType added. It also returns 0 when
        /// MonitoringManager throws.
        /// </summary>
        public ulong GetClientSessionTicket(ulong clientID, eClientType clientType, eWinAppType winAppType, ref ulong ulSessionTicket)
        {
            ulong ul = 0;

            try
            {
                ul = MonitoringManager.GetClientSessionTicket(clientID, clientType, winAppType, ref ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }

            return ul;
        }

        /// <summary>
        /// Ticket-only query. On failure it returns eClientStatus.Problem as a typed enum value.
        /// </summary>
        public eClientStatus GetClientStatus(ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.GetClientStatus(ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }

            return eClientStatus.Problem;
        }

        /// <summary>
        /// Numeric variant. The fallback is eClientStatus.Problem cast to ulong, so callers compare
        /// the return with that enum's value. retStatus is not reset in the catch, so after a
        /// failure it keeps its old value or whatever MonitoringManager assigned before throwing.
        /// </summary>
        public ulong GetClientStatus(ulong clientId, ref long retStatus, eClientType clientType, eWinAppType winAppType, ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.GetClientStatus(clientId, ref retStatus, clientType, winAppType, ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
                return (ulong)eClientStatus.Problem;
            }
        }

        /// <summary>
        /// Same numeric fallback as the overload above, without the retStatus output or app type.
        /// </summary>
        public ulong GetClientStatus(ulong clientId, eClientType clientType, ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.GetClientStatus(clientId, clientType, ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
                return (ulong)eClientStatus.Problem;
            }
        }

        /// <summary>
        /// Returns string.Empty on failure, which callers cannot tell apart from an empty message.
        /// </summary>
        public string GetClientStatusMessage(eClientStatus eStatus, ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.GetClientStatusMessage(eStatus, ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Falls back to eClientType.none.
        /// </summary>
        public eClientType GetClientType(ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.GetClientType(ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }

            return eClientType.none;
        }

        /// <summary>
        /// The four ref outputs are filled by MonitoringManager and left as they are by the catch.
        /// The failure value is eClientStatus.Problem cast to ulong, the same number the
        /// client-status overloads use.
        /// </summary>
        public ulong GetEncoderStatus(ulong encoderId, ref long retStatus, ref string ReqComputerName, ref string RequesterName, ref bool DoesEncoderNeedCleaning, ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.GetEncoderStatus(encoderId, ref retStatus, ref ReqComputerName, ref RequesterName, ref DoesEncoderNeedCleaning, ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);

                return (ulong)eClientStatus.Problem;
            }
        }

        /// <summary>
        /// Returns string.Empty when MonitoringManager throws.
        /// </summary>
        public string GetExtraInfo(ulong clientID, eClientType clientType, eWinAppType winAppType, ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.GetExtraInfo(clientID, clientType, winAppType, ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Only the ticket is passed. No position is kept in this class, so the place GetNext
        /// continues from is not held here.
        /// </summary>
        public eMonRetCodes GetFirst(ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.GetFirst(ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }

            return eMonRetCodes.Failed;
        }

        /// <summary>
        /// On failure the fallback comes from GetTDateTime below, which makes a second
        /// MonitoringManager call. If that call throws too, it logs again and yields
        /// DateTime.MinValue. Trace: the first call throws, one error is logged, GetTDateTime
        /// throws, a second error is logged, and the caller receives MinValue.
        /// </summary>
        public DateTime GetLastLoginDateTime(ulong clientID, eClientType clientType, ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.GetLastLoginDateTime(clientID, clientType, ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
                return GetTDateTime(ulSessionTicket);
            }
        }

        /// <summary>
        /// Same two-step fallback as above, with winAppType forwarded as well.
        /// </summary>
        public DateTime GetLastLoginDateTime(ulong clientID, eClientType clientType, eWinAppType winAppType, ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.GetLastLoginDateTime(clientID, clientType, winAppType, ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
                return GetTDateTime(ulSessionTicket);
            }
        }

        /// <summary>
        /// Logout time query. On failure it falls back to GetTDateTime, which in turn may fall back
        /// to DateTime.MinValue.
        /// </summary>
        public DateTime GetLastLogoutDateTime(ulong clientID, eClientType clientType, ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.GetLastLogoutDateTime(clientID, clientType, ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
                return GetTDateTime(ulSessionTicket);
            }
        }

        /// <summary>
        /// Four-argument logout time. It has the same GetTDateTime fallback as the other three date
        /// queries.
        /// </summary>
        public DateTime GetLastLogoutDateTime(ulong clientID, eClientType clientType, eWinAppType winAppType, ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.GetLastLogoutDateTime(clientID, clientType, winAppType, ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
                return GetTDateTime(ulSessionTicket);
            }
        }

        /// <summary>
        /// Returns 0 on failure, the same value as when no clients are logged in.
        /// </summary>
        public int GetLoggedClientQty(ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.GetLoggedClientQty(ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
                return 0;
            }
        }

        /// <summary>
        /// Returns null on failure, so callers must check before reading rows.
        /// </summary>
        public DataTable GetMonObjectList(ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.GetMonObjectList(ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
                return null;
            }
        }

        /// <summary>
        /// string.Empty on failure.
        /// </summary>
        public string GetMonRetCodesMessage(eMonRetCodes eCode, ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.GetMonRetCodesMessage(eCode, ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Ticket only, like GetFirst. Failure yields eMonRetCodes.Failed, which a loop calling
        /// GetNext will also see as a stop value.
        /// </summary>
        public eMonRetCodes GetNext(ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.GetNext(ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }

            return eMonRetCodes.Failed;
        }

        /// <summary>
        /// Returns 0 on failure. A caller cannot tell this from an object whose ID
        /// MonitoringManager reports as 0.
        /// </summary>
        public ulong GetObjectID(ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.GetObjectID(ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
                return 0;
            }
        }

        /// <summary>
        /// Falls back to eObjStatus.none.
        /// </summary>
        public eObjStatus GetObjectStatus(ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.GetObjectStatus(ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }

            return eObjStatus.none;
        }

        /// <summary>
        /// Named GetObjStatusMessage here but forwards to MonitoringManager.GetObjectStatusMessage.
        /// Returns string.Empty on failure.
        /// </summary>
        public string GetObjStatusMessage(eObjStatus objStatus, ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.GetObjectStatusMessage(objStatus, ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
                return string.Empty;
            }
        }

        public ulong GetServerSessionTicket()
        {
            // Takes no ticket, and ul starts at 0, so 0 is returned when MonitoringManager throws.
            ulong ul = 0;

            try
            {
                ul = MonitoringManager.GetServerSessionTicket();
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }

            return ul;
        }

        /// <summary>
        /// Also serves as the fallback for the four login and logout date methods above. Its own
        /// failure value is DateTime.MinValue, which ends that chain.
        /// </summary>
        public DateTime GetTDateTime(ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.GetTDateTime(ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Takes no session ticket. Returns 0 on failure.
        /// </summary>
        public ulong GetTransactionId(ulong clientId, eClientType clientType, eWinAppType winAppType)
        {
            try
            {
                return MonitoringManager.GetTransactionId(clientId, clientType, winAppType);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
                return 0;
            }
        }

        /// <summary>
        /// A failure is reported as TransCompletedError, so a caller sees the transaction as
        /// finished with an error even when only this query failed.
        /// </summary>
        public eTransStatus GetTransactionStatus(ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.GetTransactionStatus(ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }
            return eTransStatus.TransCompletedError;
        }

        /// <summary>
        /// Same TransCompletedError fallback for a lookup by TransID.
        /// </summary>
        public eTransStatus GetTransactionStatus(long TransID, ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.GetTransactionStatus(TransID, ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }
            return eTransStatus.TransCompletedError;
        }

        /// <summary>
        /// Falls back to eWinAppType.none.
        /// </summary>
        public eWinAppType GetWinAppType(ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.GetWinAppType(ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }

            return eWinAppType.none;
        }

        /// <summary>
        /// ulSessionTicket is by ref, so a ticket set by MonitoringManager reaches the caller. When
        /// the result is Failed, returned or from the catch, the ref value should not be used as a
        /// ticket.
        /// </summary>
        public eMonRetCodes Login(ulong clientId, string workstation, eClientType clientType, ref ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.Login(clientId, workstation, clientType, ref ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }

            return eMonRetCodes.Failed;
        }

        /// <summary>
        /// Longer login that also forwards winAppType, clientName and sessionID. It has the same
        /// ref ticket and Failed fallback.
        /// </summary>
        public eMonRetCodes Login(ulong clientId, string workstation, eClientType clientType, eWinAppType winAppType, string clientName, string sessionID, ref ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.Login(clientId, workstation, clientType, winAppType, clientName, sessionID, ref ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }

            return eMonRetCodes.Failed;
        }

        /// <summary>
        /// Logout by client ID and type with the caller's ticket.
        /// </summary>
        public eMonRetCodes Logout(ulong clientId, eClientType clientType, ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.Logout(clientId, clientType, ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }

            return eMonRetCodes.Failed;
        }

        /// <summary>
        /// Logout variant that also passes winAppType to the four-argument MonitoringManager
        /// overload.
        /// </summary>
        public eMonRetCodes Logout(ulong clientID, eClientType clientType, eWinAppType winAppType, ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.Logout(clientID, clientType, winAppType, ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }

            return eMonRetCodes.Failed;
        }

        /// <summary>
        /// Takes no session ticket, so this logout path does not depend on the caller holding one.
        /// </summary>
        public eMonRetCodes LogoutAutomatic(ulong clientID, eClientType clientType, eWinAppType winAppType)
        {
            try
            {
                return MonitoringManager.LogoutAutomatic(clientID, clientType, winAppType);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }

            return eMonRetCodes.Failed;
        }

        public eMonRetCodes LogoutAutomatic(ulong clientID, eClientType clientType)
        {
            try
            {
                // The two-argument form fills in eWinAppType.none explicitly, so it behaves as the
                // three-argument LogoutAutomatic called with that app type.
                return MonitoringManager.LogoutAutomatic(clientID, clientType, eWinAppType.none);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }

            return eMonRetCodes.Failed;
        }

        /// <summary>
        /// Pattern for void MonitoringManager operations: retVal starts false and becomes true only
        /// after the call returns. True therefore means only that no exception was thrown.
        /// </summary>
        public bool NotifyMMClientsOnEvent(bool bVal)
        {
            bool retVal = false;

            try
            {
                MonitoringManager.NotifyMMClientsOnEvent(bVal);
                retVal = true;
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }

            return retVal;
        }

        /// <summary>
        /// Identified by a session ID string instead of a session ticket. Failed on exception.
        /// </summary>
        public eMonRetCodes PauseHeartbeat(ulong clientId, eClientType clientType, eWinAppType winAppType, string sSessionID)
        {
            try
            {
                return MonitoringManager.PauseHeartbeat(clientId, clientType, winAppType, sSessionID);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }

            return eMonRetCodes.Failed;
        }

        /// <summary>
        /// Same shape as EncoderBatchSignalHeartbeat, keyed by workstation name with a ticket, but
        /// forwarded to the PMS batch member.
        /// </summary>
        public eMonRetCodes PMSBatchSignalHeartbeat(string sWorkstationName, ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.PMSBatchSignalHeartbeat(sWorkstationName, ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }

            return eMonRetCodes.Failed;
        }

        /// <summary>
        /// Counterpart of PauseHeartbeat, taking the same four arguments.
        /// </summary>
        public eMonRetCodes ResumeHeartbeat(ulong clientId, eClientType clientType, eWinAppType winAppType, string sSessionID)
        {
            try
            {
                return MonitoringManager.ResumeHeartbeat(clientId, clientType, winAppType, sSessionID);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }

            return eMonRetCodes.Failed;
        }

        /// <summary>
        /// Exposed as SetActivateSound but forwards to MonitoringManager.SetActiveSound. Returns
        /// true when that call does not throw.
        /// </summary>
        public bool SetActivateSound(bool val)
        {
            bool retVal = false;

            try
            {
                MonitoringManager.SetActiveSound(val);
                retVal = true;
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }

            return retVal;
        }

        /// <summary>
        /// Passes the LogMessages instance through as is, so a null argument reaches
        /// MonitoringManager unchanged.
        /// </summary>
        public bool SetEventLog(LogMessages EventLog)
        {
            bool retVal = false;

            try
            {
                MonitoringManager.SetEventLog(EventLog);
                retVal = true;
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }

            return retVal;
        }

        /// <summary>
        /// val is forwarded with no check for zero or negative values.
        /// </summary>
        public bool SetNumberOfCyclesBeforeCleaning(int val)
        {
            bool retVal = false;

            try
            {
                MonitoringManager.SetNumberOfCyclesBeforeCleaning(val);
                retVal = true;
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }

            return retVal;
        }

        /// <summary>
        /// val is forwarded unchanged with no range check. True means only that the setter did not
        /// throw.
        /// </summary>
        public bool SetTicketExpiryTimeMinutes(int val)
        {
            bool retVal = false;

            try
            {
                MonitoringManager.SetTicketExpiryTimeMinutes(val);
                retVal = true;
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }

            return retVal;
        }

        /// <summary>
        /// Returns Failed on exception, the same value MonitoringManager may return for a rejected
        /// change.
        /// </summary>
        public eMonRetCodes SetTransactionStatus(long TransID, eTransStatus transStatus, ulong ulSessionTicket)
        {
            try
            {
                return MonitoringManager.SetTransactionStatus(TransID, transStatus, ulSessionTicket);
            }
            catch (Exception ex)
            {
               LogEvent.LogError(ex);
            }

            return eMonRetCodes.Failed;
        }


        /// <summary>
        /// Same pattern as the other setters: no range check, and true only when no exception
        /// occurs.
        /// </summary>
        public bool SetWebClientHeartbeatTimeout(int val)
        {
            bool retVal = false;

            try
            {
                MonitoringManager.SetWebClientHeartbeatTimeout(val);
                retVal = true;
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }

            return retVal;
        }

        /// <summary>
        /// Void start call. An exception is logged and dropped, so the caller gets no sign that the
        /// watchdog did not start.
        /// </summary>
        public void StartCheckSendEventToMonitoringManagerThreadWatchdogTimer()
        {
            try
            {
                MonitoringManager.StartCheckSendEventToMonitoringManagerThreadWatchdogTimer();
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }
        }

        /// <summary>
        /// Like the watchdog start above, a failure here is visible only in the error log.
        /// </summary>
        public void StartHeartbeatChecker()
        {
            try
            {
                MonitoringManager.StartHeartbeatChecker();
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }
        }

        /// <summary>
        /// Unlike the two void starters, this reports success as a bool. True means the call
        /// returned without throwing.
        /// </summary>
        public bool StartSendToSubscriberThread()
        {
            bool retVal = false;

            try
            {
                MonitoringManager.StartSendToSubscriberThread();
                retVal = true;
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }

            return retVal;
        }

        /// <summary>
        /// Mirrors StartSendToSubscriberThread, returning false only when the stop call throws.
        /// </summary>
        public bool StopSendToSubscriberThread()
        {
            bool retVal = false;

            try
            {
                MonitoringManager.StopSendToSubscriberThread();
                retVal = true;
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }

            return retVal;
        }

        /// <summary>
        /// Always validates with the timer update. With one argument, C# overload resolution
        /// prefers this method over the optional-parameter overload, so this path is the one taken.
        /// </summary>
        public bool ValidateSessionTicket(ulong ulSessionTicket)
        {
            return ValidateSessionTicket(ulSessionTicket, true);
        }

        public bool ValidateSessionTicket(ulong ulSessionTicket, bool updateTimer = true)
        {
            bool retVal = false;

            try
            {
                // updateTimer chooses between MonitoringManager.ValidateSessionTicket and
                // ValidateSessionTicketWithNoUpdate. An exception leaves retVal false, so a failed
                // check reads as an invalid ticket.
                retVal = updateTimer ? MonitoringManager.ValidateSessionTicket(ulSessionTicket) : MonitoringManager.ValidateSessionTicketWithNoUpdate(ulSessionTicket);
            }
            catch (Exception ex)
            {
                LogEvent.LogError(ex);
            }

            return retVal;
        }
    }
}
