/*
 * Turns REST command objects into gateway protocol messages and hands each finished message to
 * subscribers of a static event, which queue it. Each public entry point takes the current web
 * operation context and checks a named permission; if the check fails, it stops without a message
 * or an exception. Newer commands enter through AddCommandToQueue, which switches on the message
 * ID to a builder that either fills the payload field by field or deserializes the command's own
 * JSON into the matching payload type. Legacy commands build M_XDHSP messages directly, one method
 * per type. Builders re-read the server type from application settings on every call, and the
 * static event is the state all instances share.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel.Web;
using Multi_Segment_Gateway_Commmands;
using EVVETIA.Wireless.BLayer.WirelessTools;
using Multi_Segment_Gateway_Commmands.Legacy;
using System.Configuration;

namespace Multi_SegmentRESTLibrary
{
    /// <summary>
    /// Holds no instance fields. Every built message leaves through the static
    /// AddMessageToQueueEvent, so one subscriber receives the output of every instance.
    /// </summary>
    public class MultiSegmentCommand : IMultiSegmentCommand
    {
        /// <summary>
        /// Subscribers receive messages typed as M_DHSP, and both M_uDHSP and M_XDHSP instances are
        /// passed through this delegate.
        /// </summary>
        public delegate void AddMessageToQueueEventHandlerDelegate(M_DHSP msg);

        /// <summary>
        /// Static, so a handler attached once sees messages from all instances. It must be attached
        /// before commands arrive, or their messages are built and then dropped.
        /// </summary>
        public static event AddMessageToQueueEventHandlerDelegate AddMessageToQueueEvent;

        #region IMultiSegmentCommand Members

        /// <summary>
        /// Creates the gateway command and adds it to the command queue to be sent in the next Keep Alive Message.
        /// </summary>
        /// <param name="cmd"></param>
        public void AddCommandToQueue(Command cmd)
        {
            // The error text set by the permission check is not passed on. A refused command
            // simply ends with nothing raised.
            string authenticationError = string.Empty;
            WebOperationContext context = WebOperationContext.Current;
            // Message IDs with no case below fall through the switch, and no message is built for
            // them.
            switch (cmd.Message_ID)
            {
                case MessageID.GatewayConfiguration: //uDHSP_GatewayConfiguration
                    // Each case checks its own permission name, so one caller may be allowed some
                    // message types and refused others.
                    if (ExtensionMethods.IsAuthorized(context, "Gateway_Configuration", out authenticationError))
                    {
                        // Passing true makes the builder raise the event; the serialized bytes it
                        // also returns are ignored on this path.
                        ConstructGatewayConfigurationMessage(cmd, true);
                    }

                    break;

                case MessageID.GatewayControl: //uDHSP_GatewayControl
                    if (ExtensionMethods.IsAuthorized(context, "Gateway_Control", out authenticationError))
                    {
                        GatewayControl(cmd);
                    }
                    break;

                case MessageID.ZigBeeNetworkControl: //uDHSP_ZigBeeNetworkControl
                    if (ExtensionMethods.IsAuthorized(context, "ZigBee_Network_Control", out authenticationError))
                    {
                        ZigBeeNetworkControl(cmd);
                    }
                    break;

                case MessageID.FirmwareUpdate: //uDHSP_FirmwareUpdate
                    if (ExtensionMethods.IsAuthorized(context, "Firmware_Update", out authenticationError))
                    {
                        FirmwareUpdate(cmd);
                    }
                    break;

                case MessageID.LockControl: //uDHSP_LockControl
                    if (ExtensionMethods.IsAuthorized(context, "Lock_Control", out authenticationError))
                    {
                        LockControl(cmd);
                    }
                    break;

                case MessageID.LockRequest: //uDHSP_LockRequest
                    if (ExtensionMethods.IsAuthorized(context, "Lock_Request", out authenticationError))
                    {
                        LockRequestControl(cmd);
                    }
                    break;

                case MessageID.OTAMessage: //uDHSP_OTAMessage
                    if (ExtensionMethods.IsAuthorized(context, "OTA_Message", out authenticationError))
                    {
                        OTAMessage(cmd);
                    }
                    break;
            }
        }

        private void GatewayControl(Command cmd)
        {
            M_uDHSP msg = new M_uDHSP(eMultiSegmentMessageClass.Gateway_Control, GetServerType());

            // These three control types are filled field by field and get a matching command mask.
            // Every other control type goes through JSON deserialization, so any extra fields it
            // needs must already be in the command's serialized form.
            if ((cmd.GatewayControlType == GatewayControlTypes.Reset) ||
                (cmd.GatewayControlType == GatewayControlTypes.SetCommunicationState) ||
                (cmd.GatewayControlType == GatewayControlTypes.PasswordRecoveryMode))
            {
                uDHSP_GatewayControl gwCont = (uDHSP_GatewayControl)msg.GetMessage();
                gwCont.GatewayID = cmd.GatewayID;
                gwCont.MessageTime = cmd.MessageTime;
                // Convert.ToByte throws OverflowException when Priority is outside 0 to 255, and
                // then nothing is queued.
                gwCont.Priority = Convert.ToByte(cmd.Priority);
                // The device type is fixed to Gateway here and is not taken from the command.
                gwCont.DeviceType = eDeviceTypes.Gateway;
                gwCont.TransactionID = cmd.TransactionID;
                gwCont.DeviceID = cmd.DeviceID;
                gwCont.GatewayUniqueID = cmd.GatewayUniqueID;
                gwCont.NodeID = cmd.NodeID;

                // DetailEventID and SelectedCommand are set as a pair, so each type has both an
                // event identifier and a command mask.
                switch (cmd.GatewayControlType)
                {
                    case GatewayControlTypes.Reset:
                        gwCont.DetailEventID = eWirelessCommandType.ResetToFactory;
                        gwCont.SelectedCommand = uDHSP_GatewayControl.eCommandTypeMasks.Reset_To_Factory;
                        break;

                    case GatewayControlTypes.SetCommunicationState:
                        gwCont.DetailEventID = eWirelessCommandType.SetCommunicationState;
                        gwCont.SelectedCommand = uDHSP_GatewayControl.eCommandTypeMasks.SetCommunicationState;
                        break;

                    case GatewayControlTypes.PasswordRecoveryMode:
                        gwCont.DetailEventID = eWirelessCommandType.PasswordRecoveryMode;
                        gwCont.SelectedCommand = uDHSP_GatewayControl.eCommandTypeMasks.PasswordRecoveryMode;
                        break;
                }
            }
            else
            {
                // Serializes the command and reads it back as the payload type, so fields are
                // carried over by matching JSON names, not by explicit copies.
                uDHSP_GatewayControl gwCont = uDHSP_GatewayControl.JsonDeserialization(cmd.Serialize());
                msg.SetMessage(gwCont);
            }

            // With no subscriber attached, the finished message is discarded without notice. The
            // same check closes every builder.
            if (AddMessageToQueueEvent != null)
                AddMessageToQueueEvent(msg);
        }

        private void ZigBeeNetworkControl(Command cmd)
        {
            M_uDHSP msg = new M_uDHSP(eMultiSegmentMessageClass.ZigBee_Network_Control, GetServerType());

            // Uses the JSON round trip alone, with no per-type adjustment, unlike the legacy
            // ZigBee builder.
            uDHSP_ZigBeeNetworkControl zcont = uDHSP_ZigBeeNetworkControl.JsonDeserialization(cmd.Serialize());
            msg.SetMessage(zcont);

            if (AddMessageToQueueEvent != null)
                AddMessageToQueueEvent(msg);
        }

        private void LockControl(Command cmd)
        {
            M_uDHSP msg = new M_uDHSP(eMultiSegmentMessageClass.Lock_Control, GetServerType());
            uDHSP_LockControl e = uDHSP_LockControl.JsonDeserialization(cmd.Serialize());
            msg.SetMessage(e);

            // After SetMessage, the payload is fetched again through GetMessage, and the
            // command-specific calls below are made on that returned object.
            uDHSP_LockControl lc = (uDHSP_LockControl)msg.GetMessage();
            // ClearTamper, Request and any type not listed leave the payload as deserialized, and
            // the message is still raised below.
            switch (cmd.LockControlType)
            {
                case LockControlTypes.Unlatch:
                    lc.DetailEventID = eWirelessCommandType.RemoteUnlock;
                    lc.RemoteCommand(uDHSP_LockControl.eRemoteLockCommand.ESGIP_REMOTE_UNLOCK);
                    break;

                case LockControlTypes.Lock:
                    lc.DetailEventID = eWirelessCommandType.RemoteLockdown;
                    lc.RemoteCommand(uDHSP_LockControl.eRemoteLockCommand.ESGIP_REMOTE_LOCK);
                    break;

                case LockControlTypes.Unsecure:
                    lc.DetailEventID = eWirelessCommandType.RemotePassage;
                    lc.RemoteCommand(uDHSP_LockControl.eRemoteLockCommand.ESGIP_REMOTE_PASSAGE);
                    break;

                case LockControlTypes.CancelUnsecure:
                    lc.DetailEventID = eWirelessCommandType.CancelPassageLockDown;
                    lc.RemoteCommand(uDHSP_LockControl.eRemoteLockCommand.ESGIP_REMOTE_CANCEL_PASSAGE_LOCK);
                    break;

                case LockControlTypes.NodeProvision:
                    lc.DetailEventID = eWirelessCommandType.RemoteNodeProvision;
                    lc.RemoteCommand(uDHSP_LockControl.eRemoteLockCommand.Node_Provision);
                    break;

                case LockControlTypes.Disdatch:
                    lc.DetailEventID = eWirelessCommandType.RemoteDisdatch;
                    lc.RemoteCommand(uDHSP_LockControl.eRemoteLockCommand.Disdatch);
                    break;

                case LockControlTypes.ClearTamper:
                    break;

                case LockControlTypes.RequestTamperStatus:
                    lc.DetailEventID = eWirelessCommandType.RequestTamperStatus;
                    lc.RemoteCommand(uDHSP_LockControl.eRemoteLockCommand.Request_Tamper_Status);
                    break;

                case LockControlTypes.RequestAudit:
                    lc.DetailEventID = eWirelessCommandType.AuditLock;
                    // Only this case passes cmd.RequestAudit to the payload. Its DetailEventID is
                    // set, but no RemoteCommand call is made.
                    lc.GetMostRecentAudits(cmd.RequestAudit);
                    break;

                case LockControlTypes.Request:
                    break;

                case LockControlTypes.ZACResponse:
                    // The ZAC case sets no DetailEventID. It passes the command's status and lock
                    // ID straight to the payload.
                    lc.ZACResponse(cmd.ZACStatus, cmd.LockID);
                    break;
            }

            if (AddMessageToQueueEvent != null)
                AddMessageToQueueEvent(msg);
        }

        private void LockRequestControl(Command cmd)
        {
            M_uDHSP msg = new M_uDHSP(eMultiSegmentMessageClass.Lock_Request, GetServerType());

            uDHSP_LockRequest lr = uDHSP_LockRequest.JsonDeserialization(cmd.Serialize());
            msg.SetMessage(lr);

            if (AddMessageToQueueEvent != null)
                AddMessageToQueueEvent(msg);
        }

        private void FirmwareUpdate(Command cmd)
        {
            M_uDHSP msg = new M_uDHSP(eMultiSegmentMessageClass.Firmware_Update, GetServerType());

            // Unlike the JSON-based builders, this copies each header field from the command onto
            // the payload returned by GetMessage.
            uDHSP_FirmwareUpdate uFU = (uDHSP_FirmwareUpdate)msg.GetMessage();
            uFU.GatewayID = cmd.GatewayID;
            uFU.MessageTime = cmd.MessageTime;
            uFU.Priority = Convert.ToByte(cmd.Priority);
            uFU.DeviceType = cmd.DeviceType;
            uFU.TransactionID = cmd.TransactionID;
            uFU.DeviceID = cmd.DeviceID;
            uFU.GatewayUniqueID = cmd.GatewayUniqueID;
            uFU.NodeID = cmd.NodeID;

            // FirmwareData is set first as the default payload data. Only the ProgramLock case
            // below can replace it.
            uFU.SetData(cmd.FirmwareData);

            switch (cmd.FirmwareUpdateAction)
            {
                case FirmwareUpdateActionTypes.NoAction:
                    uFU.UpdateAction = uDHSP_FirmwareUpdate.UpdateActions.NoAction;
                    break;

                case FirmwareUpdateActionTypes.ManualVerify:
                    uFU.UpdateAction = uDHSP_FirmwareUpdate.UpdateActions.Verification;
                    break;

                case FirmwareUpdateActionTypes.AutomaticVerify:
                    uFU.UpdateAction = uDHSP_FirmwareUpdate.UpdateActions.Automatic_Verification;
                    break;

                case FirmwareUpdateActionTypes.ProgramLock:
                    // When LockInformation is present, its encoded form replaces FirmwareData.
                    // Without it, the FirmwareData set above stays, but the action still becomes
                    // full lock programming.
                    if (cmd.LockInformation != null)
                    {
                        byte[] data = LockProgramming.Create(cmd.LockInformation);
                        uFU.SetData(data);
                    }

                    uFU.UpdateAction = uDHSP_FirmwareUpdate.UpdateActions.Lock_Programming_Full;
                    break;

                case FirmwareUpdateActionTypes.ClearUpdate:
                    // Raises a separate Clear_Firmware_Store message before this one. A subscriber
                    // therefore receives the clear first, then this message with NoAction.
                    AddClearToQueue(cmd);
                    uFU.UpdateAction = uDHSP_FirmwareUpdate.UpdateActions.NoAction;
                    break;

                case FirmwareUpdateActionTypes.VersionRequest:
                    uFU.UpdateAction = uDHSP_FirmwareUpdate.UpdateActions.FirmwareVersionRequest;
                    break;

                case FirmwareUpdateActionTypes.RestartModule:
                    uFU.UpdateAction = uDHSP_FirmwareUpdate.UpdateActions.RestartModule;
                    break;
            }

            if (AddMessageToQueueEvent != null)
                AddMessageToQueueEvent(msg);
        }

        /// <summary>
        /// Builds the clear message from the same command's header fields. Of the identifiers
        /// copied in FirmwareUpdate, it does not set DeviceID.
        /// </summary>
        private void AddClearToQueue(Command cmd)
        {
            M_uDHSP msg = new M_uDHSP(eMultiSegmentMessageClass.Firmware_Update, GetServerType());
            uDHSP_FirmwareUpdate uFU = (uDHSP_FirmwareUpdate)msg.GetMessage();
            uFU.GatewayID = cmd.GatewayID;
            uFU.MessageTime = cmd.MessageTime;
            uFU.Priority = Convert.ToByte(cmd.Priority);
            uFU.DeviceType = cmd.DeviceType;
            // The clear message always carries transaction 0, not the caller's TransactionID.
            uFU.TransactionID = 0;
            uFU.GatewayUniqueID = cmd.GatewayUniqueID;
            uFU.NodeID = cmd.NodeID;

            uFU.UpdateAction = uDHSP_FirmwareUpdate.UpdateActions.Clear_Firmware_Store;

            if (AddMessageToQueueEvent != null)
                AddMessageToQueueEvent(msg);
        }

        private void OTAMessage(Command cmd)
        {
            M_uDHSP msg = new M_uDHSP(eMultiSegmentMessageClass.OTA_Message, GetServerType());

            uDHSP_OTAMessage ota = (uDHSP_OTAMessage)msg.GetMessage();
            ota.GatewayID = cmd.GatewayID;
            ota.MessageTime = cmd.MessageTime;
            ota.Priority = Convert.ToByte(cmd.Priority);
            // The device type is always Lock, whatever the command's DeviceType says.
            ota.DeviceType = eDeviceTypes.Lock;
            ota.TransactionID = cmd.TransactionID;
            ota.GatewayUniqueID = cmd.GatewayUniqueID;
            ota.NodeID = cmd.NodeID;

            // The ZigBee payload is passed through as supplied, without inspection.
            ota.ZigBeeMessage = cmd.ZigBeeMessage;

            if (AddMessageToQueueEvent != null)
                AddMessageToQueueEvent(msg);
        }

        /// <summary>
        /// Builds the gateway configuration payload, always returns its serialized bytes, and
        /// raises the event only when AddToQueue is true. The queued path and the direct-return
        /// path therefore produce identical content.
        /// </summary>
        private byte[] ConstructGatewayConfigurationMessage(Command gatewayConfig, bool AddToQueue)
        {
            M_uDHSP msg = new M_uDHSP(eMultiSegmentMessageClass.Gateway_Configuration, GetServerType());

            uDHSP_GatewayConfiguration gwConfig = (uDHSP_GatewayConfiguration)msg.GetMessage();
            gwConfig.GatewayID = gatewayConfig.GatewayID;
            gwConfig.GatewayUniqueID = gatewayConfig.GatewayUniqueID;
            // The caller's transaction ID goes into ClientTransactionID with status
            // AcknowledgeReceived, while the message's own TransactionID is set to 0 further down.
            gwConfig.ClientTransactionID = gatewayConfig.TransactionID;
            gwConfig.ClientTransactionStatus = eTransactionStatus.AcknowledgeReceived;

            // A zero device static IP zeroes all three network fields, ignoring any gateway or
            // subnet values in the command. A non-zero device IP copies all three unchanged.
            if (gatewayConfig.DeviceStaticIP == 0)
            {
                // Parsing an all-zero address gives four zero bytes, so the result is 0 regardless
                // of byte order. For non-zero input, ReverseBytes then ToUInt32 turns bytes
                // {1,2,3,4} into 0x01020304 on a little-endian machine.
                gwConfig.DeviceStaticIP = BitConverter.ToUInt32(ReverseBytes(IPAddress.Parse("0.0.0.0").GetAddressBytes()), 0);
                gwConfig.DefaultGatewayIP = BitConverter.ToUInt32(ReverseBytes(IPAddress.Parse("0.0.0.0").GetAddressBytes()), 0);
                gwConfig.SubNetMask = BitConverter.ToUInt32(ReverseBytes(IPAddress.Parse("0.0.0.0").GetAddressBytes()), 0);
            }
            else
            {
                gwConfig.DeviceStaticIP = gatewayConfig.DeviceStaticIP;
                gwConfig.DefaultGatewayIP = gatewayConfig.DefaultGatewayIP;
                gwConfig.SubNetMask = gatewayConfig.SubNetMask;
            }

            gwConfig.DetailEventID = eWirelessCommandType.GatewayConfiguration;
            gwConfig.DeviceID = 0;
            gwConfig.DeviceType = eDeviceTypes.Gateway;
            // The message time comes from the local clock when the message is built, not from the
            // command's MessageTime.
            gwConfig.MessageTime = DateTime.Now;
            gwConfig.OperatorName = "OPERATOR";
            gwConfig.Priority = 0;
            gwConfig.ExtendedPANID = gatewayConfig.ExtendedPANID;
            // Gateway mode follows the configured server type: ZigBee gives 2, and anything else
            // gives 1.
            if (GetServerType() == eWirelessTechnology.ZIGBEE_WIRELESS_TECHNOLOGY)
                gwConfig.GatewayMode = 2;
            else
                gwConfig.GatewayMode = 1;
            gwConfig.ServerPort = gatewayConfig.ServerPort;
            gwConfig.TransactionID = 0;
            gwConfig.ChannelMask = gatewayConfig.ChannelMask;
            // Truncates the process's domain name to at most 60 characters. A 75-character name
            // keeps its first 60, and a shorter one is kept whole.
            gwConfig.LocalDomainName = Environment.UserDomainName.Substring(0, Math.Min(Environment.UserDomainName.Length, 60));
            gwConfig.LocalDNSIP = gatewayConfig.LocalDNSIP;
            // The server name is capped at 50 characters in the same way. A 70-character name
            // keeps its first 50.
            gwConfig.ServerName = gatewayConfig.ServerName.Substring(0, Math.Min(gatewayConfig.ServerName.Length, 50));

            // A zero server static IP stays 0, and a non-zero one is copied as given.
            if (gatewayConfig.ServerStaticIP == 0)
            {
                gwConfig.ServerStaticIP = 0;
            }
            else
            {
                if (gatewayConfig.ServerStaticIP != 0)
                {
                    gwConfig.ServerStaticIP = gatewayConfig.ServerStaticIP;
                }
                else
                {
                    IPEndPoint serverIpaddress = null;
                    bool result = GetIPEndPointForFamily(ref serverIpaddress, AddressFamily.InterNetwork);
                    gwConfig.ServerStaticIP = BitConverter.ToUInt32(ReverseBytes(serverIpaddress.Address.GetAddressBytes()), 0);
                }
            }

            gwConfig.TLSOption = gatewayConfig.TLSOption;

            // Each certificate or key is copied only when non-null. A null field leaves whatever
            // the payload already holds.
            if (gatewayConfig.CACert != null)
                gwConfig.CACert = gatewayConfig.CACert;
            if (gatewayConfig.ClientCert != null)
                gwConfig.ClientCert = gatewayConfig.ClientCert;
            if (gatewayConfig.ClientKey != null)
                gwConfig.ClientKey = gatewayConfig.ClientKey;

            if (AddToQueue && AddMessageToQueueEvent != null)
                AddMessageToQueueEvent(msg);

            // Serializes the message whether or not it was queued, so the bytes match what a
            // subscriber would have received.
            return msg.Serialize();
        }

        /// <summary>
        /// Gives callers the configuration bytes without queuing anything. Unlike
        /// AddCommandToQueue, it makes no permission check of its own.
        /// </summary>
        public byte[] GatewayConfiguration(Command gatewayConfig)
        {
            return ConstructGatewayConfigurationMessage(gatewayConfig, false);
        }
        #endregion

        #region Legacy Interface
        /// <summary>
        /// Creates the gateway command and adds it to the command queue to be sent in the next Keep Alive Message.
        /// </summary>
        /// <param name="cmd"></param>
        public void LegacyLockProgramming(LegacyLockInformation cmd)
        {
            string authenticationError = string.Empty;
            WebOperationContext context = WebOperationContext.Current;

            // Each legacy entry point checks its own permission name and returns silently if
            // refused.
            if (!ExtensionMethods.IsAuthorized(context, "Lock_Programming", out authenticationError))
                return;

            M_XDHSP msg = new M_XDHSP(eLegacyMessageClass.LockConfig);
            XDHSP_LockConfig xLK = XDHSP_LockConfig.JsonDeserialization(cmd.Serialize());
            msg.SetMessage(xLK);

            // Structured LockInformation wins over raw ConfigData and marks the payload as full
            // programming. Either path passes ConfigTimeStamp along with the data.
            if (cmd.LockInformation != null)
            {
                xLK.bFullProgramming = true;
                xLK.SetLockConfig(LockProgramming.Create(cmd.LockInformation), cmd.ConfigTimeStamp);
            }
            else
                xLK.SetLockConfig(cmd.ConfigData, cmd.ConfigTimeStamp);

            if (AddMessageToQueueEvent != null)
                AddMessageToQueueEvent(msg);
        }

        public void LegacyZigBeeNetworkControl(LegacyZigBeeNetworkControl cmd)
        {
            string authenticationError = string.Empty;
            WebOperationContext context = WebOperationContext.Current;

            if (!ExtensionMethods.IsAuthorized(context, "ZigBee_Network_Control", out authenticationError))
                return;

            M_XDHSP msg = new M_XDHSP(eLegacyMessageClass.ZigBeeNetworkControl);
            XDHSP_ZigBeeNetworkControl zcont = XDHSP_ZigBeeNetworkControl.JsonDeserialization(cmd.Serialize());
            msg.SetMessage(zcont);
            // Re-reads the payload from the message so the network-control calls below apply to
            // the object GetMessage returns.
            zcont = (XDHSP_ZigBeeNetworkControl)msg.GetMessage();

            // Control types not listed return before the event, so they are never queued, unlike
            // the unlisted cases in the newer builders.
            switch (cmd.ZigBeeNetworkControlType)
            {
                case ZigBeeNetworkControlTypes.OpenNetwork:
                    // Convert.ToByte throws OverflowException for a duration outside 0 to 255. The
                    // same limit applies to ZigbeeChannel below.
                    zcont.OpenZigbeeNetwork(Convert.ToByte(cmd.JoinOnDuration));
                    zcont.DetailEventID = eWirelessCommandType.JoinModeON;
                    break;

                case ZigBeeNetworkControlTypes.CloseNetwork:
                    zcont.CloseZigbeeNetwork();
                    zcont.DetailEventID = eWirelessCommandType.JoinModeOFF;
                    break;

                case ZigBeeNetworkControlTypes.DestroyNetwork:
                    zcont.DestroyNetwork();
                    zcont.DetailEventID = eWirelessCommandType.DestroyZigBeeNetwork;
                    break;

                case ZigBeeNetworkControlTypes.ChangeChannel:
                    zcont.ChangeZigbeeChannel(Convert.ToByte(cmd.ZigbeeChannel));
                    zcont.DetailEventID = eWirelessCommandType.ChangeZigbeeChannel;
                    break;

                default:
                    return;
            }

            if (AddMessageToQueueEvent != null)
                AddMessageToQueueEvent(msg);
        }

        public void LegacyZigbeeMiscControl(LegacyZigbeeMiscControl cmd)
        {
            string authenticationError = string.Empty;
            WebOperationContext context = WebOperationContext.Current;

            if (!ExtensionMethods.IsAuthorized(context, "Zigbee_Misc_Control", out authenticationError))
                return;

            M_XDHSP msg = new M_XDHSP(eLegacyMessageClass.ZigbeeMiscControl);
            // Pure JSON round trip: the payload carries whatever fields the command serialized,
            // with no further setup.
            XDHSP_ZigbeeMiscControl zcont = XDHSP_ZigbeeMiscControl.JsonDeserialization(cmd.Serialize());
            msg.SetMessage(zcont);

            if (AddMessageToQueueEvent != null)
                AddMessageToQueueEvent(msg);
        }

        public void LegacyLockControl(LegacyLockControl cmd)
        {
            string authenticationError = string.Empty;
            WebOperationContext context = WebOperationContext.Current;

            if (!ExtensionMethods.IsAuthorized(context, "Lock_Control", out authenticationError))
                return;

            M_XDHSP msg = new M_XDHSP(eLegacyMessageClass.LockControl);
            XDHSP_LockControl lockControl = XDHSP_LockControl.JsonDeserialization(cmd.Serialize());
            msg.SetMessage(lockControl);
            lockControl = (XDHSP_LockControl)msg.GetMessage();

            // Only ZACResponse and RemoteCommand change the payload. The other listed values queue
            // it as deserialized, and unlisted values return without queuing.
            switch (cmd.LockControl)
            {
                case Multi_Segment_Gateway_Commmands.LockControl.ZACResponse:
                    XDHSP_LockControl.eZACStatus zacStat = XDHSP_LockControl.eZACStatus.ZACFailed;
                    // Only ZACSucceeded maps to success. Every other incoming status is sent as
                    // ZACFailed.
                    if (cmd.ZACAuthenticated == ZACStatus.ZACSucceeded)
                        zacStat = XDHSP_LockControl.eZACStatus.ZACSucceeded;
                    lockControl.ZACResponse(zacStat, cmd.ZACNodeID);
                    break;
                case Multi_Segment_Gateway_Commmands.LockControl.RemoteCommand:
                    // Unlatch, Lock, Unsecure, Request and Request_Audits make no RemoteCommand
                    // call and queue the payload as deserialized. The next five values each set
                    // their matching command, and unknown values return without queuing.
                    switch (cmd.RemoteLockCommand)
                    {
                        case RemoteLockCommand.Unlatch: break;
                        case RemoteLockCommand.Lock: break;
                        case RemoteLockCommand.Unsecure: break;
                        case RemoteLockCommand.Cancel_Unsecure: lockControl.RemoteCommand(XDHSP_LockControl.eRemoteLockCommand.Cancel_Unsecure); break;
                        case RemoteLockCommand.Node_Provision: lockControl.RemoteCommand(XDHSP_LockControl.eRemoteLockCommand.Node_Provision); break;
                        case RemoteLockCommand.Disdatch: lockControl.RemoteCommand(XDHSP_LockControl.eRemoteLockCommand.Disdatch); break;
                        case RemoteLockCommand.Clear_Tamper: lockControl.RemoteCommand(XDHSP_LockControl.eRemoteLockCommand.Clear_Tamper); break;
                        case RemoteLockCommand.Request_Tamper_Status: lockControl.RemoteCommand(XDHSP_LockControl.eRemoteLockCommand.Request_Tamper_Status); break;
                        case RemoteLockCommand.Request: break;
                        case RemoteLockCommand.Request_Audits: break;
                        default: return;
                    }
                    break;
                case Multi_Segment_Gateway_Commmands.LockControl.UnrequestedStatus: break;
                case Multi_Segment_Gateway_Commmands.LockControl.UnrequestedTamper: break;
                case Multi_Segment_Gateway_Commmands.LockControl.UnrequestedAudits: break;
                case Multi_Segment_Gateway_Commmands.LockControl.RequestedAudits: break;
                case Multi_Segment_Gateway_Commmands.LockControl.Synchronize: break;
                default: return;
            }

            if (AddMessageToQueueEvent != null)
                AddMessageToQueueEvent(msg);
        }

        public void LegacyStatusRequest(LegacyStatusRequest cmd)
        {
            string authenticationError = string.Empty;
            WebOperationContext context = WebOperationContext.Current;

            if (!ExtensionMethods.IsAuthorized(context, "Status_Request", out authenticationError))
                return;

            M_XDHSP msg = new M_XDHSP(eLegacyMessageClass.StatusRequest);
            XDHSP_StatusRequest xSR = XDHSP_StatusRequest.JsonDeserialization(cmd.Serialize());
            msg.SetMessage(xSR);

            if (AddMessageToQueueEvent != null)
                AddMessageToQueueEvent(msg);
        }

        public void LegacyFirmwareUpgrade(LegacyFirmwareUpgrade cmd)
        {
            string authenticationError = string.Empty;
            WebOperationContext context = WebOperationContext.Current;

            if (!ExtensionMethods.IsAuthorized(context, "Firmware_Update", out authenticationError))
                return;

            M_XDHSP msg = new M_XDHSP(eLegacyMessageClass.ZigbeeFirmwareMiscControl);
            XDHSP_FirmwareUpgrade xFU = XDHSP_FirmwareUpgrade.JsonDeserialization(cmd.Serialize());
            msg.SetMessage(xFU);
            // The upgrade data is set after SetMessage, on the payload object the JSON round trip
            // produced. The message class sent is ZigbeeFirmwareMiscControl.
            xFU.SetFirmwareUpgradeData(cmd.FirmwareUpgradeData);

            if (AddMessageToQueueEvent != null)
                AddMessageToQueueEvent(msg);
        }
        #endregion

        /// <summary>
        /// Performs no permission check and builds no message. For example, "abc" returns "You
        /// entered: abc".
        /// </summary>
        public string Test(string value)
        {
            return string.Format("You entered: {0}", value);
        }


        #region private Helper Methods

        /// <summary>
        /// returns the type of server depending on settings in the configuration file.
        /// If settings are not provided, then defaults to Legacy
        /// </summary>
        /// <returns></returns>
        private eWirelessTechnology GetServerType()
        {
            // Starts from EPlex and switches to ZigBee only when the ServiceType setting parses to
            // the ZigBee enum's integer value. A missing or different value keeps EPlex.
            eWirelessTechnology retType = eWirelessTechnology.EPlex;

            // A present but non-numeric ServiceType makes Convert.ToInt32 throw FormatException,
            // which reaches whichever builder called this.
            if (ConfigurationSettings.AppSettings["ServiceType"] != null)
                if (Convert.ToInt32(ConfigurationSettings.AppSettings["ServiceType"]) == (int)eWirelessTechnology.ZIGBEE_WIRELESS_TECHNOLOGY)
                    retType = eWirelessTechnology.ZIGBEE_WIRELESS_TECHNOLOGY;

            return retType;
        }

        /// <summary>
        /// Resolves this machine's host name and stores the first address of the requested family
        /// in ipep, with port 0. It returns false when no address matches or resolution throws, and
        /// in both cases leaves ipep as passed in.
        /// </summary>
        private static bool GetIPEndPointForFamily(ref IPEndPoint ipep, AddressFamily addrFamily)
        {
            bool bRet = true;

            IPHostEntry ipHostEntry = null;

            IPAddress[] addressList;

            string hostname = string.Empty;

            bool bFound = false;

            try
            {
                hostname = Dns.GetHostName();
                ipHostEntry = Dns.GetHostEntry(hostname);
                addressList = ipHostEntry.AddressList;

                int cnt = 0;

                // Stops at the first match, so a host with several IPv4 addresses yields only the
                // first one in the resolver's order.
                while ((cnt < addressList.Length) && (!bFound))
                {
                    if (addressList[cnt].AddressFamily == addrFamily)
                    {
                        ipep = new IPEndPoint(addressList[cnt], 0);

                        bFound = true;

                    }
                    ++cnt;
                }

                if (!bFound)
                {
                    bRet = false;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Reverses the array in place and returns the same instance, so the caller's array is
        /// changed. For example, {1,2,3,4} becomes {4,3,2,1}.
        /// </summary>
        private static byte[] ReverseBytes(byte[] inArray)
        {
            byte temp;

            int highCtr = inArray.Length - 1;

            // Swaps only Length/2 pairs, so the middle byte of an odd-length array stays where it
            // is, and an empty array is returned untouched.
            for (int ctr = 0; ctr < inArray.Length / 2; ctr++)
            {
                temp = inArray[ctr];
                inArray[ctr] = inArray[highCtr];
                inArray[highCtr] = temp;
                highCtr -= 1;
            }
            return inArray;
        }

        #endregion
    }
}
