/*
 * Looks at each message that comes back from the gateways through HMS before it is routed: the
 * outcome of a transaction (multi-segment Transaction_Status, legacy TransactionResponse) is logged,
 * a failed one as a warning.
 */
using EVVETIA.GEN.Tools;
using EVVETIA.Wireless.BLayer.WirelessTools;
using Multi_Segment_Gateway_Commmands;

namespace EVVETIA.Wireless.BLayer.ServerImplementators
{
    public static class CMessageAnalyzer
    {
        static LogMessages LogEvent = new LogMessages("Wireless");

        public static void ProcessReturnedMessage(Command cmd)
        {
            // Every other message ID returns here without logging anything.
            if (cmd.Message_ID != MessageID.TransactionStatus)
                return;

            // The command is serialized and parsed again as uDHSP_TransactionStatus to reach the
            // typed status fields.
            uDHSP_TransactionStatus status = uDHSP_TransactionStatus.JsonDeserialization(cmd.Serialize());
            string text = string.Format("Transaction {0} of gateway {1}, device {2}: {3} {4} {5}", status.TransactionID,
                status.GatewayID, status.DeviceID, status.TransactionStatus, status.ErrorCode, status.ErrorString);
            // Any status other than Success, including error codes, is logged as a warning.
            if (status.TransactionStatus == uDHSP_TransactionStatus.eTransactionStatus.Success)
                LogEvent.LogMessage(text);
            else
                LogEvent.LogWarning(text);
        }

        public static void ProcessReturnedLegacyMessage(M_XDHSP msg)
        {
            // The as cast yields null for every other legacy message type, which returns without
            // logging.
            XDHSP_TransactionResponse response = msg.GetMessage() as XDHSP_TransactionResponse;
            if (response == null)
                return;

            string text = string.Format("Transaction {0} of gateway {1}, device {2}: {3}", response.TransactionID,
                response.GatewayID, response.DeviceID, response.TransactionStatus);
            // Only COMPLETED_OK is logged as a plain message. Every other status becomes a
            // warning.
            if (response.TransactionStatus == XDHSP_TransactionResponse.eTransactionStatus.COMPLETED_OK)
                LogEvent.LogMessage(text);
            else
                LogEvent.LogWarning(text);
        }
    }
}
