/*
 * Accepts TLS connections from HMS on the configured listen IP and port and reads text messages
 * that end in a literal \N. It deserializes each one as a Command or a LegacyCommand and puts it
 * on a shared priority queue. A worker thread empties that queue, wraps each command in an M_uDHSP
 * or M_XDHSP message, and passes it to the message analyzer and to
 * EPLEXService.CMesgEventsRouterObj. Each HMS connection has its own read loop. The accept loop,
 * the queue, and the processing and disposed flags are shared by every connection. The constructor
 * subscribes the worker starter to the queue before it starts listening, and Dispose stops both
 * the accept loop and the worker.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using GenericTools;
using EVVETIA.GEN.Tools;
using EVVETIA.Wireless.BLayer.ServerImplementators;
using EVVETIA.Wireless.BLayer.WirelessTools;
using Multi_Segment_Gateway_Commmands;
using Multi_Segment_Gateway_Commmands.Legacy;

namespace EPLEXServer
{
    /// <summary>
    /// Owns a single TcpListener. Every accepted connection runs its own chain of asynchronous
    /// reads, and all of them feed the one queue.
    /// </summary>
    internal class HMS_Listener
    {
        /// <summary>
        /// Built once in the constructor and reused by every BeginAcceptTcpClient call, from both
        /// StartListener and OnAcceptConnection.
        /// </summary>
        AsyncCallback onAcceptConnection;
        static EVVETIA.GEN.Tools.LogMessages LogEvent = new EVVETIA.GEN.Tools.LogMessages("Wireless");
        TcpListener listener = null;
        /// <summary>
        /// True while a worker thread is draining the queue. StartProcessing sets it, and it is
        /// cleared when the queue runs dry or when Dispose is called.
        /// </summary>
        bool processing = false;
        /// <summary>
        /// Set only by Dispose. Once it is true, the accept loop is not re-armed and no new worker
        /// is started.
        /// </summary>
        bool disposed = false;
        private 
        PriorityQueueManager<object> _commandsFromHMSQueue = new PriorityQueueManager<object>();
        public HMS_Listener()
        {
            // Port and IP come from static service settings, so they must be set before this
            // object is built. IPAddress.Parse throws on a malformed address.
            int port = EPLEXService.hmsListenPort;                               // Port number for the service
            IPAddress ip = IPAddress.Parse(EPLEXService.hmsListenIP);
            listener = new TcpListener(ip, port);
            onAcceptConnection = new AsyncCallback(OnAcceptConnection);
            // Subscribed before StartListener, so that the first command queued from any
            // connection already starts a worker.
            _commandsFromHMSQueue.newObjectQueued += StartProcessing;

            StartListener();
        }

        // One per HMS connection, so that connections never share a read buffer or a partial message
        class HMSConnection
        {
            public SslStream ssl;
            /// <summary>
            /// One read fills at most these 1,000,000 bytes. A longer message is pieced together
            /// over several reads through bufferString.
            /// </summary>
            public byte[] ReadBuffer = new byte[1000000];
            /// <summary>
            /// Text received but not yet closed by a \N terminator. It starts as null, and
            /// appending to null gives just the new text.
            /// </summary>
            public string bufferString;
        }


        /// <summary>
        /// Starts listening and posts only the first accept. Each later accept is posted by
        /// OnAcceptConnection. A failure here is logged and never retried, so the listener then
        /// stays down.
        /// </summary>
        private void StartListener()
        {
            try
            {
                if (listener != null)
                {
                    listener.Start();
                    // The listener is passed as the state object so that the callback can complete
                    // the accept and re-arm it without reaching for the field.
                    listener.BeginAcceptTcpClient(onAcceptConnection, listener);
                }
            }
            catch (System.Exception ex)
            {
                LogEvent.LogError(string.Format("Failed To Start HMS Listener ({0}): ", listener.LocalEndpoint), ex);
            }
        }
        /// <summary>
        /// Completes one accept and picks the server certificate. It then runs a blocking TLS 1.2
        /// handshake that requires a client certificate, and starts the first read on success. The
        /// finally block re-arms the accept on every path, whether the connection succeeded,
        /// failed, or had no certificate, as long as Dispose has not been called.
        /// </summary>
        private void OnAcceptConnection(IAsyncResult result)
        {
            TcpListener L = result.AsyncState as TcpListener;
            TcpClient C = null;
            SslStream S = null;

            try
            {
                C = L.EndAcceptTcpClient(result);
                // Keep-alive probes let the operating system notice a dead peer on a connection
                // that otherwise only waits for reads.
                C.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                int Port = ((IPEndPoint)C.Client.RemoteEndPoint).Port;
                // The inner network stream is left open when the SslStream is closed.
                // CertificateValidation decides whether the client's certificate is accepted.
                S = new SslStream(C.GetStream(), true, CertificateValidation);
                // Load cert
                string ip = EPLEXService.hmsListenIP;
                var certificate = new X509Certificate2();
                X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadOnly);
                // Looks for a certificate whose subject name matches the configured listen IP. On
                // .NET, Find itself keeps only valid certificates. On Mono, every match is
                // returned and then filtered by ValidOffline.
                var certs = store.Certificates.Find(X509FindType.FindBySubjectName, ip, !IsMono);
                if (IsMono)
                    certs = ValidOffline(certs);
                store.Close();
                // When several certificates match, the first one in the returned collection is
                // used.
                if (certs.Count > 0)
                {
                    certificate = certs[0];
                }
                else
                {
                    // With no usable certificate, the client is closed before any handshake. The
                    // return still goes through the finally block, so later connections are still
                    // accepted and get the same check.
                    LogEvent.LogError("OnAcceptConnection: No certificate found " + ip);
                    if (S != null)
                        S.Close();
                    if (C != null)
                        C.Close();
                    return;
                }
                C.ReceiveTimeout = 5000;   // a client that stalls the handshake must not hold up the next accept
                // Arguments in order: a client certificate is required, only TLS 1.2 is allowed,
                // and certificate revocation is not checked. A rejected client certificate or a
                // timeout throws here and ends in the catch below.
                S.AuthenticateAsServer(certificate, true, SslProtocols.Tls12, false);
                // Zero means no timeout. Without this reset, the 5-second limit would stay on the
                // socket for the connection's later reads.
                C.ReceiveTimeout = 0;
                // An unauthenticated stream is dropped without reading, and the finally block
                // still re-arms the accept.
                if (!S.IsAuthenticated) return;
                HMSConnection conn = new HMSConnection() { ssl = S };
                // Starts the read chain for this connection. From here, ReadCallbackHMS re-posts
                // each read itself.
                S.BeginRead(conn.ReadBuffer, 0, conn.ReadBuffer.Length, ReadCallbackHMS, conn);
            }

            catch (System.Exception e)
            {
                // Any failure during setup or the handshake closes the client and is logged. It is
                // never rethrown.
                if (C != null)
                    C.Close();
                LogEvent.LogError(e);
            }
            finally
            {
                // After Dispose has stopped the listener, the pending accept completes with an
                // exception. This flag keeps it from being re-posted.
                if (!disposed)
                    L.BeginAcceptTcpClient(onAcceptConnection, L);
            }
        }

        /// <summary>
        /// Checked once per process. The presence of the Mono.Runtime type is the usual way to tell
        /// that the code runs on Mono.
        /// </summary>
        static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;

        // Mono's Find(validOnly: true) finds nothing, because its Verify() fails offline: the same chain
        // check here, without the revocation lists that cannot be fetched offline. Mono cannot check
        // EC certificates (NotSupportedException): they count as not valid.
        static X509Certificate2Collection ValidOffline(X509Certificate2Collection certs)
        {
            // Returns the input certificates whose chains build, in their original order, or an
            // empty collection if none do.
            X509Certificate2Collection valid = new X509Certificate2Collection();
            foreach (X509Certificate2 cert in certs)
            {
                X509Chain chain = new X509Chain();
                // Only revocation checking is turned off. Expiry and trust in the machine's root
                // store are still part of Build.
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                try
                {
                    // Build returning false and throwing NotSupportedException both leave the
                    // certificate out.
                    if (chain.Build(cert))
                        valid.Add(cert);
                }
                catch (NotSupportedException) { }
            }
            return valid;
        }
        /// <summary>
        /// Accepts a client certificate only when there are no policy errors at all, or when, on
        /// Mono only, the single error is RemoteCertificateChainErrors and the certificate passes
        /// ValidOffline. The test is an exact equality, so combined flags such as
        /// RemoteCertificateChainErrors with RemoteCertificateNameMismatch are rejected on Mono
        /// too.
        /// </summary>
        private bool CertificateValidation(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Mono's TLS reports a chain error for every client certificate, even one whose root is trusted: the chain
            // is checked here against the machine's trusted roots, as ValidOffline does for the server's own certificate
            if (sslPolicyErrors == SslPolicyErrors.None ||
                (sslPolicyErrors == SslPolicyErrors.RemoteCertificateChainErrors && IsMono &&
                 ValidOffline(new X509Certificate2Collection(new X509Certificate2(certificate))).Count > 0))
            {
                return true;
            }
            else
            {
                // A null certificate means the client sent none (RemoteCertificateNotAvailable).
                // It is logged and refused, which makes AuthenticateAsServer throw in
                // OnAcceptConnection.
                if (certificate == null)
                    LogEvent.LogError("Certificate Validation: No certificate - " + sslPolicyErrors.ToString());
                else
                    LogEvent.LogError("Certificate Validation: " + certificate.Subject + " - " + sslPolicyErrors.ToString());
                return false;
            }
        }
        /// <summary>
        /// Completes one read on one connection and adds the bytes to that connection's pending
        /// text. It then takes every complete \N-terminated piece, deserializes it and queues it.
        /// It posts the next read unless the peer has closed or an error occurred, in which case
        /// the stream is closed.
        /// </summary>
        void ReadCallbackHMS(IAsyncResult ar)
        {
            HMSConnection conn = (HMSConnection)ar.AsyncState;
            SslStream ssl = conn.ssl;
            if (!IsMono)   // Mono's SslStream applies ReadTimeout to BeginRead too, and would drop HMS after 5 s of silence
                ssl.ReadTimeout = 5000;
            string[] terminators = new string[] { "\\N" };
            bool exit = false;
            try
            {
                // Read data  
                int bytes = ssl.EndRead(ar);
                // A positive count is handled here. The else branch closes the connection.
                if (bytes != 0)
                {
                    try
                    {
                        // Decoded as ASCII, so any byte above 127 becomes '?' before the JSON is
                        // parsed.
                        conn.bufferString += Encoding.ASCII.GetString(conn.ReadBuffer, 0, bytes);
                        // The split happens just after each literal backslash-N, and also at each
                        // newline, which is removed. Only pieces that contain \N are kept. For
                        // example, the buffer {"a":1}\N{"b" splits into {"a":1}\N and {"b"; only
                        // the first is processed, and {"b" waits in bufferString for the next
                        // read.
                        string[] tokens = System.Text.RegularExpressions.Regex.Split(conn.bufferString, @"(?<=\\N)|\n").Where(p => p.Contains(@"\N")).ToArray();
                        foreach (string Message in tokens)
                        {
                            // Removed before it is deserialized, so a message that fails to parse
                            // is dropped and not retried. Replace removes every copy at once, but
                            // tokens was built beforehand, so a message repeated in one read is
                            // still queued once per copy.
                            conn.bufferString = conn.bufferString.Replace(Message, string.Empty);
                            // The routing depends on this exact substring, with no spaces around
                            // the colon, anywhere in the message text.
                            if(Message.Contains("\"IsLegacy\":true"))
                            {
                                // The terminator is stripped before parsing. A null result is
                                // skipped silently, while a thrown exception goes to the catch
                                // below.
                                LegacyCommand cmd = LegacyCommand.Deserialize(Message.Replace(@"\N", string.Empty));
                                if (cmd != null)
                                {
                                    // Enqueue takes the command's own Priority. The queue's
                                    // newObjectQueued event is subscribed to StartProcessing.
                                    _commandsFromHMSQueue.Enqueue(cmd.Priority, cmd);
                                }
                            }
                            else 
                            { 
                                Command cmd = Command.Deserialize(Message.Replace(@"\N", string.Empty));
                                if (cmd != null)
                                {
                                    _commandsFromHMSQueue.Enqueue(cmd.Priority, cmd);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception ends this read's loop over tokens. Tokens not yet removed
                        // stay in bufferString and are split again after the next read. The
                        // connection itself stays open.
                        LogEvent.LogError("ListenForMessagesFromHMS Deserialize failed: ", ex);
                    }
                }
                else
                {
                    /* 0 means the connection was closed by the other peer.
                    * Stop reading and close.
                    */
                    exit = true;
                    // The return still runs the finally block, which closes the stream because
                    // exit is set.
                    return;
                }
            }
            catch (Exception Ex)
            {
                // Any failure in EndRead, including a ReadTimeout on .NET, ends this connection.
                LogEvent.LogError("ListenForMessagesFromHMS failed: ", Ex);
                exit = true;
            }
            finally
            {
                //reading done   
                if (!exit)
                    ssl.BeginRead(conn.ReadBuffer, 0, conn.ReadBuffer.Length, ReadCallbackHMS, conn);
                else
                {
                    // Only this connection's stream is closed. The listener and other connections
                    // are not affected.
                    ssl.Close();
                    ssl.Dispose();
                }
            }
        }

        /// <summary>
        /// Starts a worker only if none is running. The flag is set before the thread starts, so
        /// the next enqueue does not start a second worker.
        /// </summary>
        void StartProcessing()
        {
            if (!processing)
            {
                processing = true;
                // A new thread is made for each burst of traffic. It ends when the queue is empty,
                // not when the service stops.
                Thread th = new Thread(new ThreadStart(ProcessMessagesFromHMSQueue));
                th.Start();
            }
        }
        /// <summary>
        /// Process message level, checcking message level (legacy or New)
        /// 
        /// </summary>
        void ProcessMessagesFromHMSQueue()
        {
            // cmd holds whichever entry was dequeued last. The Command and LegacyCommand variables
            // below hold the same object after the type test.
            object cmd = null;
            {
                Command messageCmd = null;
                LegacyCommand legacyCmd = null;
                // Runs until the queue is empty, or until Dispose clears processing, in which case
                // the current item is finished first.
                while (processing && _commandsFromHMSQueue.Count > 0)
                {
                    try
                    {
                        // Takes the next entry in the order PriorityQueueManager keeps, which is
                        // set by the Priority used in Enqueue.
                        cmd = _commandsFromHMSQueue.Dequeue();
                        if (cmd is Command)
                        {
                            messageCmd = cmd as Command;
                            if (messageCmd != null)
                            {
                                // Every Command is passed to the analyzer before the switch. IDs
                                // that match no case are analyzed but never forwarded to the event
                                // router.
                                EVVETIA.Wireless.BLayer.ServerImplementators.CMessageAnalyzer.ProcessReturnedMessage(messageCmd);
                                switch (messageCmd.Message_ID)
                                {
                                    // Message Class: uDHSP_ChannelScanReport        ID : 22
                                    case  MessageID.ChannelScanReport:
                                            ProcessChannelScanReport(messageCmd);
                                            break;
                                    //Message Class: uDHSP_DeviceStatus         ID : 21
                                    case MessageID.DeviceStatus:
                                            ProcessDeviceStatus(messageCmd);
                                            break;
                                    //Message Class: uDHSP_GatewayEventLog ID : 24
                                    case MessageID.GatewayEventLog:
                                            ProcessGatewayEventLog(messageCmd);
                                            break;
                                    //Message Class: uDHSP_GatewayFirmwareStoreStatus ID : 20
                                    case MessageID.GatewayFirmwareStoreStatus:
                                            ProcessGatewayFirmwareStoreStatus(messageCmd);
                                            break;
                                    //Message Class: uDHSP_GatewayRequest  ID : 18
                                    case MessageID.GatewayRequest:
                                            ProcessGatewayRequest(messageCmd);
                                            break;
                                    //Message Class: uDHSP_GatewayRouterStatus     ID : 17
                                    case MessageID.GatewayStatus:
                                            ProcessGatewayStatus(messageCmd);
                                            break;
                                    //Message Class: uDHSP_GatewayRouterIdentification ID : 16
                                    case MessageID.GatewayIdentification:
                                            ProcessGatewayGateway_Identification(messageCmd);
                                            break;
                                    //Message Class: uDHSP_OTAFileTransferStatus   ID : 23
                                    case MessageID.OTAFileTransferStatus:
                                            ProcessOTAFileTransferStatus(messageCmd);
                                            break;
                                    //Message Class: uDHSP_TransactionStatus       ID : 128
                                    case MessageID.TransactionStatus:
                                            ProcessTransactionStatus(messageCmd);
                                            break;
                                    //Message Class: uDHSP_ZigbeeNetworkTopology   ID : 19
                                    case MessageID.ZigbeeNetworkTopology:
                                            ProcessZigBeeNetworkTopology(messageCmd);
                                            break;
                                    //Message Class: uDHSP_LockIdentification      ID : 61476
                                    case MessageID.LockIdentification:
                                            ProcessLockIdentification(messageCmd);
                                            break;
                                    //Message Class: uDHSP_LockStatus              ID : 61477
                                    case MessageID.LockStatus:
                                    // LockStatus, LockRFState and Lock_Status_Update all go to
                                    // ProcessLockStatus, which re-labels the command as
                                    // LockStatus.
                                    case MessageID.LockRFState:
                                    case MessageID.Lock_Status_Update: // a lock status with audits (M_uDHSP.SerializeToJson)
                                            ProcessLockStatus(messageCmd);
                                            break;
                                    // Forwarded as the Device_Secure_Firmware_Update_Information
                                    // message class.
                                    case MessageID.DeviceSecureFirmwareUpdateInformation:
                                            ProcessDeviceSecureFirmwareUpdateInformation(messageCmd);
                                            break;
                                }
                            }
                        }
                        else if (cmd is LegacyCommand)
                        {
                            legacyCmd = cmd as LegacyCommand;
                            if (legacyCmd != null)
                            {
                        
                                // Stays null for Heartbeat and for any unmatched legacy ID, so
                                // those are neither analyzed nor routed.
                                M_XDHSP eventRouter_msg = null;
                        
                                switch (legacyCmd.Message_ID)
                                {
                                    case LegacyMessageID.GatewayRouterIdentification:
                                        eventRouter_msg = new M_XDHSP(eLegacyMessageClass.GatewayRouterIdentification);
                                        // Each legacy case serializes the command back to JSON and
                                        // parses it again as the concrete XDHSP type, then
                                        // attaches it to a message of the matching legacy class.
                                        XDHSP_GatewayRouterIdentification xDHSP_GatewayRouterIdentification = XDHSP_GatewayRouterIdentification.JsonDeserialization(legacyCmd.Serialize());
                                        eventRouter_msg.SetMessage(xDHSP_GatewayRouterIdentification);
                                        break;
                                    case LegacyMessageID.GatewayRouterStatus:
                                        eventRouter_msg = new M_XDHSP(eLegacyMessageClass.GatewayRouterStatus);
                                        XDHSP_GatewayRouterStatus xDHSP_GatewayRouterStatus = XDHSP_GatewayRouterStatus.JsonDeserialization(legacyCmd.Serialize());
                                        eventRouter_msg.SetMessage(xDHSP_GatewayRouterStatus);
                                        break;
                                    case LegacyMessageID.LockEvent:
                                        eventRouter_msg = new M_XDHSP(eLegacyMessageClass.LockEvent);
                                        XDHSP_LockEvent xDHSP_LockEvent = XDHSP_LockEvent.JsonDeserialization(legacyCmd.Serialize());
                                        eventRouter_msg.SetMessage(xDHSP_LockEvent);
                                        break;
                                    case LegacyMessageID.LockAudit:
                                        eventRouter_msg = new M_XDHSP(eLegacyMessageClass.LockAudit);
                                        XDHSP_LockAudit xDHSP_LockAudit = XDHSP_LockAudit.JsonDeserialization(legacyCmd.Serialize());
                                        eventRouter_msg.SetMessage(xDHSP_LockAudit);
                                        break;
                                    case LegacyMessageID.LockIdentification:
                                        eventRouter_msg = new M_XDHSP(eLegacyMessageClass.LockIdentification);
                                        XDHSP_LockIdentification xDHSP_LockIdentification = XDHSP_LockIdentification.JsonDeserialization(legacyCmd.Serialize());
                                        eventRouter_msg.SetMessage(xDHSP_LockIdentification);
                                        break;
                                    case LegacyMessageID.LockRFState:
                                        // The legacy LockRFState ID maps to the RFState message
                                        // class.
                                        eventRouter_msg = new M_XDHSP(eLegacyMessageClass.RFState);
                                        XDHSP_LockRFState xDHSP_LockRFState = XDHSP_LockRFState.JsonDeserialization(legacyCmd.Serialize());
                                        eventRouter_msg.SetMessage(xDHSP_LockRFState);
                                        break;
                                    case LegacyMessageID.LockStatus:
                                        eventRouter_msg = new M_XDHSP(eLegacyMessageClass.LockStatus);
                                        XDHSP_LockStatus xDHSP_LockStatus = XDHSP_LockStatus.JsonDeserialization(legacyCmd.Serialize());
                                        eventRouter_msg.SetMessage(xDHSP_LockStatus);
                                        break;
                                    case LegacyMessageID.LockUpdateProgress:
                                        eventRouter_msg = new M_XDHSP(eLegacyMessageClass.LockUpdateProgress);
                                        XDHSP_LockUpdateProgress xDHSP_LockUpdateProgress = XDHSP_LockUpdateProgress.JsonDeserialization(legacyCmd.Serialize());
                                        eventRouter_msg.SetMessage(xDHSP_LockUpdateProgress);
                                        break;
                                    case LegacyMessageID.MiscellaneousRequest:
                                        eventRouter_msg = new M_XDHSP(eLegacyMessageClass.MiscellaneousRequest);
                                        XDHSP_MiscellaneousRequest xDHSP_MiscellaneousRequest = XDHSP_MiscellaneousRequest.JsonDeserialization(legacyCmd.Serialize());
                                        eventRouter_msg.SetMessage(xDHSP_MiscellaneousRequest);
                                        break;
                                    case LegacyMessageID.TransactionResponse:
                                        eventRouter_msg = new M_XDHSP(eLegacyMessageClass.TransactionResponse);
                                        XDHSP_TransactionResponse xDHSP_TransactionResponse = XDHSP_TransactionResponse.JsonDeserialization(legacyCmd.Serialize());
                                        eventRouter_msg.SetMessage(xDHSP_TransactionResponse);
                                        break;
                                    case LegacyMessageID.ZACRequest:
                                        eventRouter_msg = new M_XDHSP(eLegacyMessageClass.ZacRequest);
                                        XDHSP_ZACRequest xDHSP_ZACRequest = XDHSP_ZACRequest.JsonDeserialization(legacyCmd.Serialize());
                                        eventRouter_msg.SetMessage(xDHSP_ZACRequest);
                                        break;
                                    case LegacyMessageID.ZigbeeNetworkTopology:
                                        eventRouter_msg = new M_XDHSP(eLegacyMessageClass.ZigbeeNetworkTopology);
                                        XDHSP_ZigbeeNetworkTopology xDHSP_ZigbeeNetworkTopology = XDHSP_ZigbeeNetworkTopology.JsonDeserialization(legacyCmd.Serialize());
                                        eventRouter_msg.SetMessage(xDHSP_ZigbeeNetworkTopology);
                                        break;
                                    case LegacyMessageID.Heartbeat:
                                        //nothing to do for now...
                                        break;
                                }

                                // The analyzer sees the message before the event router does. This
                                // is the same order as for Commands.
                                if (eventRouter_msg != null)
                                {
                                    CMessageAnalyzer.ProcessReturnedLegacyMessage(eventRouter_msg);
                                    //2. Send Command to Event router for the corresponding gateway

                                    EPLEXService.CMesgEventsRouterObj.ProcessGatewayMessage(eventRouter_msg);
                                }
                            }
                        }
                        
                    }
                    catch (System.Exception ex)
                    {
                        // Failures are caught per command, so one bad message is logged and the
                        // loop moves on to the next.
                        LogEvent.LogError("ProcessMessagesFromHMSQueue failed: ", ex);
                    }
                }
                // Cleared only after the loop ends, so StartProcessing does not start a second
                // worker while this one is still draining.
                processing = false;
                // a message queued after the last Count check would otherwise wait for the next one
                if (!disposed && _commandsFromHMSQueue.Count > 0)
                    StartProcessing();
            }
        
        }


/// <summary>
/// Each Process method below follows the same steps. It makes an M_uDHSP of one message class with
/// no wireless technology, turns the command into the matching uDHSP type by a Serialize and
/// JsonDeserialization round trip, and forwards it to the event router. Exceptions are caught by
/// the worker loop.
/// </summary>
void ProcessChannelScanReport(Command cmd)
        {
            M_uDHSP eventRouter_msg = new M_uDHSP(eMultiSegmentMessageClass.Channel_Scan_Report, eWirelessTechnology.None);
            uDHSP_ChannelScanReport uDHSP_ChannelScanReport = uDHSP_ChannelScanReport.JsonDeserialization(cmd.Serialize());
            eventRouter_msg.SetMessage(uDHSP_ChannelScanReport);
            EPLEXService.CMesgEventsRouterObj.ProcessGatewayMessage(eventRouter_msg);
        }
        void ProcessDeviceStatus(Command cmd)
        {
            M_uDHSP eventRouter_msg = new M_uDHSP(eMultiSegmentMessageClass.Device_Status, eWirelessTechnology.None);
            uDHSP_DeviceStatus uDHSP_DeviceStatus = uDHSP_DeviceStatus.JsonDeserialization(cmd.Serialize());
            eventRouter_msg.SetMessage(uDHSP_DeviceStatus);
            EPLEXService.CMesgEventsRouterObj.ProcessGatewayMessage(eventRouter_msg);
        }
        void ProcessGatewayEventLog(Command cmd)
        {
            M_uDHSP eventRouter_msg = new M_uDHSP(eMultiSegmentMessageClass.Gateway_Event_Log, eWirelessTechnology.None);
            uDHSP_GatewayEventLog uDHSP_GatewayEventLog = uDHSP_GatewayEventLog.JsonDeserialization(cmd.Serialize());
            eventRouter_msg.SetMessage(uDHSP_GatewayEventLog);
            EPLEXService.CMesgEventsRouterObj.ProcessGatewayMessage(eventRouter_msg);
        }
        void ProcessGatewayFirmwareStoreStatus(Command cmd)
        {
            M_uDHSP eventRouter_msg = new M_uDHSP(eMultiSegmentMessageClass.Gateway_Firmware_Store_Status, eWirelessTechnology.None);
            uDHSP_GatewayFirmwareStoreStatus uDHSP_GatewayFirmwareStoreStatus = uDHSP_GatewayFirmwareStoreStatus.JsonDeserialization(cmd.Serialize());
            eventRouter_msg.SetMessage(uDHSP_GatewayFirmwareStoreStatus);
            EPLEXService.CMesgEventsRouterObj.ProcessGatewayMessage(eventRouter_msg);
        }
        void ProcessGatewayRequest(Command cmd)
        {
            M_uDHSP eventRouter_msg = new M_uDHSP(eMultiSegmentMessageClass.Gateway_Request, eWirelessTechnology.None);
            uDHSP_GatewayRequest uDHSP_GatewayRequest = uDHSP_GatewayRequest.JsonDeserialization(cmd.Serialize());
            eventRouter_msg.SetMessage(uDHSP_GatewayRequest);
            EPLEXService.CMesgEventsRouterObj.ProcessGatewayMessage(eventRouter_msg);
        }
        /// <summary>
        /// The Gateway_Status class carries a uDHSP_GatewayRouterStatus payload.
        /// </summary>
        void ProcessGatewayStatus(Command cmd)
        {
            M_uDHSP eventRouter_msg = new M_uDHSP(eMultiSegmentMessageClass.Gateway_Status, eWirelessTechnology.None);
            uDHSP_GatewayRouterStatus uDHSP_GatewayRouterStatus = uDHSP_GatewayRouterStatus.JsonDeserialization(cmd.Serialize());
            eventRouter_msg.SetMessage(uDHSP_GatewayRouterStatus);
            EPLEXService.CMesgEventsRouterObj.ProcessGatewayMessage(eventRouter_msg);
        }
        /// <summary>
        /// The Gateway_Identification class carries a uDHSP_GatewayRouterIdentification payload.
        /// </summary>
        void ProcessGatewayGateway_Identification(Command cmd)
        {
            M_uDHSP eventRouter_msg = new M_uDHSP(eMultiSegmentMessageClass.Gateway_Identification, eWirelessTechnology.None);
            uDHSP_GatewayRouterIdentification uDHSP_GatewayRouterIdentification = uDHSP_GatewayRouterIdentification.JsonDeserialization(cmd.Serialize());
            eventRouter_msg.SetMessage(uDHSP_GatewayRouterIdentification);
            EPLEXService.CMesgEventsRouterObj.ProcessGatewayMessage(eventRouter_msg);
        }
        void ProcessOTAFileTransferStatus(Command cmd)
        {
            M_uDHSP eventRouter_msg = new M_uDHSP(eMultiSegmentMessageClass.OTA_File_Transfer_Status, eWirelessTechnology.None);
            uDHSP_OTAFileTransferStatus uDHSP_OTAFileTransferStatus = uDHSP_OTAFileTransferStatus.JsonDeserialization(cmd.Serialize());
            eventRouter_msg.SetMessage(uDHSP_OTAFileTransferStatus);
            EPLEXService.CMesgEventsRouterObj.ProcessGatewayMessage(eventRouter_msg);
        }
        void ProcessTransactionStatus(Command cmd)
        {
            M_uDHSP eventRouter_msg = new M_uDHSP(eMultiSegmentMessageClass.Transaction_Status, eWirelessTechnology.None);
            uDHSP_TransactionStatus uDHSP_TransactionStatus = uDHSP_TransactionStatus.JsonDeserialization(cmd.Serialize());
            eventRouter_msg.SetMessage(uDHSP_TransactionStatus);
            EPLEXService.CMesgEventsRouterObj.ProcessGatewayMessage(eventRouter_msg);
        }
        void ProcessZigBeeNetworkTopology(Command cmd)
        {
            M_uDHSP eventRouter_msg = new M_uDHSP(eMultiSegmentMessageClass.ZigBee_Network_Topology, eWirelessTechnology.None);
            uDHSP_ZigbeeNetworkTopology uDHSP_ZigbeeNetworkTopology = uDHSP_ZigbeeNetworkTopology.JsonDeserialization(cmd.Serialize());
            eventRouter_msg.SetMessage(uDHSP_ZigbeeNetworkTopology);
            EPLEXService.CMesgEventsRouterObj.ProcessGatewayMessage(eventRouter_msg);
        }
        void ProcessMessageReceived(Command cmd)
        {
            M_uDHSP eventRouter_msg = new M_uDHSP(eMultiSegmentMessageClass.Message_Received, eWirelessTechnology.None);
            uDHSP_MessageReveived uDHSP_ZigbeeNetworkTopology = uDHSP_MessageReveived.JsonDeserialization(cmd.Serialize());
            eventRouter_msg.SetMessage(uDHSP_ZigbeeNetworkTopology);
            EPLEXService.CMesgEventsRouterObj.ProcessGatewayMessage(eventRouter_msg);
        }
        void ProcessLockIdentification(Command cmd)
        {
            M_uDHSP eventRouter_msg = new M_uDHSP(eMultiSegmentMessageClass.Lock_Identification, eWirelessTechnology.None);
            uDHSP_LockIdentification uDHSP_LockIdentification = uDHSP_LockIdentification.JsonDeserialization(cmd.Serialize());
            eventRouter_msg.SetMessage(uDHSP_LockIdentification);
            EPLEXService.CMesgEventsRouterObj.ProcessGatewayMessage(eventRouter_msg);
        }
        void ProcessLockStatus(Command cmd)
        {
            M_uDHSP eventRouter_msg = new M_uDHSP(eMultiSegmentMessageClass.Lock_Status, eWirelessTechnology.None);
            // SetMessage takes only a Lock_Status, whichever ID brought it (LockRFState, Lock_Status_Update)
            cmd.Message_ID = MessageID.LockStatus;
            // Serialize runs after the ID is changed, so the JSON parsed here carries LockStatus
            // whichever of the three IDs arrived.
            uDHSP_LockStatus uDHSP_LockStatus = uDHSP_LockStatus.JsonDeserialization(cmd.Serialize());
            eventRouter_msg.SetMessage(uDHSP_LockStatus);
            EPLEXService.CMesgEventsRouterObj.ProcessGatewayMessage(eventRouter_msg);
        }
        void ProcessDeviceSecureFirmwareUpdateInformation(Command cmd)
        {
            M_uDHSP eventRouter_msg = new M_uDHSP(eMultiSegmentMessageClass.Device_Secure_Firmware_Update_Information, eWirelessTechnology.None);
            uDHSP_DeviceSecureFirmwareUpdateInformation uDHSP_DeviceSecureFirmwareUpdateInformation = uDHSP_DeviceSecureFirmwareUpdateInformation.JsonDeserialization(cmd.Serialize());
            eventRouter_msg.SetMessage(uDHSP_DeviceSecureFirmwareUpdateInformation);
            EPLEXService.CMesgEventsRouterObj.ProcessGatewayMessage(eventRouter_msg);
        }
        /// <summary>
        /// Stops the accept loop and the worker. Open HMS connections are not closed here, and a
        /// command already being processed still finishes.
        /// </summary>
        public void Dispose()
        {
            disposed = true;
            processing = false;
            if (listener != null)
                listener.Stop();
        }
    }
}
