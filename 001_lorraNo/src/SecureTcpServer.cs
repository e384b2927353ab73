/*
 * Runs a TLS listener on an IPv4 port. Each accepted client is authenticated as server with TLS
 * 1.2 and a required client certificate, and then its length-prefixed first message is read. Start
 * arms BeginAcceptTcpClient, and each OnAcceptConnection re-arms it before handling its own
 * client, so accepting goes on until StopListening or Dispose clears the started flag and stops
 * the listener. A decoded gateway status or identification message is acknowledged, and the stream
 * and client are passed to HMS.eComManagerObj.RegisterGateway and left open. Any other message
 * gets an error reply and is closed here. Failures up to the handshake go to the constructor's
 * callback; later ones only to the event log.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;

using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;




namespace lorraNo
{
    public class SecureTcpServer : IDisposable
    {
        /// <summary>
        /// Overlays a 12-byte block with three 32-bit fields through explicit offsets, so the same
        /// memory can be seen as raw bytes or as on/off, time and interval values.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct TcpKeepAlive
        {
            /// <summary>
            /// Sized as 12 bytes to span all three uint fields below, which sit at offsets 0, 4 and
            /// 8.
            /// </summary>
            [UnsafeValueType,StructLayout(LayoutKind.Sequential,Size=12)] public struct d
            {
                public byte FixedElementField;
            }
            /// <summary>
            /// Marshalled as a 12-element array at offset 0, so it shares its storage with every
            /// field that follows.
            /// </summary>
            [FieldOffset(0), MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public d Bytes;
            [FieldOffset(0)] public uint On_Off;
            [FieldOffset(4)] public uint KeepaLiveTime;
            [FieldOffset(8)] public uint KeepaLiveInterval;
        }
        /// <summary>
        /// Optional; when null, the SslStream is built without a validation callback and uses the
        /// default certificate checks.
        /// </summary>
        RemoteCertificateValidationCallback certValidationCallback;

        /// <summary>
        /// Ports outside 1..65535 and a null result callback are rejected at once. The certificate
        /// callback may be null. The accept delegate is built once here and reused for every
        /// BeginAcceptTcpClient call.
        /// </summary>
        public SecureTcpServer(
            int listenPort,
            SecureConnectionResultsCallback callback,
            RemoteCertificateValidationCallback certValidationCallback)
        {
            if (listenPort < 1 || listenPort > 65535)     
                throw new ArgumentOutOfRangeException("listenPort");
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }
            this.listenPort = listenPort;
            connectionCallback = callback;
            this.certValidationCallback = certValidationCallback;
            onAcceptConnection = new AsyncCallback(OnAcceptConnection);

            // The default the SslProtocols property reports until it is set.
            sslProtocols = SslProtocols.Tls12;
        }

        /// <summary>
        /// Runs only when Dispose has not already called GC.SuppressFinalize, so the listener is
        /// still stopped if the owner never disposed.
        /// </summary>
        ~SecureTcpServer()
        {
            Dispose();
        }
        
        public SslProtocols SslProtocols { get { return sslProtocols; } set { sslProtocols = value; } }

        /// <summary>
        /// A second call while started throws, and the exception is logged and rethrown to the
        /// caller. The listener is created only on the first call and reused after StopListening,
        /// because StopListening stops it but does not clear it.
        /// </summary>
        public void Start()
        {
            try
            {
                if (started == true)
                {
                    throw new InvalidOperationException("Already started...");
                }
                // Without IPv4 support no listener is made, yet started is still set to true.
                if (Socket.OSSupportsIPv4 == true)
                {
                    if (listenerV4 == null)
                    {
                        IPEndPoint localEPV4 = new IPEndPoint(IPAddress.Any, listenPort);
                        listenerV4 = new TcpListener(localEPV4);
                    }
                }
                if (listenerV4 != null)
                {
                    listenerV4.Start();
                    // Passes the listener as the async state, so OnAcceptConnection can re-arm and
                    // end the accept on the same object.
                    listenerV4.BeginAcceptTcpClient(onAcceptConnection, listenerV4);
                }
                
                started = true;
            }
            catch (Exception e)
            {
                Logging.WriteEventLog("SSLStart:" + Environment.NewLine + e.ToString(), System.Diagnostics.EventLogEntryType.Error);
                throw;
            }
        }

        /// <summary>
        /// Clears started before stopping the listener. The accept callback that Stop triggers then
        /// sees false and returns without ending the accept. Errors are logged, not thrown.
        /// </summary>
        public void StopListening()
        {
            try
            {
                if (started == false)
                    return;
                started = false;
                if (listenerV4 != null)
                    listenerV4.Stop();
            }
            catch (Exception e)
            {
                Logging.WriteEventLog(String.Format("SSLStopListening:{0}{1}", Environment.NewLine, e.ToString()), System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread for each accept and does the handshake and first read there
        /// synchronously. The inner catch closes and logs failures after the handshake. The middle
        /// catch reports accept, handshake or display failures through connectionCallback. The
        /// outer catch logs anything that escapes those handlers.
        /// </summary>
        private void OnAcceptConnection(IAsyncResult result)
        {
            try
            {
                
                TcpListener listener = result.AsyncState as TcpListener;
                TcpClient client = null;
                SslStream stream = null;
                try
                {
                    // Re-arms the accept before this client is handled, so new clients can connect
                    // while this callback blocks on the handshake and read.
                    if (started == true)
                        listener.BeginAcceptTcpClient(onAcceptConnection, listener);
                    else
                        return;
                        // Runs only when started was true; the else branch returns first.
                        client = listener.EndAcceptTcpClient(result);
                    Logging.WriteEventLog("IP " + client.Client.RemoteEndPoint.ToString() + " Called-in", System.Diagnostics.EventLogEntryType.Information);
                    byte[] inOptionValues = new byte[12];
                    // Reads the current keep-alive option into a 12-byte buffer, and the next line
                    // then turns keep-alive on for the socket.
                    inOptionValues = client.Client.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, inOptionValues.Length);
                    client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                    int port = ((IPEndPoint)client.Client.RemoteEndPoint).Port;
                    // With leaveOpen set, closing the SslStream does not close the network stream
                    // underneath, which is why each close path also closes the client.
                    bool LeaveOpen = true;
                    if (certValidationCallback != null)
                    {
                        stream = new SslStream((System.IO.Stream)client.GetStream(), LeaveOpen, certValidationCallback);
                    }
                    else
                    {
                        stream = new SslStream((System.IO.Stream)client.GetStream(), LeaveOpen);
                    }

                    string certificateName = HMS._hostComputerIP;
                    // Falls back to an empty certificate when none is found, so
                    // AuthenticateAsServer always gets a non-null argument.
                    X509Certificate2 x509certificate2 = GetCertificate(certificateName) ?? new X509Certificate2();
                    
                    // The arguments require a client certificate, fix the protocol to TLS 1.2 and
                    // skip revocation checking. A failed handshake throws into the middle catch.
                    stream.AuthenticateAsServer(x509certificate2, true, System.Security.Authentication.SslProtocols.Tls12, false);

                    // Closes and returns without a report when the stream is not authenticated
                    // after the handshake.
                    if (stream.IsAuthenticated == false)
                    {
                        if (stream != null)
                            stream.Close();
                        if (client != null)
                            client.Close();
                        return;
                    }
                    DisplaySecurityLevel(stream);
                    DisplaySecurityServices(stream);
                    DisplayCertificateInformation(stream);
                    DisplayStreamProperties(stream);
                    // Marks whether RegisterGateway now holds the stream and client. When it stays
                    // false, they are closed here once the first message has been dealt with.
                    bool handedOff = false;
                    try
                    {
                        byte[] buffer = new byte[1000];
                        // If no data arrives within this timeout, Read throws, and the inner catch
                        // closes the connection and logs it.
                        stream.ReadTimeout = HMS.m_iIPReceiveTimeout;

                        // A result of 0 means the peer closed before sending anything, and the
                        // method skips straight to the close at the end.
                        int lengthq = stream.Read(buffer, 0, buffer.Length);
                        if (lengthq > 0)
                        {
                            // Bytes 4 to 7 form a little-endian total length. For example, 2C 01
                            // 00 00 gives 0x12C = 300. Copying starts at offset 0, so this length
                            // counts the header too.
                            int iLen = 0;
                            iLen = buffer[4];
                            iLen |= buffer[5] << 8;
                            iLen |= buffer[6] << 16;
                            iLen |= buffer[7] << 24;

                            // A zero or negative length, such as one with the top byte's high bit
                            // set, skips decoding and the connection is closed.
                            if (iLen > 0)
                            {
                                byte[] bData;
                                int iBytessofar = 0;
                                using (MemoryStream msData = new MemoryStream())
                                {
                                    // When the whole message is already in the first read, only
                                    // iLen bytes are kept; otherwise the whole read is kept and
                                    // the loop below collects the rest.
                                    if (iLen <= lengthq - 1)
                                    {
                                        iBytessofar = iLen;
                                        msData.Write(buffer, 0, iBytessofar);
                                    }
                                    else
                                    {
                                        iBytessofar = iBytessofar + lengthq;
                                        msData.Write(buffer, 0, lengthq);
                                    }
                                    // Takes at most the bytes still missing from each read. For
                                    // example, with iLen 2500 and 1000-byte reads: 1000 so far,
                                    // then 2000, then only 500 of the third read, which stops at
                                    // exactly 2500.
                                    while (iBytessofar != iLen)
                                    {
                                        lengthq = stream.Read(buffer, 0, buffer.Length);
                                        // A closed connection before the total is reached throws,
                                        // so the inner catch closes the connection and logs it.
                                        if (lengthq <= 0)
                                            throw new IOException("Connection closed before the first message was complete");
                                        int iByte = 0;
                                        if (iLen - iBytessofar >= lengthq)
                                        {
                                            iByte = lengthq;
                                        }
                                        else
                                            iByte = iLen - iBytessofar;
                                        msData.Write(buffer, 0, iByte);

                                        iBytessofar = iBytessofar + iByte;
                                    }
                                    bData = msData.ToArray();
                                }


                                    EVVETIA.Wireless.BLayer.WirelessTools.M_uDHSP uDhsp = new EVVETIA.Wireless.BLayer.WirelessTools.M_uDHSP();
                                // Decodes the whole message, header included, using the service's
                                // encryption flag and service type. It returns false rather than
                                // throwing when the message does not decode.
                                bool bDecode = ((EVVETIA.Wireless.BLayer.WirelessTools.M_DHSP)uDhsp).DeSerialize(bData, HMS.m_bEnableEncryptionMultiSegment, HMS._serviceType);
                                EVVETIA.Wireless.BLayer.WirelessTools.uDHSP m_uDhsp;
                                if (bDecode == true)
                                {
                                    // Only gateway status or identification messages lead to
                                    // registration. Any other class that decodes gets a
                                    // Message_Error reply and the connection is closed below.
                                    if ((uDhsp.GetMessageClass() == EVVETIA.Wireless.BLayer.WirelessTools.eMultiSegmentMessageClass.Gateway_Status) ||
                                        (uDhsp.GetMessageClass() == EVVETIA.Wireless.BLayer.WirelessTools.eMultiSegmentMessageClass.Gateway_Identification))
                                    {
                                        m_uDhsp = uDhsp.GetMessage();
                                        // Set before the acknowledgement is written. If the write
                                        // throws, the inner catch still closes the stream and
                                        // client.
                                        handedOff = true;
                                        // The Message_Received acknowledgement is sent before
                                        // registration is tried.
                                        EVVETIA.Wireless.BLayer.WirelessTools.M_uDHSP uDhspmsp = new EVVETIA.Wireless.BLayer.WirelessTools.M_uDHSP(EVVETIA.Wireless.BLayer.WirelessTools.eMultiSegmentMessageClass.Message_Received, HMS._serviceType);
                                        EVVETIA.Wireless.BLayer.WirelessTools.uDHSP_MessageReveived udhspAck = (EVVETIA.Wireless.BLayer.WirelessTools.uDHSP_MessageReveived)uDhspmsp.GetMessage();
                                        byte[] bAckViaGateway = uDhspmsp.Serialize();
                                        stream.Write(bAckViaGateway, 0, bAckViaGateway.Length);
                                        stream.Flush();

                                        string strMACAddressRegister = "";
                                        // Six ID bytes become lowercase hex joined by dashes. For
                                        // example, 0A 1B 2C 3D 4E 5F gives 0a-1b-2c-3d-4e-5f once
                                        // the trailing dash is removed.
                                        if (((EVVETIA.Wireless.BLayer.WirelessTools.DHSP)m_uDhsp).GatewayUniqueID.Length == 6)
                                        {
                                            for (int i = 0; i < 6; i++)
                                            {
                                                strMACAddressRegister = strMACAddressRegister + String.Format("{0:x2}-", ((EVVETIA.Wireless.BLayer.WirelessTools.DHSP)m_uDhsp).GatewayUniqueID[i]);
                                            }
                                            strMACAddressRegister = strMACAddressRegister.Remove(strMACAddressRegister.Length - 1, 1);
                                        }
                                        // Passes the live stream and client to RegisterGateway.
                                        // The last-data-in time is updated only when registration
                                        // returns true.
                                        if (HMS.eComManagerObj.RegisterGateway(m_uDhsp, stream, client) == true)
                                        {
                                            HMS.eComManagerObj.UpdateGatewayLastDataIn(m_uDhsp, "ONACCEPT");
                                        }
                                    }
                                    else
                                    {
                                        //DHSP Error message to server on Wrong Message Type
                                        EVVETIA.Wireless.BLayer.WirelessTools.M_uDHSP uDhspmsp = new EVVETIA.Wireless.BLayer.WirelessTools.M_uDHSP(EVVETIA.Wireless.BLayer.WirelessTools.eMultiSegmentMessageClass.Message_Error, HMS._serviceType);
                                        EVVETIA.Wireless.BLayer.WirelessTools.uDHSP_MessageError udhspAck = (EVVETIA.Wireless.BLayer.WirelessTools.uDHSP_MessageError)uDhspmsp.GetMessage();
                                        byte[] bAckViaGateway = uDhspmsp.Serialize();
                                        stream.Write(bAckViaGateway, 0, bAckViaGateway.Length);
                                        stream.Flush();
                                    }
                                }
                                else
                                {
                                    // A message that fails to decode gets the same Message_Error
                                    // reply as an unexpected message class, and is then closed
                                    // below.
                                    EVVETIA.Wireless.BLayer.WirelessTools.M_uDHSP uDhspmsp = new EVVETIA.Wireless.BLayer.WirelessTools.M_uDHSP(EVVETIA.Wireless.BLayer.WirelessTools.eMultiSegmentMessageClass.Message_Error, HMS._serviceType);
                                    EVVETIA.Wireless.BLayer.WirelessTools.uDHSP_MessageError udhspAck = (EVVETIA.Wireless.BLayer.WirelessTools.uDHSP_MessageError)uDhspmsp.GetMessage();
                                    byte[] bAckViaGateway = uDhspmsp.Serialize();
                                    stream.Write(bAckViaGateway, 0, bAckViaGateway.Length);
                                    stream.Flush();
                                }
                            }
                        }
                        // Reached on every path that did not register a gateway: no data,
                        // non-positive length, error reply.
                        if (!handedOff)
                        {
                            stream.Close();
                            client.Close();
                        }
                    }
                    catch(Exception exception)
                    {
                        if (stream != null)
                            stream.Close();
                        if (client != null)
                            client.Close();

                        Logging.WriteEventLog(String.Format("OnAcceptConnection DeSerialize:{0}{1}", Environment.NewLine, exception.ToString()), System.Diagnostics.EventLogEntryType.Error);
                    }
                }
                catch (Exception e)
                {
                    // The stream is closed before the client and then disposed. The failure is
                    // then passed to connectionCallback for the owner to handle.
                    if (stream != null)
                        stream.Close();
                    if (client != null)
                        client.Close();
                    if (stream != null)
                    {
                        stream.Dispose();
                        stream = null;
                    }

                    connectionCallback(this, new SecureConnectionResults(e));
                }
            }
            catch (Exception e)
            {
                Logging.WriteEventLog(String.Format("OnAcceptConnection:{0}{1}", Environment.NewLine, e.ToString()),System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// HMS's certificate: the one for certificateName in the machine's store. Mono's store gives no private
        /// key, so under Mono it is read from certs/&lt;certificateName&gt;.pfx beside the program (scripts/make-certs.sh).
        /// </summary>
        public static X509Certificate2 GetCertificate(string certificateName)
        {
            if (Type.GetType("Mono.Runtime") != null)
            {
                string sPfxPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "certs", certificateName + ".pfx");
                return File.Exists(sPfxPath) ? new X509Certificate2(sPfxPath, string.Empty) : null;
            }
            // Uses the local machine's default store. Find with validOnly true returns only
            // certificates that pass chain validation. The first match is returned, or null when
            // there are none.
            X509Store storecert = new X509Store(StoreLocation.LocalMachine);
            storecert.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection certcollection = storecert.Certificates.Find(X509FindType.FindBySubjectName, certificateName, true);
            storecert.Close();
            if(certcollection.Count>0)
                return certcollection[0];
            return null;
        }

        /// <summary>
        /// Writes the negotiated cipher, hash, key exchange and protocol to the console. The hash
        /// line is skipped on Mono.
        /// </summary>
        private static void DisplaySecurityLevel(SslStream stream)
        {
            Console.WriteLine("Cipher: {0} strength {1}", stream.CipherAlgorithm, stream.CipherStrength);
            if (Type.GetType("Mono.Runtime") == null)   // Mono's SslStream throws on the hash strength of AEAD (GCM) suites
                Console.WriteLine("Hash: {0} strength {1}", stream.HashAlgorithm, stream.HashStrength);
            Console.WriteLine("Key exchange: {0} strength {1}", stream.KeyExchangeAlgorithm, stream.KeyExchangeStrength);
            Console.WriteLine("Protocol: {0}", stream.SslProtocol);
        }
        /// <summary>
        /// Prints authentication, signing and encryption flags; all three reflect the completed
        /// handshake.
        /// </summary>
        private static void DisplaySecurityServices(SslStream stream)
        {
            Console.WriteLine("Is authenticated: {0} as server? {1}", stream.IsAuthenticated, stream.IsServer);
            Console.WriteLine("IsSigned: {0}", stream.IsSigned);
            Console.WriteLine("Is Encrypted: {0}", stream.IsEncrypted);
        }
        /// <summary>
        /// Prints read, write and timeout capability of the authenticated stream.
        /// </summary>
        private static void DisplayStreamProperties(SslStream stream)
        {
            Console.WriteLine("Can read: {0}, write {1}", stream.CanRead, stream.CanWrite);
            Console.WriteLine("Can timeout: {0}", stream.CanTimeout);
        }

        /// <summary>
        /// Prints subject and validity dates for each side's certificate, or that it is null. The
        /// remote one is the client certificate required by the handshake.
        /// </summary>
        private static void DisplayCertificateInformation(SslStream stream)
        {
            if (Type.GetType("Mono.Runtime") == null)   // not implemented by Mono's SslStream
                Console.WriteLine("Certificate revocation list checked: {0}", stream.CheckCertRevocationStatus);

            X509Certificate localCertificate = stream.LocalCertificate;
            if (stream.LocalCertificate != null)
            {
                Console.WriteLine("Local cert was issued to {0} and is valid from {1} until {2}.",
                    localCertificate.Subject,
                    localCertificate.GetEffectiveDateString(),
                    localCertificate.GetExpirationDateString());
            }
            else
            {
                Console.WriteLine("Local certificate is null.");
            }
            X509Certificate remoteCertificate = stream.RemoteCertificate;
            if (remoteCertificate != null)
            {
                Console.WriteLine("Remote cert was issued to {0} and is valid from {1} until {2}.",
                    remoteCertificate.Subject,
                    remoteCertificate.GetEffectiveDateString(),
                    remoteCertificate.GetExpirationDateString());
            }
            else
            {
                Console.WriteLine("Remote certificate is null.");
            }
        }

        /// <summary>
        /// Stops and clears the listener and clears started, so a pending accept callback returns
        /// without ending the accept. Start after this builds a new listener. Errors are logged,
        /// not thrown.
        /// </summary>
        public void Dispose()
        {
            try
            {
                int iDisposed = 0;
                if (System.Threading.Interlocked.Increment(ref iDisposed) == 1)
                {
                    if (listenerV4 != null)
                        listenerV4.Stop();
                    listenerV4 = null;
                    started = false;
                    // Stops the finalizer from calling Dispose a second time after an explicit
                    // dispose.
                    GC.SuppressFinalize(this);
                }
            }
            catch (Exception e)
            {
                Logging.WriteEventLog(String.Format("Dispose:{0}{1}", Environment.NewLine, e.ToString()), System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Built once in the constructor and passed to each BeginAcceptTcpClient, so no new
        /// delegate is made per accept.
        /// </summary>
        private AsyncCallback onAcceptConnection;
        /// <summary>
        /// Read by the accept callback on other threads to decide whether to keep accepting;
        /// StopListening and Dispose set it false.
        /// </summary>
        private bool started;
        private int listenPort;
        private TcpListener listenerV4;
        private SslProtocols sslProtocols;
        /// <summary>
        /// Never null, as the constructor checks. It is called only from the accept callback's
        /// middle catch.
        /// </summary>
        private SecureConnectionResultsCallback connectionCallback;
    }
 

}
