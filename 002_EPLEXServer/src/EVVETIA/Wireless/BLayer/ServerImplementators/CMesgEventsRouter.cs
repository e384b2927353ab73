/*
 * The event router of the server (EPLEXService.CMesgEventsRouterObj): every gateway message that HMS
 * forwards ends here, as an M_uDHSP (multi-segment) or an M_XDHSP (legacy). Each one is logged; each
 * lock event and lock audit is exported as an access transaction through the OutputModule, with the
 * values the message holds (event code, time, lock, user).
 */
using System;
using EPLEXServer;
using EVVETIA.GEN.Tools;
using EVVETIA.Wireless.BLayer.WirelessTools;

namespace EVVETIA.Wireless.BLayer.ServerImplementators
{
    public class CMesgEventsRouter
    {
        static LogMessages LogEvent = new LogMessages("Wireless");
        private OutputModule outputModule = new OutputModule();

        public void ProcessGatewayMessage(M_DHSP msg)
        {
            LogEvent.LogMessage("Gateway message " + msg.GetType().Name + ":" + Environment.NewLine + msg.ToString());

            DHSP message = msg.GetMessage();
            if (message is XDHSP_LockEvent)
            {
                foreach (XDHSP_LockEvent.LockEventInfo e in ((XDHSP_LockEvent)message).EventList)
                    Export((int)e.m_Event, e.m_EventTime, e.m_LockID, e.m_UserID.ToString());
            }
            else if (message is XDHSP_LockAudit)
            {
                foreach (XDHSP_LockAudit.LockEventInfo e in ((XDHSP_LockAudit)message).EventList)
                    Export((int)e.m_Event, e.m_EventTime, e.m_LockID, e.m_UserID.ToString());
            }
            else if (message is uDHSP_LockStatus)
            {
                // a lock status that carries audits (MessageID.Lock_Status_Update)
                uDHSP_LockStatus status = (uDHSP_LockStatus)message;
                if (status.LockEvent != null && status.LockEvent.Length > 0)
                    Export((int)status.LockEventCode, status.MessageTime, status.LockID, string.Empty);
            }
        }

        private void Export(int eventCode, DateTime time, int lockID, string userID)
        {
            outputModule.Send(eventCode, time, lockID, string.Empty, Guid.Empty, Guid.Empty, string.Empty, Guid.Empty,
                string.Empty, string.Empty, Guid.Empty, userID, Guid.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
        }
    }
}
