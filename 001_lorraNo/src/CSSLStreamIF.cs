/*
 * Bridges the hub and one gateway connection. Start or LegacyStart opens a listener, and
 * StartRouting takes over the accepted SslStream or plain TcpClient and starts an asynchronous
 * read loop on it. Outbound messages go through StreamMessageToGatewayMultiSegment or
 * StreamMessageToGatewayLegacy, which serialize, chunk and write under a shared write lock, then
 * wait for the read callback to place the gateway's reply in ReadBuffer. The sender and the read
 * callback pass control back and forth through four ManualResetEvents and the bSending and
 * bCollision flags, so only one side interprets ReadBuffer at a time. Inbound frames are
 * reassembled to the total length in their header, deserialized, queued to the server through
 * HMS.eComManagerObj and answered with an acknowledgement; StartRouting must run before either
 * send method, because both use m_Socket.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using System.Linq;
using System.Timers;
using EVVETIA.Wireless.BLayer.WirelessTools;
using Renrara.Wireless.Zigbee;

namespace lorraNo
{
    /// <summary>
    /// Holds one stream and socket pair at a time, so an instance serves one gateway connection;
    /// the send methods run on the caller's thread and the read callbacks on completion threads,
    /// and both share the fields below.
    /// </summary>
    public class CSSLStreamIF
    {
        /// <summary>
        /// MAC of the routed gateway, used as the key for every status, collision and last-data-out
        /// update sent to HMS.eComManagerObj and in log text; StartRouting overwrites it on each
        /// call, even when routing is already active.
        /// </summary>
        private string m_sGatewayMAC = string.Empty;

        public System.Text.Encoding Encoding { get; set;}

        /// <summary>
        /// Set by StartRouting once the streams are installed and cleared by StopRouting; while it
        /// is true, further StartRouting calls keep the current stream and socket.
        /// </summary>
        public bool bRoutingActive;

        /// <summary>
        /// Set while no inbound frame is being processed. Each send method waits on it for up to 5
        /// minutes before writing, and the read callbacks reset it while they parse a frame that
        /// arrived outside a send.
        /// </summary>
        private ManualResetEvent ReceivingFromGatewayIdle = new ManualResetEvent(false);
        /// <summary>
        /// Set by a read callback when bytes arrive while bSending is true, which tells the waiting
        /// sender that the gateway's reply is now in ReadBuffer.
        /// </summary>
        private ManualResetEvent ProceedReadingBufferInSendMessageToGWY = new ManualResetEvent(false);
        /// <summary>
        /// Set by the sender when it is done with ReadBuffer; a read callback that passed a reply
        /// to the sender blocks on it for up to 2 minutes, so the next BeginRead cannot overwrite
        /// the buffer while the sender is still reading it.
        /// </summary>
        private ManualResetEvent ReadBufferCompletedInSendMessageToGWY = new ManualResetEvent(false);
        /// <summary>
        /// Set in the senders' finally blocks and reset in the read callbacks' finally blocks; a
        /// read callback that detected a collision waits on it for up to 1 minute, so the sender
        /// can finish its retry path before reading resumes.
        /// </summary>
        private ManualResetEvent CollisionMessageReenqueued = new ManualResetEvent(false);
        /// <summary>
        /// Shared receive buffer. BeginRead and the synchronous continuation reads fill it, and a
        /// sender reads the gateway's reply straight from it, so its contents are only meaningful
        /// between a Proceed signal and the matching release. Frames longer than 8192 bytes are
        /// assembled in a separate array.
        /// </summary>
        public byte[] ReadBuffer = new byte[8192];
        /// <summary>
        /// Byte count of the last read into ReadBuffer; the callbacks set it to -1 before EndRead,
        /// so a throwing EndRead leaves no stale count behind.
        /// </summary>
        public int ReadBufferLen;
        private SslStream m_SSLStream;
        private TcpClient m_Socket;
        /// <summary>
        /// Changed from OffLine to OnLine by the first frame a read callback processes outside a
        /// send.
        /// </summary>
        private InternalGatewayStatus eGatewayStatus = InternalGatewayStatus.OffLine;
        /// <summary>
        /// Refreshed each time a read callback processes a frame outside a send.
        /// </summary>
        private DateTime dtLastComm = DateTime.Now;

        /// <summary>
        /// True for the whole of a send attempt once the idle wait succeeds. The read callbacks use
        /// it to decide whether incoming bytes are the sender's reply or a new inbound frame.
        /// </summary>
        private bool bSending;
        /// <summary>
        /// Cleared at the start of every read and set when a frame read during a send counts as a
        /// collision: a 64-byte Message_Received for multi-segment, or a lone byte 5 for legacy.
        /// The senders clear it in their finally blocks.
        /// </summary>
        private bool bCollision;
        /// <summary>
        /// Running collision count. Each send method increments it when bCollision is set, and
        /// ResetMetricsVariables sets it back to zero; the multi-segment path also reports it for
        /// the gateway MAC.
        /// </summary>
        public int iCollisionCnt;
        /// <summary>
        /// Set by ReadCallbackLegacy on a legacy collision and cleared again in that method's
        /// finally block.
        /// </summary>
        private bool bWasCollision = false;

        //  Thread lock used for serializing send and receive operations on the socket
        private ReaderWriterLockSlim m_slimObjLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Returns an empty string, after writing the exception to the console, when the
        /// certificate is not an X509Certificate2 (the cast throws) or when the other overload
        /// throws while building the text.
        /// </summary>
        static string AlgoKeyInfo(X509Certificate cert, string name)
        {
            try
            {
                return AlgoKeyInfo((X509Certificate2)cert, name);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// Builds a multi-line diagnostic string: the certificate's Verify result under the given
        /// label, then the key exchange and signature algorithms of the public key, and those of
        /// the private key when the certificate has one.
        /// </summary>
        static string AlgoKeyInfo(X509Certificate2 cert, string name)
        {
            string result = Environment.NewLine + name + ": Verify= " + cert.Verify().ToString() ;
            if (cert.PublicKey!=null)
            {
                result += Environment.NewLine + "PublicKey  : KeyExchangeAlgorithm= " + cert.PublicKey.Key.KeyExchangeAlgorithm;
                result += " (Signature= " + cert.PublicKey.Key.SignatureAlgorithm + ")";
            }

            if (cert.HasPrivateKey)
            {
                result += Environment.NewLine + "PrivateKey : KeyExchangeAlgorithm= " + cert.PrivateKey.KeyExchangeAlgorithm;
                result += " (Signature= " + cert.PrivateKey.SignatureAlgorithm + ")";
            }

            result += Environment.NewLine;
            return result;
        }

        /// <summary>
        /// Returns true once the SecureTcpServer has started, and false after logging any exception
        /// thrown while creating or starting it. OnValidateCertificate is passed only when client
        /// certificates are required; otherwise the validation argument is null.
        /// </summary>
        public bool Start(int iPort, bool bClientCertificateRequired)
        {
            try
            {
                SecureTcpServer server = null;

                if (bClientCertificateRequired == true)
                {
                    server = new SecureTcpServer(iPort, OnServerConnectionAvailable, OnValidateCertificate);
                }
                else
                {
                    server = new SecureTcpServer(iPort, OnServerConnectionAvailable, null);
                }

                server.Start();
            }
            catch (Exception ex)
            {
                // The exception is logged to the event log rather than thrown, so the caller
                // learns of a failed start only from the false result.
                Logging.WriteEventLog("Start Secure TCP:" + Environment.NewLine + ex.ToString() + " ", System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts an unencrypted TcpServer on the given port; returns false after logging if
        /// construction or start throws, and true otherwise.
        /// </summary>
        public bool LegacyStart(int iPort)
        {
            try
            {
                TcpServer server = new TcpServer(iPort);
                server.Start();
            }
            catch (Exception ex)
            {
                Logging.WriteEventLog("Start Legacy:" + Environment.NewLine + ex.ToString(), System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
            return true;
        }

        private static void OnServerConnectionAvailable(Object sender, SecureConnectionResults args)
        {
        }

        /// <summary>
        /// Accepts a certificate when the TLS layer reports no policy errors, or on Mono when the
        /// only error is a chain error and the chain builds against the local trust store. Anything
        /// else, including a missing certificate, is logged with the subject (when present) and the
        /// error flags, and rejected.
        /// </summary>
        private static bool OnValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }
            else if (sslPolicyErrors == SslPolicyErrors.RemoteCertificateChainErrors && certificate != null && Type.GetType("Mono.Runtime") != null &&
                     BuildsWithTrustedRoot(certificate))
            {
                // Mono's TLS reports a chain error for every client certificate, even one whose root is trusted;
                // X509Chain takes Mono's trust store (certmgr -add -c Trust), so the chain is checked there
                return true;
            }
            else
            {
                if (certificate == null)
                    Logging.WriteEventLog("Certificate Validation: No certificate - " + sslPolicyErrors.ToString(), System.Diagnostics.EventLogEntryType.Error);
                else
                    Logging.WriteEventLog("Certificate Validation: " + certificate.Subject + " - " + sslPolicyErrors.ToString(), System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
        }

        /// <summary>
        /// Builds a chain for an X509Certificate2 made from the certificate and returns whether
        /// X509Chain.Build succeeds, so the answer rests on chain construction and the trust stores
        /// of the running machine.
        /// </summary>
        private static bool BuildsWithTrustedRoot(X509Certificate certificate)
        {
            X509Chain chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;   // offline: no revocation lists here
            return chain.Build(new X509Certificate2(certificate));
        }

        /// <summary>
        /// Installs the streams only while routing is inactive; a call made while routing is active
        /// changes only the MAC. The SslStream takes precedence, and the socket's NetworkStream is
        /// used only when no SslStream is given; with both null no read is started, but routing is
        /// still marked active.
        /// </summary>
        public void StartRouting(SslStream GWYSSLStream, TcpClient GWYSocket, string sGatewayMAC)
        {
            try
            {
                m_sGatewayMAC = sGatewayMAC;

                if (!bRoutingActive)
                {
                    m_SSLStream = GWYSSLStream;
                    m_Socket = GWYSocket;

                    if (m_SSLStream != null)
                    {
                        if (Type.GetType("Mono.Runtime") != null)   // Mono's SslStream applies ReadTimeout to BeginRead too: wait for the gateway as on Windows
                            m_SSLStream.ReadTimeout = Timeout.Infinite;
                        // Starts the receive loop: each ReadCallbackMultiSegment call re-arms the
                        // next read from its finally block, unless the connection is being
                        // abandoned.
                        m_SSLStream.BeginRead(ReadBuffer, 0, ReadBuffer.Length, new AsyncCallback(ReadCallbackMultiSegment), m_SSLStream);
                    }
                    else
                    {
                        // Legacy connections read the plain NetworkStream, and their frames are
                        // handled by ReadCallbackLegacy instead.
                        if (m_Socket != null)
                        {
                            NetworkStream GWYstream = m_Socket.GetStream();
                            GWYstream.BeginRead(ReadBuffer, 0, ReadBuffer.Length, new AsyncCallback(ReadCallbackLegacy), GWYstream);
                        }
                    }

                    // Opens the gate for the first send and clears any hand-off state left from an
                    // earlier connection, so a sender cannot act on a stale reply signal.
                    ReceivingFromGatewayIdle.Set();
                    ProceedReadingBufferInSendMessageToGWY.Reset();
                    ReadBufferCompletedInSendMessageToGWY.Reset();
                    CollisionMessageReenqueued.Reset();

                    // Set last, after the read has started; if BeginRead throws, the catch below
                    // leaves the flag false, so a later call can try the hand-over again.
                    bRoutingActive = true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Only clears bRoutingActive, so the next StartRouting call installs new streams; the
        /// current stream, socket and read loop are left as they are.
        /// </summary>
        public void StopRouting()
        {
            try
            {
                if (bRoutingActive)
                {
                    bRoutingActive = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Sets the collision counter back to zero and returns true.
        /// </summary>
        public bool ResetMetricsVariables()
        {
            try
            {
                iCollisionCnt = 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return true;
        }

        /// <summary>
        /// Stream Message to gateway - MultiSegment
        /// </summary>
        /// <param name="PQObj"></param>
        /// <returns></returns>
        public bool StreamMessageToGatewayMultiSegment(M_uDHSP PQObj)
        {
            //  Gateway already connected via SSL Streaming
            //
            uDHSP obj = null;

            // Sends one multi-segment message and waits for the gateway's Message_Received reply.
            // Returns true only when that reply arrives within 1 minute and deserializes
            // correctly. All other outcomes return false: depending on the stage, the message is
            // re-enqueued for retry, reported with a failed delivery status, or left to the caller
            // after logging.
            try
            {
                // Requires StartRouting to have set m_Socket; a null socket throws here, and the
                // outer catch then marks the gateway offline.
                if (!m_Socket.Connected)
                {
                    Logging.WriteEventLog("Command for Gateway with MAC " + m_sGatewayMAC + " is currently not communicating.", System.Diagnostics.EventLogEntryType.Information);
                    return false;
                }

                byte[] BytesToSend = null;
                int iNumBytes = 0;
                ushort sMsgLenBytes = 0;

                // MPQParse starts out as the caller's object; it is replaced only when the message
                // is wrapped below, so PQObj keeps the original throughout.
                M_uDHSP MPQParse = PQObj;
                obj = MPQParse.GetMessage();

                // Called on every send that passes the connection check, before any class-specific
                // processing.
                HMS.eComManagerObj.UpdateGatewayReadyToHandshake(m_sGatewayMAC);

                // Only the four classes handled in the switch below get a non-zero cluster; with
                // zero the wrapping block is skipped and the message is serialized as it is.
                ClusterID eClusterID = (ClusterID)0;     //  Processed by Hub, not to be forwarded to the gateway

                eMultiSegmentMessageClass eMessageClass = eMultiSegmentMessageClass.UNDEFINDED;


                //
                //  All novel messages include Gateway UID and Node ID in the MsgDataBlock 
                //  (the gateway ID must be set by the Hub / GW Engine before streaming to the gateway)
                //

                switch (MPQParse.GetMessageClass())
                {
                    //
                    //  Lock control messages
                    //
                    case eMultiSegmentMessageClass.Lock_Configuration:
                        // Example: a Lock_Status message gets ClusterID.LOCK_STATUS and keeps
                        // Lock_Status as the class that is written back into the header after
                        // wrapping.
                        eClusterID = ClusterID.DoorLockSecureConfig;
                        eMessageClass = eMultiSegmentMessageClass.Lock_Configuration;
                        break;

                    case eMultiSegmentMessageClass.Lock_Identification:
                        eClusterID = ClusterID.LOCK_ID;
                        eMessageClass = eMultiSegmentMessageClass.Lock_Identification;
                        break;

                    case eMultiSegmentMessageClass.Lock_Status:
                        eClusterID = ClusterID.LOCK_STATUS;
                        eMessageClass = eMultiSegmentMessageClass.Lock_Status;
                        break;

                    //
                    //  OTA over RF
                    //
                    case eMultiSegmentMessageClass.RouterZigBeeAPS:
                        // RouterZigBeeAPS messages are wrapped the same way, under the OTA
                        // firmware cluster.
                        eClusterID = ClusterID.Reserved_For_OTA_Firmware_Update;
                        eMessageClass = eMultiSegmentMessageClass.RouterZigBeeAPS;
                        break;
                }

                // Wrapping path: the message's attributes become the payload of a Zigbee frame
                // addressed to its NodeID, and the frame travels inside a new OTA_Message that
                // keeps the original identity fields.
                if (eClusterID != (ClusterID)0)
                {

                    // The gateway must be known to the manager by its unique ID; otherwise nothing
                    // is sent and false is returned.
                    GWYEngine Gateway = HMS.eComManagerObj.FindGateway(((DHSP)obj).GatewayUniqueID);

                    if (Gateway != null)
                    {
                        ushort sNodeID = ((DHSP)obj).NodeID;
                        uint uiTransactionID = ((DHSP)obj).TransactionID;
                        ((DHSP)obj).TransactionID = uiTransactionID;
                        ushort sGatewayID = ((DHSP)obj).GatewayID;

                        byte[] baGWYUid = ((DHSP)obj).GatewayUniqueID;

                        byte bPriority = ((DHSP)obj).Priority;

                        // Only the attributes are serialized here; sMsgLenBytes receives their
                        // length and is overwritten by the full serialization further down.
                        byte[] baMsgData = obj.XSerializeAttributes(ref sMsgLenBytes);

                        ZigbeeFrame ZCC = ZigbeeFrame.CreateNew(sNodeID, eClusterID);

                        ZCC.Payload.Message = baMsgData;

                        // Build returns the payload length; zero or less means the frame could not
                        // be built, and the send is abandoned with false.
                        int iZigBeePayloadLength = ZCC.Build();

                        if (iZigBeePayloadLength > 0)
                        {
                            // The original header is captured before obj is replaced, so
                            // OverwriteHeader can apply it to the OTA wrapper together with the
                            // original message class.
                            uDHSP.MESSAGE_CLASS_HEADER aHeaderInfo = obj.GetHeader();

                            // From here on obj is the wrapper, while PQObj still holds the
                            // original message; the expiry check and any re-enqueue use PQObj.
                            MPQParse = new M_uDHSP(eMultiSegmentMessageClass.OTA_Message, HMS._serviceType);

                            obj = MPQParse.GetMessage();

                            ((uDHSP_OTAMessage)obj).ZigBeeMessage = ZCC.OTAMsg;

                            ((DHSP)obj).TransactionID = uiTransactionID;
                            ((DHSP)obj).Priority = bPriority;
                            ((DHSP)obj).NodeID = sNodeID;
                            ((DHSP)obj).MessageTime = DateTime.Now;
                            ((DHSP)obj).GatewayID = sGatewayID;
                            ((DHSP)obj).GatewayUniqueID = baGWYUid;

                            obj.OverwriteHeader(aHeaderInfo, eMessageClass);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }


                try
                {
                    // Encryption follows HMS.m_bEnableEncryptionMultiSegment. A serialization
                    // failure is logged and returns false without changing the connection state.
                    BytesToSend = ((DHSP)obj).XSerialize(ref sMsgLenBytes, HMS.m_bEnableEncryptionMultiSegment);
                    iNumBytes = BytesToSend.Length;
                }
                catch (Exception ex1)
                {
                    Logging.WriteEventLog("StreamMessageToGatewayMultiSegment Serialize:" + Environment.NewLine + " Gateway MAC: " + m_sGatewayMAC + Environment.NewLine + ex1.ToString(), System.Diagnostics.EventLogEntryType.Error);
                    return false;
                }

                // Waits up to 5 minutes (300000 ms) for the read side to finish any inbound frame.
                // On timeout false is returned, and the finally block still releases the hand-off
                // events.
                if (ReceivingFromGatewayIdle.WaitOne(300000))
                {
                    bSending = true;

                    // Age is measured from the original message's MessageTime. Example: with
                    // m_RetryExpirySeconds at 30 and a message queued 45 seconds ago, the delivery
                    // is reported as expired and nothing is written.
                    TimeSpan DelayInQueue = DateTime.Now - PQObj.GetMessage().MessageTime;

                    if (DelayInQueue.TotalSeconds > HMS.m_RetryExpirySeconds)
                    {
                        HMS.eComManagerObj.SignalDeliveryMessageStatus(obj, eMSGDeliveryStatus.MSG_DELIVERY_FAILED_EXPIRED);
                        return false;
                    }

                    //  Initiate Transfer to the Gateway
                    //
                    byte[] FNACK = new byte[1];
                    FNACK[0] = 5;

                    // Clears any earlier reply signal, so the wait after writing only sees a reply
                    // to this message.
                    ProceedReadingBufferInSendMessageToGWY.Reset();

                    // bCollision reflects the frame the read callback saw most recently while
                    // bSending was true; when it is set, the message is not written on this
                    // attempt.
                    if (bCollision == true)
                    {
                        iCollisionCnt++;
                        HMS.eComManagerObj.UpdateGatewayCollisionCnt(m_sGatewayMAC, (uint)iCollisionCnt);
                    }

                    if (bCollision)
                    {
                        if (HMS.m_bEnableRetry)
                        {
                            // Seeded from the hash of the current tick count; two back-offs
                            // started in the same tick get the same delay.
                            int iSeed = System.DateTime.Now.Ticks.GetHashCode();
                            Random iRandom = new Random(iSeed);

                            int iRandomMs = 0;
                            int iMaxMilliseconds = 0;

                            // Back-off window in milliseconds. Example: settings of 0 and 0 give
                            // Random.Next(100, 900), a delay of 100 to 899 ms; settings of 2 and 5
                            // give 2000 to 4999 ms. If the minimum converts to more than the
                            // maximum, Random.Next throws and the outer catch marks the gateway
                            // offline.
                            if (HMS.m_RetryMinSeconds == 0)
                                iRandomMs = 100;    //  Always wait at least 100 milliseconds.
                            else
                                iRandomMs = (int)HMS.m_RetryMinSeconds * 1000;

                            if (HMS.m_RetryMaxSeconds == 0)
                                iMaxMilliseconds = 900;
                            else
                                iMaxMilliseconds = (int)HMS.m_RetryMaxSeconds * 1000;


                            Thread.Sleep(iRandom.Next(iRandomMs, iMaxMilliseconds));

                            string sReason = string.Empty;

                            // The original PQObj, not the OTA wrapper, goes back on the gateway
                            // queue, so a retry wraps it again; the method returns false whatever
                            // the enqueue result.
                            bool bRet = HMS.eComManagerObj.EnqueueMessageToGateway(PQObj, ref sReason);

                            return false;
                        }
                        else
                        {
                            // With retries disabled, a collision ends the delivery with the
                            // expired status.
                            HMS.eComManagerObj.SignalDeliveryMessageStatus(obj, eMSGDeliveryStatus.MSG_DELIVERY_FAILED_EXPIRED);
                            return false;
                        }
                    }
                    else
                    {
                        // Sends in 2048-byte chunks. Example: 5000 bytes go out as 2048, 2048 and
                        // 904; an empty array makes one zero-length write, and the loop ends
                        // because position 0 equals total 0.
                        int iNumBytesTotal = BytesToSend.Length;
                        int iCurrentPosition = 0;
                        int BytesRemaining = iNumBytesTotal;

                        int AttemptCount = 0;

                        // The write lock serializes these chunks with the acknowledgements the
                        // read callback writes, so a chunk and an acknowledgement written through
                        // this class cannot interleave on the stream.
                        m_slimObjLock.EnterWriteLock();

                        try
                        {
                            do
                            {
                                try
                                {
                                    if (BytesRemaining > 2048)
                                    {
                                        AttemptCount++;
                                        byte[] SendBytes = new byte[2048];

                                        Array.Copy(BytesToSend, iCurrentPosition, SendBytes, 0, 2048);

                                        m_SSLStream.Write(SendBytes, 0, SendBytes.Length);

                                        iCurrentPosition = iCurrentPosition + 2048;
                                        BytesRemaining = BytesRemaining - 2048;
                                    }
                                    else
                                    {
                                        AttemptCount++;
                                        byte[] SendBytes = new byte[BytesRemaining];
                                        Array.Copy(BytesToSend, iCurrentPosition, SendBytes, 0, BytesRemaining);

                                        m_SSLStream.Write(SendBytes, 0, SendBytes.Length);

                                        iCurrentPosition = iCurrentPosition + BytesRemaining;
                                        BytesRemaining = 0;
                                    }
                                }
                                catch (Exception ex2)
                                {
                                    Logging.WriteEventLog("StreamMessageToGatewayMultiSegment Sending Chunks:" + Environment.NewLine + " Gateway MAC: " + m_sGatewayMAC + Environment.NewLine + ex2.ToString(), System.Diagnostics.EventLogEntryType.Error);
                                    // Rethrowing after logging releases the lock in the finally
                                    // below, and lets the outer catch report HUB_OFFLINE and mark
                                    // the gateway offline.
                                    throw;
                                }
                            } while (iCurrentPosition != iNumBytesTotal);
                        }
                        finally
                        {
                            m_slimObjLock.ExitWriteLock();
                        }

                        if (iCurrentPosition == iNumBytesTotal)
                        {
                            // Reset before waiting, so a read callback that passes on the reply
                            // blocks until this method's finally sets the event again.
                            ReadBufferCompletedInSendMessageToGWY.Reset();

                            // The read callback sets this event when the gateway's reply arrives
                            // while bSending is true; the reply is then read straight from
                            // ReadBuffer.
                            bool bSignalled = ProceedReadingBufferInSendMessageToGWY.WaitOne(60000);    //  1 minute Gateway wait 

                            if (bSignalled)
                            {
                                bool bComplete = false;

                                M_uDHSP PQParse = new M_uDHSP();

                                uDHSP uParse = HMS.eComManagerObj.GetuDHSPMessage(ReadBuffer, ref bComplete);

                                bool bResult = (uParse != null && bComplete == true ? true : false);

                                // The reply counts as received only if ReadBuffer deserializes
                                // with the multi-segment encryption setting and the message class
                                // reported by GetuDHSPMessage is Message_Received.
                                bResult = PQParse.DeSerialize(ReadBuffer, HMS.m_bEnableEncryptionMultiSegment, HMS._serviceType);

                                // On a Message_Received reply the delivery is confirmed and the
                                // gateway's last data-out and ONLINE status are updated, then the
                                // method returns true.
                                if (bResult == true && uParse.MessageClass == eMultiSegmentMessageClass.Message_Received)
                                {
                                    HMS.eComManagerObj.SignalDeliveryMessageStatus(obj, eMSGDeliveryStatus.MSG_DELIVERY_SUCCESSFUL);

                                    HMS.eComManagerObj.UpdateGatewayLastDataOut(m_sGatewayMAC, obj);
                                    HMS.eComManagerObj.UpdateGatewayStatus(m_sGatewayMAC, eGWYConnectionStatus.ONLINE);

                                    // Only a directly sent uDHSP_FirmwareUpdate whose action is
                                    // StartUpgrade, BackToApplication or Validate triggers a
                                    // follow-up; a wrapped message is an OTA_Message and never
                                    // matches this check.
                                    if (obj.GetType() == typeof(uDHSP_FirmwareUpdate))
                                    {
                                        if (((uDHSP_FirmwareUpdate)(obj)).UpdateAction == uDHSP_FirmwareUpdate.UpdateActions.StartUpgrade  ||
                                            ((uDHSP_FirmwareUpdate)(obj)).UpdateAction == uDHSP_FirmwareUpdate.UpdateActions.BackToApplication ||
                                            ((uDHSP_FirmwareUpdate)(obj)).UpdateAction == uDHSP_FirmwareUpdate.UpdateActions.Validate)
                                        {
                                            // The follow-up is a new Firmware_Update message with
                                            // OperatorID 0, TransactionID 0 and UpdateAction
                                            // Invalid. It carries the sent message's gateway,
                                            // device, node and sequence fields and is handed to
                                            // ConsumerOfMessageFromServer.
                                            PQObj = new M_uDHSP(eMultiSegmentMessageClass.Firmware_Update, HMS._serviceType);

                                            PQObj.OperatorID = 0; // Cloud

                                            uDHSP_FirmwareUpdate BaseMessage = (uDHSP_FirmwareUpdate)PQObj.GetMessage();

                                            BaseMessage.GatewayID = ((uDHSP)obj).GatewayID;

                                            BaseMessage.MessageTime = DateTime.Now;

                                            BaseMessage.Priority = Convert.ToByte(((DHSP)obj).Priority);

                                            BaseMessage.DeviceType = ((uDHSP)obj).DeviceType;

                                            BaseMessage.TransactionID = 0;

                                            BaseMessage.DeviceID = ((uDHSP)obj).DeviceID;

                                            BaseMessage.GatewayUniqueID = ((uDHSP)obj).GatewayUniqueID;

                                            BaseMessage.NodeID = ((uDHSP)obj).NodeID;

                                            BaseMessage.MessageSequence = ((uDHSP)obj).MessageSequence;

                                            BaseMessage.UpdateAction = uDHSP_FirmwareUpdate.UpdateActions.Invalid;

                                            HMS.eComManagerObj.ConsumerOfMessageFromServer(PQObj);
                                        }
                                    }

                                    return true;
                                }
                                else
                                {
                                    // A reply that is not Message_Received is reported as
                                    // MSGACK_FAILED; control then reaches the return false after
                                    // this block without re-enqueuing.
                                    HMS.eComManagerObj.SignalDeliveryMessageStatus(obj, eMSGDeliveryStatus.MSG_DELIVERY_FAILED_MSGACK_FAILED);
                                }
                            }
                            else
                            {
                                // No reply within a minute: back off, then re-enqueue the original
                                // message. This window uses the configured seconds directly,
                                // without the 100 to 900 ms defaults; with both settings at 0,
                                // Random.Next(0, 0) returns 0 and there is no delay.
                                int iSeed = System.DateTime.Now.Ticks.GetHashCode();
                                Random iRandom = new Random(iSeed);
                                Thread.Sleep(iRandom.Next((int)HMS.m_RetryMinSeconds * 1000, (int)HMS.m_RetryMaxSeconds * 1000));

                                string sReason = string.Empty;

                                bool bRet = HMS.eComManagerObj.EnqueueMessageToGateway(PQObj, ref sReason);

                                return false;
                            }
                        }

                        return false;
                    }
                }
                else
                {
                    // The idle gate stayed closed for 5 minutes; nothing was written and the
                    // message is left to the caller.
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception that reaches here, including failed chunk writes, reports
                // HUB_OFFLINE for the message and marks the gateway OFFLINE.
                Logging.WriteEventLog("StreamMessageToGatewayMultiSegment:" + Environment.NewLine + " Gateway MAC: " + m_sGatewayMAC + Environment.NewLine + ex.ToString(), System.Diagnostics.EventLogEntryType.Error);

                HMS.eComManagerObj.SignalDeliveryMessageStatus(obj, eMSGDeliveryStatus.MSG_DELIVERY_FAILED_HUB_OFFLINE);
                HMS.eComManagerObj.UpdateGatewayStatus(m_sGatewayMAC, eGWYConnectionStatus.OFFLINE);

                return false;
            }
            finally
            {
                // Runs on every exit, including the early returns before anything is written.
                // Setting these two events releases a read callback that is blocked waiting for
                // the sender, and clearing the flags returns the read side to normal inbound
                // handling.
                ReadBufferCompletedInSendMessageToGWY.Set();
                CollisionMessageReenqueued.Set();
                ProceedReadingBufferInSendMessageToGWY.Reset();
                bCollision = false;
                bSending = false;
            }
        }

        /// <summary>
        /// Stream Message to Gateway - Legacy
        /// </summary>
        /// <param name="PQObj"></param>
        /// <returns></returns>
        public bool StreamMessageToGatewayLegacy(M_XDHSP PQObj)
        {
            //  Gateway already connected via SSL Streaming
            //
            XDHSP obj = null;

            // The legacy send is a two-phase handshake: write a single byte 5, wait for the
            // gateway to answer 6 in ReadBuffer, write the serialized message in 4096-byte chunks,
            // then wait for the four-byte reply 254, 240, 48, 0. Returns true only on that reply;
            // other outcomes return false, some after re-enqueuing PQObj.
            try
            {
                // As in the multi-segment send, m_Socket must have been set by StartRouting; this
                // path writes only to the socket's NetworkStream, never to m_SSLStream.
                if (!m_Socket.Connected)
                {
                    Logging.WriteEventLog("Command for Gateway with MAC " + m_sGatewayMAC + " is currently not communicating.", System.Diagnostics.EventLogEntryType.Information);
                    return false;
                }

                obj = PQObj.GetMessage();

                ushort iNumBytes = 0;

                byte[] btsMsg = null;
                int MsgLen = 0;

                try
                {
                    // Encryption follows HMS.m_bEnableEncryptionLegacy; the length of the returned
                    // array, MsgLen, sets the chunking below.
                    btsMsg = ((DHSP)obj).XSerialize(ref iNumBytes, HMS.m_bEnableEncryptionLegacy);
                    MsgLen = btsMsg.Length;
                }
                catch (Exception ex1)
                {
                    Logging.WriteEventLog("StreamMessageToGatewayLegacy XSerialize:" + Environment.NewLine + ex1.ToString(), System.Diagnostics.EventLogEntryType.Error);
                    return false;
                }


                // Same 5-minute idle gate as the multi-segment path; on timeout false is returned
                // without a retry.
                if (ReceivingFromGatewayIdle.WaitOne(300000))
                {
                    bSending = true;

                    // Unlike the multi-segment path, an expired legacy message returns false
                    // without signalling a delivery status.
                    TimeSpan DelayInQueue = DateTime.Now - ((DHSP)obj).MessageTime;

                    if (DelayInQueue.TotalSeconds > HMS.m_RetryExpirySeconds)
                    {
                        return false;
                    }

                    //  Initiate Transfer to the Gateway
                    //
                    byte[] FNACK = new byte[1];
                    FNACK[0] = 5;

                    // Reset before the handshake, so the read callback that receives the gateway's
                    // answer blocks until this method releases it after the transfer.
                    ReadBufferCompletedInSendMessageToGWY.Reset();

                    m_slimObjLock.EnterWriteLock();

                    try
                    {
                        NetworkStream NWStream = m_Socket.GetStream();
                        // The single byte 5 opens the transfer. The gateway's answer comes back
                        // through ReadCallbackLegacy, which sets
                        // ProceedReadingBufferInSendMessageToGWY while bSending is true.
                        NWStream.Write(FNACK, 0, FNACK.Length);
                    }
                    finally
                    {
                        m_slimObjLock.ExitWriteLock();
                    }

                    // The wait allows up to 1 minute for the answer; the reset straight after it
                    // means the second wait, for the final reply, needs a fresh signal from the
                    // read callback.
                    bool bSignalled = ProceedReadingBufferInSendMessageToGWY.WaitOne(60000);
                    ProceedReadingBufferInSendMessageToGWY.Reset();

                    // A collision here is a lone byte 5 received while sending, the same byte the
                    // gateway uses to start its own transfer.
                    if (bCollision == true)
                        iCollisionCnt++;

                    // Retries on a collision, or when no answer came within 1 minute; the back-off
                    // window is computed as in the multi-segment path, 100 to 899 ms when both
                    // settings are 0.
                    if (bCollision || bSignalled == false)
                    {
                        if (HMS.m_bEnableRetry)
                        {
                            int iSeed = System.DateTime.Now.Ticks.GetHashCode();
                            Random iRandom = new Random(iSeed);

                            int iRandomMs = 0;
                            int iMaxMilliseconds = 0;

                            if (HMS.m_RetryMinSeconds == 0)
                                iRandomMs = 100;    //  Always wait at least 100 milliseconds.
                            else
                                iRandomMs = (int)HMS.m_RetryMinSeconds * 1000;

                            if (HMS.m_RetryMaxSeconds == 0)
                                iMaxMilliseconds = 900;
                            else
                                iMaxMilliseconds = (int)HMS.m_RetryMaxSeconds * 1000;


                            Thread.Sleep(iRandom.Next(iRandomMs, iMaxMilliseconds));

                            string sReason = string.Empty;

                            bool bRet = HMS.eComManagerObj.EnqueueMessageToGateway(PQObj, ref sReason);

                            return false;
                        }
                        else
                        {
                            // With retries disabled, a collision or a missing answer just returns
                            // false.
                            return false;
                        }
                    }

                    // ReadBuffer still holds the gateway's answer to the handshake. The read
                    // callback that delivered it does not re-arm its read until this method sets
                    // ReadBufferCompletedInSendMessageToGWY or 2 minutes pass.
                    if (ReadBuffer[0] == 6)
                    {
                        // Chunking example: 5000 bytes go out as 4096 then 904; the loop ends when
                        // the position equals MsgLen.
                        int iNumBytesTotal = MsgLen;
                        int iCurrentPosition = 0;
                        int BytesRemaining = iNumBytesTotal;

                        int AttemptCount = 0;

                        m_slimObjLock.EnterWriteLock();

                        try
                        {
                            NetworkStream NWStream = m_Socket.GetStream();

                            do
                            {
                                try
                                {
                                    if (BytesRemaining > 4096)
                                    {
                                        AttemptCount++;
                                        byte[] SendBytes = new byte[4096];
                                        Array.Copy(btsMsg, iCurrentPosition, SendBytes, 0, 4096);
                                        NWStream.Write(SendBytes, 0, SendBytes.Length);
                                        iCurrentPosition = iCurrentPosition + 4096;
                                        BytesRemaining = BytesRemaining - 4096;
                                    }
                                    else
                                    {
                                        AttemptCount++;
                                        byte[] SendBytes = new byte[BytesRemaining];
                                        Array.Copy(btsMsg, iCurrentPosition, SendBytes, 0, BytesRemaining);
                                        NWStream.Write(SendBytes, 0, SendBytes.Length);
                                        iCurrentPosition = iCurrentPosition + BytesRemaining;
                                        BytesRemaining = 0;
                                    }
                                }
                                catch (Exception ex2)
                                {
                                    Logging.WriteEventLog(String.Format("StreamMessageToGatewayLegacy Write:{0} Gateway MAC: {1}{0}{2}", Environment.NewLine, m_sGatewayMAC, ex2.ToString()), System.Diagnostics.EventLogEntryType.Error);
                                    // Rethrowing after logging releases the lock below and sends
                                    // control to the outer catch, which marks the gateway offline.
                                    throw;
                                }
                            } while (iCurrentPosition != iNumBytesTotal);
                        }
                        finally
                        {
                            m_slimObjLock.ExitWriteLock();
                        }

                        if (iCurrentPosition == iNumBytesTotal)
                        {
                            // Releases the read callback that delivered the handshake answer, so
                            // it re-arms BeginRead and can capture the gateway's final reply for
                            // the wait below.
                            ReadBufferCompletedInSendMessageToGWY.Set();

                            bSignalled = ProceedReadingBufferInSendMessageToGWY.WaitOne(60000);

                            if (bSignalled)
                            {
                                // Only the exact four bytes 254, 240, 48, 0 count as success; any
                                // other signalled reply falls through to the final return false
                                // without a retry.
                                if (ReadBuffer[0] == 254 &&
                                    ReadBuffer[1] == 240 &&
                                    ReadBuffer[2] == 48 &&
                                    ReadBuffer[3] == 0)
                                {
                                    HMS.eComManagerObj.UpdateGatewayStatus(m_sGatewayMAC, eGWYConnectionStatus.ONLINE);
                                    return true;
                                }
                            }
                            else
                            {
                                // No final reply within 1 minute: back off using the configured
                                // seconds directly, then re-enqueue. This path re-enqueues even
                                // when HMS.m_bEnableRetry is false.
                                int iSeed = System.DateTime.Now.Ticks.GetHashCode();
                                Random iRandom = new Random(iSeed);
                                Thread.Sleep(iRandom.Next((int)HMS.m_RetryMinSeconds * 1000, (int)HMS.m_RetryMaxSeconds * 1000));

                                string sReason = string.Empty;

                                bool bRet = HMS.eComManagerObj.EnqueueMessageToGateway(PQObj, ref sReason);
                                return false;
                            }
                        }
                    }
                    else
                    {
                        // The gateway answered the handshake with something other than 6:
                        // re-enqueue after a back-off when retries are enabled, otherwise return
                        // false.
                        if (HMS.m_bEnableRetry)
                        {
                            int iSeed = System.DateTime.Now.Ticks.GetHashCode();
                            Random iRandom = new Random(iSeed);
                            Thread.Sleep(iRandom.Next((int)HMS.m_RetryMinSeconds * 1000, (int)HMS.m_RetryMaxSeconds * 1000));

                            string sReason = string.Empty;

                            bool bRet = HMS.eComManagerObj.EnqueueMessageToGateway(PQObj, ref sReason);
                            return false;
                        }
                    }

                    return false;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Same failure handling as the multi-segment send: the message is reported
                // HUB_OFFLINE and the gateway OFFLINE.
                Logging.WriteEventLog("StreamMessageToGatewayLegacy:" + Environment.NewLine + "Gateway MAC:" + m_sGatewayMAC + Environment.NewLine + ex.ToString(), System.Diagnostics.EventLogEntryType.Error);

                HMS.eComManagerObj.SignalDeliveryMessageStatus(obj, eMSGDeliveryStatus.MSG_DELIVERY_FAILED_HUB_OFFLINE);
                HMS.eComManagerObj.UpdateGatewayStatus(m_sGatewayMAC, eGWYConnectionStatus.OFFLINE);
                return false;
            }
            finally
            {
                // Same release as in the multi-segment finally: unblocks any read callback waiting
                // on the sender, clears the reply signal and returns the read side to inbound
                // handling.
                ReadBufferCompletedInSendMessageToGWY.Set();
                ProceedReadingBufferInSendMessageToGWY.Reset();
                bCollision = false;
                bSending = false;
                CollisionMessageReenqueued.Set();
            }
        }


        /// <summary>
        /// Completion handler for each BeginRead on the SslStream. During a send it either flags a
        /// collision or passes the bytes to the waiting sender. Otherwise it treats the bytes as
        /// the start of an inbound frame: it reassembles the length given in the header, parses the
        /// frame, queues it to the server and writes a Message_Received or Message_Error reply. Its
        /// finally block starts the next read unless the connection is being abandoned.
        /// </summary>
        private void ReadCallbackMultiSegment(IAsyncResult ar)
        {
            bool bAbortingConnection = false;
            SslStream NWStream = null;
            TcpClient Socket = null;

            try
            {
                NWStream = (SslStream)ar.AsyncState;

                if (NWStream == null)
                    return;

                // The socket is captured so that the catch path can close it alongside the stream.
                Socket = this.m_Socket;

                ReadBufferLen = -1;

                ReadBufferLen = NWStream.EndRead(ar);

                // Throwing sends a closed stream to the outer catch, whose reconnect wait and
                // abort handling close the stream instead of re-arming it.
                if (ReadBufferLen <= 0)
                {
                    // the gateway closed the connection: handled as a broken one (offline unless it comes back)
                    throw new System.IO.EndOfStreamException("The gateway closed the connection");
                }


                // Cleared on every read, so a collision flag does not outlive the frame that
                // raised it.
                bCollision = false;

                if (bSending)
                {
                    // While sending, a 64-byte frame that deserializes as Message_Received sets
                    // bCollision and releases the sender. This callback then waits up to 1 minute
                    // for the sender's finally before handling the same bytes as an inbound frame
                    // below. A 64-byte frame of another class skips this and goes straight to
                    // inbound handling.
                    if (ReadBufferLen == 64)       //  The Collision message from the gateway is always 64 bytes
                    {
                        M_uDHSP PQParse = new M_uDHSP();

                        bool bResult = PQParse.DeSerialize(ReadBuffer, HMS.m_bEnableEncryptionMultiSegment, HMS._serviceType);

                        if (bResult == true && PQParse.GetMessage().MessageClass == eMultiSegmentMessageClass.Message_Received)
                        {
                            bCollision = true;

                            ProceedReadingBufferInSendMessageToGWY.Set();

                            bResult = CollisionMessageReenqueued.WaitOne(60000);
                        }
                    }
                    else
                    {
                        // Any other length while sending belongs to the sender: it is released to
                        // read ReadBuffer, and this callback waits up to 2 minutes for it to
                        // finish before returning. The finally block then re-arms the read.
                        ProceedReadingBufferInSendMessageToGWY.Set();
                       
                        bool bSignalled = ReadBufferCompletedInSendMessageToGWY.WaitOne(120000);

                        ProceedReadingBufferInSendMessageToGWY.Reset();
                        ReadBufferCompletedInSendMessageToGWY.Reset();

                        return;    //  Gateway will not return anything on timeout
                    }
                }

                // Closes the gate, so a send started now waits until this frame has been processed
                // and acknowledged.
                ReceivingFromGatewayIdle.Reset();

                //  Indicate gateway communication
                //
                if (eGatewayStatus == InternalGatewayStatus.OffLine)
                    eGatewayStatus = InternalGatewayStatus.OnLine;

                dtLastComm = DateTime.Now;

                if (ReadBufferLen > 0)
                {
                    try
                    {
                        // The continuation reads below are synchronous, so they are bounded by
                        // HMS.m_iIPReceiveTimeout; a read that times out is logged and ends this
                        // callback.
                        NWStream.ReadTimeout = HMS.m_iIPReceiveTimeout;

                        uDHSP.MESSAGE_CLASS_HEADER hdr = new uDHSP.MESSAGE_CLASS_HEADER();

                        uDHSP.MapHeaderInMessage(ReadBuffer, ref hdr);

                        // Total frame length from the header; zero or less skips parsing and
                        // acknowledgement entirely.
                        int iMsgLen = (int)hdr.uiTotalMsgLen;

                        if (iMsgLen > 0)
                        {
                            int iCurrentPosition = 0;

                            byte[] btsReadBuffer = new byte[iMsgLen];

                            // Example: a 10000-byte frame whose first read returned 8192 bytes
                            // needs one more read. If that read returns 8192, only the missing
                            // 1808 bytes are copied and the other 6384 are dropped, because each
                            // read overwrites ReadBuffer.
                            if (iMsgLen <= ReadBufferLen)
                            {
                                iCurrentPosition = iMsgLen;
                                Array.Copy(ReadBuffer, 0, btsReadBuffer, 0, iCurrentPosition);
                            }
                            else
                            {
                                iCurrentPosition += ReadBufferLen;
                                Array.Copy(ReadBuffer, 0, btsReadBuffer, 0, ReadBufferLen);

                                while (iCurrentPosition < iMsgLen)
                                {
                                    try
                                    {
                                        ReadBufferLen = NWStream.Read(ReadBuffer, 0, ReadBuffer.Length);        // Read MUST succeed.  Trash buffer as received ( only records appended to buffer)
                                    }
                                    catch (Exception ex1)
                                    {
                                        Logging.WriteEventLog("ReadCallbackMultiSegment ReadSSL:" + Environment.NewLine + ex1.ToString(), System.Diagnostics.EventLogEntryType.Error);
                                        return; //  Give up and close down connection.
                                    }

                                    if (ReadBufferLen > 0)
                                    {
                                        int iNumBytes = 0;

                                        if (((iMsgLen - iCurrentPosition) >= ReadBufferLen))
                                        {
                                            iNumBytes = ReadBufferLen;
                                        }
                                        else
                                        {
                                            iNumBytes = (iMsgLen - iCurrentPosition);
                                        }

                                        Array.Copy(ReadBuffer, 0, btsReadBuffer, iCurrentPosition, iNumBytes);
                                        iCurrentPosition += iNumBytes;
                                    }
                                    else
                                    {
                                        break;      //  This is treated the same as an invalid message.  Just break out and send Message Error    
                                    }
                                }
                            }

                            //
                            // The message buffer MUST at least contain the type + length fields
                            // before we can properly parse
                            //
                            bool bProper = false;
                            string sInvalidReason = string.Empty;
                            M_uDHSP PQParse = new M_uDHSP();

                            // Parsing happens only when exactly iMsgLen bytes were collected; a
                            // short frame leaves bProper false and is answered with Message_Error.
                            if (iCurrentPosition == iMsgLen)
                            {
                                eMultiSegmentMessageClass eMC = eMultiSegmentMessageClass.UNDEFINDED;

                                try
                                {
                                    bProper = PQParse.DeSerialize(btsReadBuffer, HMS.m_bEnableEncryptionMultiSegment, HMS._serviceType);
                                    eMC = PQParse.GetMessageClass();

                                    // A Gateway_Status from a ZigBee controller (ControllerType 0)
                                    // updates the known gateway's XPANID; the status itself is
                                    // still queued to the server below when it deserialized.
                                    if (eMC == eMultiSegmentMessageClass.Gateway_Status)
                                    {
                                        uDHSP_GatewayRouterStatus XIR = (uDHSP_GatewayRouterStatus)PQParse.GetMessage();

                                        GWYEngine Gateway = HMS.eComManagerObj.FindGateway(XIR.GatewayUniqueID);

                                        if (Gateway != null)
                                        {
                                            if (XIR.ControllerType == 0)    //  ZigBee
                                            {
                                                Gateway.XPANID = XIR.ZigBeeXPANID;
                                            }
                                        }
                                    }
                                    else if (eMC == eMultiSegmentMessageClass.Gateway_Request)
                                    {
                                        // Send back zigbee Info
                                        //
                                        uDHSP_GatewayRequest GR = (uDHSP_GatewayRequest)PQParse.GetMessage();

                                        // A Gateway_Request is answered by handing
                                        // ConsumerOfMessageFromServer a Gateway_Control Identify
                                        // command that copies the request's gateway, device, node
                                        // and sequence fields; the request itself is still queued
                                        // below.
                                        M_uDHSP PInfo = new M_uDHSP(eMultiSegmentMessageClass.Gateway_Control, 0);

                                        uDHSP_GatewayControl GC = (uDHSP_GatewayControl)PInfo.GetMessage();

                                        GC.SelectedCommand = uDHSP_GatewayControl.eCommandTypeMasks.Gateway_Identify;

                                        GC.GatewayID = GR.GatewayID;
                                        GC.MessageTime = DateTime.Now;
                                        GC.Priority = Convert.ToByte(GR.Priority);
                                        GC.DeviceType = GR.DeviceType;
                                        GC.TransactionID = 0;
                                        GC.DeviceID = GR.DeviceID;
                                        GC.GatewayUniqueID = GR.GatewayUniqueID;
                                        GC.NodeID = GR.NodeID;
                                        GC.MessageSequence = GR.MessageSequence;


                                        HMS.eComManagerObj.ConsumerOfMessageFromServer(PInfo);

                                    }
                                    else if (eMC == eMultiSegmentMessageClass.OTA_Message && HMS._serviceType == eWirelessTechnology.ZIGBEE_WIRELESS_TECHNOLOGY)
                                    {
                                        // A ZigBee OTA_Message from a known gateway is unwrapped.
                                        // The embedded frame's cluster decides which typed message
                                        // replaces the wrapper in PQParse, with NodeID taken from
                                        // the frame's source node.
                                        uDHSP_OTAMessage OTAMsg = (uDHSP_OTAMessage)PQParse.GetMessage();

                                        GWYEngine Gateway = HMS.eComManagerObj.FindGateway((byte[])OTAMsg.GatewayUniqueID);

                                        if (Gateway != null)
                                        {
                                            ZigbeeFrame ZCC = ZigbeeFrame.CreateNew(1, ClusterID.Reserved_For_OTA_Firmware_Update);
                                            ZCC.OTAMsg = OTAMsg.ZigBeeMessage;

                                            ZCC.Payload.Message = new byte[OTAMsg.ZigBeeMessage.Length];  //  Zigbee Payload length, not yet known
                                            // The payload array is sized to the whole embedded
                                            // message before GetPayload runs; a result of zero or
                                            // less leaves the wrapper unchanged.
                                            int iZigBeePayloadLength = ZCC.GetPayload();

                                            if (iZigBeePayloadLength > 0)
                                            {
                                                switch (ZCC.Cluster)
                                                {
                                                    // OTA and DoorLockSecureConfig clusters keep the
                                                    // OTA_Message wrapper and are queued as received.
                                                    case ClusterID.Reserved_For_OTA_Firmware_Update:
                                                    case ClusterID.DoorLockSecureConfig:
                                                        break;

                                                    case ClusterID.Device_Secure_Firmware_Update_Information:
                                                        uDHSP_DeviceSecureFirmwareUpdateInformation DAK = new uDHSP_DeviceSecureFirmwareUpdateInformation(eMultiSegmentMessageClass.Device_Secure_Firmware_Update_Information, HMS._serviceType);

                                                        // Each typed message first takes the wrapper's
                                                        // common fields, then has its NodeID and message
                                                        // block overwritten from the frame.
                                                        DAK.CopyToBase(OTAMsg);  //  Copy the base info to the sub info

                                                        DAK.NodeID = ZCC.SourceNodeId;

                                                        DAK.Deserialize(ZCC.Payload.Message);       //  Parse into Message Block

                                                        // ChangeMessage swaps the typed message into
                                                        // PQParse, so the server queue receives the typed
                                                        // message, not the OTA wrapper.
                                                        PQParse.ChangeMessage(DAK, eMultiSegmentMessageClass.Device_Secure_Firmware_Update_Information);

                                                        break;

                                                    case ClusterID.LOCK_ID:
                                                        uDHSP_LockIdentification PID = new uDHSP_LockIdentification(eMultiSegmentMessageClass.Lock_Identification, HMS._serviceType);

                                                        PID.CopyToBase(OTAMsg);  //  Copy the base info to the sub info

                                                        PID.NodeID = ZCC.SourceNodeId;

                                                        PID.Deserialize(ZCC.Payload.Message);       //  Parse into Message Block

                                                        PQParse.ChangeMessage(PID, eMultiSegmentMessageClass.Lock_Identification);

                                                        break;

                                                    case ClusterID.LOCK_STATUS:
                                                        uDHSP_LockStatus PLS = new uDHSP_LockStatus(eMultiSegmentMessageClass.Lock_Status, HMS._serviceType);

                                                        PLS.CopyToBase(OTAMsg);  //  Copy the base info to the sub info

                                                        PLS.NodeID = ZCC.SourceNodeId;

                                                        PLS.Deserialize(ZCC.Payload.Message);       //  Parse into Message Block

                                                        PQParse.ChangeMessage(PLS, eMultiSegmentMessageClass.Lock_Status);

                                                        break;

                                                    // DoorLockConfiguration and any cluster not listed
                                                    // clear bProper, so the frame is not queued and the
                                                    // gateway gets Message_Error.
                                                    case ClusterID.DoorLockConfiguration:
                                                    default:
                                                        bProper = false;
                                                        break;
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception exM)
                                {
                                    // An exception after DeSerialize succeeded leaves bProper
                                    // true, so the message is still queued and acknowledged.
                                    Logging.WriteEventLog("ReadCallbackMultiSegment DeSerialize:" + Environment.NewLine + exM.ToString(), System.Diagnostics.EventLogEntryType.Error);
                                }

                                if (bProper)
                                {
                                    // Just enqueue the message
                                    //
                                    HMS.eComManagerObj.EnqueueMessageToServer(PQParse);
                                }
                            }


                            byte[] btsAckNck = new byte[4];


                            // Acknowledgement writes share the write lock with the senders' chunk
                            // writes.
                            m_slimObjLock.EnterWriteLock();

                            try
                            {
                                if (bProper)
                                {
                                    M_uDHSP PQObj = new M_uDHSP(eMultiSegmentMessageClass.Message_Received, HMS._serviceType);

                                    uDHSP_MessageReveived MR = (uDHSP_MessageReveived)PQObj.GetMessage();

                                    // Both replies carry the message sequence taken from the
                                    // inbound header.
                                    MR.MessageSequence = hdr.uiMessageSequence;

                                    btsAckNck = PQObj.Serialize();

                                    NWStream.Write(btsAckNck, 0, btsAckNck.Length);
                                    NWStream.Flush();
                                }
                                else
                                {
                                    M_uDHSP PQObj = new M_uDHSP(eMultiSegmentMessageClass.Message_Error, HMS._serviceType);

                                    uDHSP_MessageError ME = (uDHSP_MessageError)PQObj.GetMessage();

                                    ME.MessageSequence = hdr.uiMessageSequence;

                                    btsAckNck = PQObj.Serialize();

                                    NWStream.Write(btsAckNck, 0, btsAckNck.Length);
                                    NWStream.Flush();
                                }
                            }
                            finally
                            {
                                m_slimObjLock.ExitWriteLock();
                            }
                        }
                    }
                    catch (Exception ex2)
                    {
                        Logging.WriteEventLog("ReadCallbackMultiSegment BuildMessage:" + Environment.NewLine + ex2.ToString(), System.Diagnostics.EventLogEntryType.Error);
                    }
                }

                // Reopens the send gate after a processed frame.
                ReceivingFromGatewayIdle.Set();
                return;
            }
            catch (Exception ex)
            {
                // Reached on a closed stream or any other failure not handled above. Both streams
                // are closed, then m_Socket is polled every 100 ms, 200 times (20 seconds), for a
                // connected socket; m_Socket is replaced only by a StartRouting call made while
                // bRoutingActive is false.
                Logging.WriteEventLog("ReadCallbackMultiSegment:" + Environment.NewLine + "Gateway MAC: " + m_sGatewayMAC + Environment.NewLine + ex.ToString(), System.Diagnostics.EventLogEntryType.Error);

                try
                {
                    NWStream.Close();
                    Socket.Close();
                }
                catch (Exception erc)
                {
                    Console.WriteLine(erc.ToString());
                }

                bool bRouting = false;
                int iHoldOnbbSoOne = 0;

                do
                {
                    iHoldOnbbSoOne++;
                    Thread.Sleep(100);

                    // Stop if already dead
                    if (this.m_Socket != null)
                    {
                        if (this.m_Socket.Connected)
                        {
                            bRouting = true;
                            break;
                        }
                    }
                }
                while (iHoldOnbbSoOne < 200);       // 20 second wait

                // If no connected socket appeared within that window the gateway is reported
                // OFFLINE; either way bAbortingConnection ends this read loop.
                if (bRouting == false)
                {
                    HMS.eComManagerObj.UpdateGatewayStatus(m_sGatewayMAC, eGWYConnectionStatus.OFFLINE);
                }

                bAbortingConnection = true;
                return;
            }
            finally
            {
                try
                {
                    // The send gate is reopened here only when no send is in progress.
                    if (bSending == false)
                        ReceivingFromGatewayIdle.Set();

                    // Reset so that the next collision wait needs a fresh signal from a sender's
                    // finally block.
                    CollisionMessageReenqueued.Reset();

                    if (NWStream != null)
                    {
                        if (bAbortingConnection == false)
                        {
                            if (Type.GetType("Mono.Runtime") != null)   // as in StartRouting: the synchronous reads above set their own timeout
                                NWStream.ReadTimeout = Timeout.Infinite;
                            // Re-arms the loop on the same stream with this callback; on the abort
                            // path the stream and socket are closed instead.
                            NWStream.BeginRead(ReadBuffer, 0, ReadBuffer.Length, new AsyncCallback(ReadCallbackMultiSegment), NWStream);
                        }
                        else
                        {
                            NWStream.Close();

                            if (Socket != null)
                                Socket.Close();
                        }
                    }
                }
                catch (Exception ex3)
                {
                    Logging.WriteEventLog("ReadCallbackMultiSegment Finally:" + Environment.NewLine + ex3.ToString(), System.Diagnostics.EventLogEntryType.Error);
                }
            }
        }

        /// <summary>
        /// Legacy counterpart on the plain NetworkStream. Outside a send, only a lone byte 5 starts
        /// an inbound transfer: the hub answers 6, reads the frame synchronously, queues it when it
        /// deserializes and replies with four bytes ending in 0 (ACK) or 1 (NACK). Other
        /// unsolicited bytes get no reply. Its finally block re-arms the read unless the connection
        /// is being abandoned.
        /// </summary>
        private void ReadCallbackLegacy(IAsyncResult ar)
        {
            bool bAbortingConnection = false;
            TcpClient Socket = null;

            NetworkStream NWStream = (NetworkStream)ar.AsyncState;

            if (NWStream == null)
                return;

            try
            {
                Socket = this.m_Socket;

                ReadBufferLen = -1;

                ReadBufferLen = NWStream.EndRead(ar);

                // As in the multi-segment callback, a zero-byte read is thrown into the catch
                // path, which ends this read loop.
                if (ReadBufferLen <= 0)
                {
                    // the gateway closed the connection: handled as a broken one (offline unless it comes back)
                    throw new System.IO.EndOfStreamException("The gateway closed the connection");
                }

                bCollision = false;

                if (bSending)
                {
                    // While sending, a lone byte 5 means the gateway is opening its own transfer,
                    // and it is counted as a collision. The sender is released, and this callback
                    // waits up to 1 minute for the sender's finally before treating the byte as an
                    // inbound start below.
                    if (ReadBufferLen == 1 && ReadBuffer[0] == 5)
                    {
                        bCollision = true;
                        bWasCollision = true;

                        ProceedReadingBufferInSendMessageToGWY.Set();

                        bool bResult = CollisionMessageReenqueued.WaitOne(60000);
                    }
                    else
                    {
                        // Any other bytes while sending are taken as the answer the sender is
                        // waiting for: 6 after the handshake, or the four-byte reply after the
                        // message. The sender reads them from ReadBuffer, and this callback
                        // returns once it is released or after 2 minutes.
                        ProceedReadingBufferInSendMessageToGWY.Set();

                        bool bSignalled = ReadBufferCompletedInSendMessageToGWY.WaitOne(120000);

                        ProceedReadingBufferInSendMessageToGWY.Reset();
                        ReadBufferCompletedInSendMessageToGWY.Reset();

                        return; //  Gateway will not return anything on timeout
                    }
                }

                // Closes the send gate while an inbound transfer is handled.
                ReceivingFromGatewayIdle.Reset();

                //  Indicate gateway communication
                //
                if (eGatewayStatus == InternalGatewayStatus.OffLine)
                    eGatewayStatus = InternalGatewayStatus.OnLine;

                dtLastComm = DateTime.Now;

                if (ReadBufferLen == 1 && ReadBuffer[0] == 5)
                {
                    //  Initiate Transfer from the Gateway
                    //
                    byte[] FACK = new byte[1];
                    // Answers the gateway's opening byte with 6 under the write lock, then reads
                    // the frame synchronously, limited by HMS.m_iIPReceiveTimeout.
                    FACK[0] = 6;

                    m_slimObjLock.EnterWriteLock();

                    try
                    {
                        NWStream.Write(FACK, 0, FACK.Length);
                    }
                    finally
                    {
                        m_slimObjLock.ExitWriteLock();
                    }

                    try
                    {
                        NWStream.ReadTimeout = HMS.m_iIPReceiveTimeout;
                        ReadBufferLen = NWStream.Read(ReadBuffer, 0, ReadBuffer.Length);
                    }
                    catch (Exception ex1)
                    {
                        Logging.WriteEventLog("ReadCallbackLegacy Read:" + Environment.NewLine + ex1.ToString(), System.Diagnostics.EventLogEntryType.Error);
                        return; //  Give up and close down connection.
                    }

                    string MsgLen1 = string.Empty;
                    string MsgLen2 = string.Empty;
                    string MsgLen3 = string.Empty;

                    if (ReadBufferLen > 0)
                    {
                        try
                        {
                            XDHSP.MESSAGE_CLASS_HEADER hdr = new XDHSP.MESSAGE_CLASS_HEADER();

                            XDHSP.MapHeaderInMessage(ReadBuffer, ref hdr);

                            // Total frame length from the legacy header; zero or less ends the
                            // callback without a reply.
                            int iMsgLen = (int)hdr.uiTotalMsgLen;

                            MsgLen1 = iMsgLen.ToString();

                            if (iMsgLen > 0)
                            {
                                int iCurrentPosition = 0;

                                MsgLen2 = ReadBufferLen.ToString();

                                // A second lone byte 5 after the 6 ends the callback without a
                                // reply; the finally block re-arms the read.
                                if (ReadBufferLen == 1 &&
                                    ReadBuffer[0] == 5)
                                {
                                    // Spurious FNACK, or reponse to FNACK processed
                                    return;
                                }

                                byte[] btsReadBuffer = new byte[iMsgLen];

                                // Reassembly works as in the multi-segment callback: a frame
                                // longer than one read is completed from further synchronous
                                // reads, and only the bytes still missing are copied from each.
                                if (iMsgLen <= ReadBufferLen)
                                {
                                    // We already have the data we need - ready to process
                                    iCurrentPosition = iMsgLen;
                                    Array.Copy(ReadBuffer, 0, btsReadBuffer, 0, iCurrentPosition);
                                }
                                else
                                {
                                    iCurrentPosition += ReadBufferLen;
                                    Array.Copy(ReadBuffer, 0, btsReadBuffer, 0, ReadBufferLen);

                                    while (iCurrentPosition < iMsgLen)
                                    {
                                        try
                                        {
                                            ReadBufferLen = NWStream.Read(ReadBuffer, 0, ReadBuffer.Length);        // Read MUST succeed.  Trash buffer as received ( only records appended to buffer)
                                        }
                                        catch (Exception ex2)
                                        {
                                            Logging.WriteEventLog("ReadCallbackLegacy Read2:" + Environment.NewLine + ex2.ToString(), System.Diagnostics.EventLogEntryType.Error);
                                            return; //  Give up and close down connection.
                                        }

                                        if (ReadBufferLen > 0)
                                        {
                                            int iNumBytes = 0;

                                            if (((iMsgLen - iCurrentPosition) >= ReadBufferLen))
                                            {
                                                iNumBytes = ReadBufferLen;
                                            }
                                            else
                                            {
                                                iNumBytes = (iMsgLen - iCurrentPosition);
                                            }

                                            Array.Copy(ReadBuffer, 0, btsReadBuffer, iCurrentPosition, iNumBytes);
                                            iCurrentPosition += iNumBytes;
                                        }
                                        else
                                        {
                                            break;      //  This is treated the same as an invalid message.  Just break out and send Message Error    
                                        }
                                    }
                                }

                                //
                                // The message buffer MUST at least contain the type + length fields
                                // before we can properly parse
                                //
                                bool bProper = false;
                                string sInvalidReason = string.Empty;
                                M_XDHSP PQParse = new M_XDHSP();

                                // A frame that came up short is not parsed, and it is answered
                                // with NACK below.
                                if (iCurrentPosition == iMsgLen)
                                {
                                    eLegacyMessageClass eMC = eLegacyMessageClass.UNDEFINDED;

                                    try
                                    {
                                        // Always parsed as a ZigBee legacy message, with
                                        // encryption following HMS.m_bEnableEncryptionLegacy; a
                                        // parse exception is logged and leaves bProper false.
                                        bProper = PQParse.DeSerialize(btsReadBuffer, HMS.m_bEnableEncryptionLegacy, eWirelessTechnology.ZIGBEE_WIRELESS_TECHNOLOGY);
                                        eMC = PQParse.GetMessageClass();
                                    }
                                    catch (Exception ex3)
                                    {
                                        Logging.WriteEventLog("ReadCallbackLegacy DeSerialize:" + Environment.NewLine + ex3.ToString(), System.Diagnostics.EventLogEntryType.Error);
                                    }

                                    // at this point, we have the full message
                                    if (bProper)
                                    {
                                        // Just enqueue the message                
                                        //
                                        HMS.eComManagerObj.EnqueueMessageToServer(PQParse);
                                    }
                                }


                                byte[] btsAckNck = new byte[4];

                                m_slimObjLock.EnterWriteLock();

                                try
                                {
                                    // The two replies differ only in their last byte: 0 after a
                                    // queued message, 1 when reassembly came up short or parsing
                                    // failed. Both are written under the write lock.
                                    if (bProper)
                                    {
                                        btsAckNck[0] = 254;
                                        btsAckNck[1] = 240;
                                        btsAckNck[2] = 48;
                                        btsAckNck[3] = 0;      //  ACK

                                        NWStream.Write(btsAckNck, 0, btsAckNck.Length);
                                        NWStream.Flush();
                                    }
                                    else
                                    {
                                        btsAckNck[0] = 254;
                                        btsAckNck[1] = 240;
                                        btsAckNck[2] = 48;
                                        btsAckNck[3] = 1;      //  NACK

                                        NWStream.Write(btsAckNck, 0, btsAckNck.Length);
                                        NWStream.Flush();
                                    }
                                }
                                finally
                                {
                                    m_slimObjLock.ExitWriteLock();
                                }
                            }
                        }
                        catch (Exception ex4)
                        {
                            Logging.WriteEventLog("ReadCallbackLegacy ReadLength > 0:" + Environment.NewLine + ex4.ToString(), System.Diagnostics.EventLogEntryType.Error);
                        }
                    }
                }

                // Reopens the send gate after an inbound transfer, or after bytes that started
                // none.
                ReceivingFromGatewayIdle.Set();
                return;
            }
            catch (Exception ex)
            {
                // Same recovery as in the multi-segment callback: close the stream and socket,
                // wait up to 20 seconds for a connected m_Socket, otherwise report OFFLINE, and
                // end the loop.
                Logging.WriteEventLog("ReadCallbackLegacy:" + Environment.NewLine + "Gateway MAC: " + m_sGatewayMAC + Environment.NewLine + ex.ToString(), System.Diagnostics.EventLogEntryType.Error);

                try
                {
                    NWStream.Close();
                    Socket.Close();
                }
                catch (Exception erc)
                {
                    Console.WriteLine(erc.ToString());
                }

                bool bRouting = false;
                int iHoldOnbbSoOne = 0;

                do
                {
                    iHoldOnbbSoOne++;
                    Thread.Sleep(100);

                    // Stop if already dead
                    if (this.m_Socket != null)
                    {
                        if (this.m_Socket.Connected)
                        {
                            bRouting = true;
                            break;
                        }
                    }
                }
                while (iHoldOnbbSoOne < 200);       // 20 second wait

                if (bRouting == false)
                {
                    HMS.eComManagerObj.UpdateGatewayStatus(m_sGatewayMAC, eGWYConnectionStatus.OFFLINE);
                }

                bAbortingConnection = true;
                return;
            }
            finally
            {
                try
                {
                    if (bSending == false)
                        ReceivingFromGatewayIdle.Set();

                    CollisionMessageReenqueued.Reset();

                    if (NWStream != null)
                    {
                        if (bAbortingConnection == false)
                        {
                            // Re-arms with ReadCallbackLegacy on the same NetworkStream; on the
                            // abort path only the stream is closed here, since the catch has
                            // already tried to close the socket.
                            NWStream.BeginRead(ReadBuffer, 0, ReadBuffer.Length, new AsyncCallback(ReadCallbackLegacy), NWStream);
                        }
                        else
                        {
                            NWStream.Close();
                        }
                    }

                    // bWasCollision lasts only from a collision read to the end of that callback.
                    if (bWasCollision)
                    {
                        bWasCollision = false;
                    }
                }
                catch (Exception ex5)
                {
                    Logging.WriteEventLog("ReadCallbackLegacy Finally:" + Environment.NewLine + ex5.ToString(), System.Diagnostics.EventLogEntryType.Error);
                }
            }
        }
    }
}
