// Stand-in for a lock gateway (a device these machines lack): it plays a multi-segment gateway (TLS, uDHSP), a
// legacy gateway (plain TCP, ENQ/ACK, XDHSP) or a USB gateway (XDHSP with ENQ/ACK in HID reports, served to
// UsbLibrary's stand-in device over TCP) against HMS (001) with the project's own 008 message classes,
// as 001's SecureTcpServer, TcpServer, CSSLStreamIF and CUSBInterface expect them. It registers, sends messages,
// prints every message it receives and answers it.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using EVVETIA.Wireless.BLayer.WirelessTools;

namespace GatewayStandIn
{
    public enum GatewayKind { MultiSegment, Legacy, Usb }

    public class Gateway : IDisposable
    {
        public const byte ENQ = 5, ACK = 6;
        // legacy 4-byte confirmation of a message: FE F0 30 00 (ACK) or FE F0 30 01 (NAK), as TcpServer and
        // ReadCallbackLegacy send it and StreamMessageToGatewayLegacy waits for it
        static readonly byte[] LegacyConfirmFromGateway = { 0xFE, 0xF0, 0x30, 0x00 };
        // USB: the confirmation both ways is F0 FE 30 00/01 (CUSBInterface.ReceiveMessageFromUSBGateway, SendMessageToUSBGateway)
        static readonly byte[] UsbConfirm = { 0xF0, 0xFE, 0x30, 0x00 };

        public GatewayKind Kind { get; }
        public byte[] Mac { get; }
        public TextWriter Log { get; set; } = Console.Out;
        public eWirelessTechnology Technology { get; set; } = eWirelessTechnology.EPlex;
        /// <summary>Client certificate for TLS (HMS asks for one).</summary>
        public X509Certificate2 ClientCertificate { get; set; }

        /// <summary>Every message HMS sent us, in order, as decoded.</summary>
        public BlockingCollection<M_DHSP> Received { get; } = new BlockingCollection<M_DHSP>();

        TcpClient client;
        Stream stream;
        Thread reader;
        readonly object writeLock = new object(), sendLock = new object();
        // answers HMS gives to what we send (ACK byte, 4-byte confirmation, uDHSP MessageReceived/MessageError)
        readonly BlockingCollection<object> replies = new BlockingCollection<object>();
        volatile bool closing;

        public Gateway(GatewayKind kind, byte[] mac)
        {
            Kind = kind;
            Mac = mac;
        }

        public bool Connected => client != null && client.Connected && !closing;

        /// <summary>Connects to HMS and sends the first message; true when HMS acknowledges it (registered).</summary>
        public bool Connect(string host, int port, M_DHSP first, int timeoutMs = 10000)
        {
            if (Kind == GatewayKind.Usb)
            {
                Listen(host, port, first);
                return Identified.Wait(timeoutMs);
            }
            client = new TcpClient(host, port);
            stream = client.GetStream();
            if (Kind == GatewayKind.MultiSegment)
            {
                var ssl = new SslStream(stream, false, (s, cert, chain, errors) =>
                {
                    Log.WriteLine("HMS certificate: {0} ({1})", cert?.Subject, errors);
                    return cert != null;
                });
                var certs = new X509CertificateCollection();
                if (ClientCertificate != null)
                    certs.Add(ClientCertificate);
                ssl.AuthenticateAsClient(host, certs, System.Security.Authentication.SslProtocols.Tls12, false);
                Log.WriteLine("TLS up: {0} {1}", ssl.SslProtocol, ssl.CipherAlgorithm);
                stream = ssl;
            }
            reader = new Thread(ReadLoop) { IsBackground = true, Name = "gateway reader" };
            reader.Start();
            return Send(first, timeoutMs);
        }

        /// <summary>
        /// USB: waits on host:port for HMS to open the device (UsbLibrary's stand-in device, USB_GATEWAY_STANDIN=host:port),
        /// takes that one connection and answers each identify request of HMS with identification.
        /// </summary>
        public void Listen(string host, int port, M_DHSP identification)
        {
            this.identification = identification;
            var listener = new TcpListener(IPAddress.Parse(host), port);
            listener.Start();
            reader = new Thread(() =>
            {
                client = listener.AcceptTcpClient();
                listener.Stop();
                stream = client.GetStream();
                ReadLoop();
            }) { IsBackground = true, Name = "gateway reader" };
            reader.Start();
        }

        /// <summary>USB: set when HMS has confirmed our identification (it registers the gateway by it).</summary>
        public ManualResetEventSlim Identified { get; } = new ManualResetEventSlim();

        M_DHSP identification;
        DateTime lastHeard;

        /// <summary>Sends one message as the gateway would and waits for HMS's answer; true on acknowledgement.</summary>
        public bool Send(M_DHSP msg, int timeoutMs = 10000)
        {
            lock (sendLock)   // one exchange at a time (USB: identify requests are answered from another thread)
                return Exchange(msg, timeoutMs);
        }

        bool Exchange(M_DHSP msg, int timeoutMs)
        {
            // USB: HMS takes our ENQ for the answer to its own when both send at once; wait until it has been quiet
            while (Kind == GatewayKind.Usb && DateTime.Now - lastHeard < TimeSpan.FromSeconds(1))
                Thread.Sleep(100);
            Log.WriteLine("-> {0}", Describe(msg));
            object reply;
            while (replies.TryTake(out reply)) { }   // HMS also answers our answers (a Message_Received to its command)
            if (Kind != GatewayKind.MultiSegment)
            {
                Write(new[] { ENQ });
                if (!replies.TryTake(out reply, timeoutMs) || !(reply is byte b && b == ACK))
                {
                    Log.WriteLine("   no ACK to ENQ");
                    return false;
                }
                Write(((M_XDHSP)msg).Serialize(false));
                if (!replies.TryTake(out reply, timeoutMs) || !(reply is byte[] conf))
                {
                    Log.WriteLine("   no confirmation");
                    return false;
                }
                Log.WriteLine("   <- confirmation {0}", BitConverter.ToString(conf));
                return conf[3] == 0;
            }
            Write(((M_uDHSP)msg).Serialize());
            if (!replies.TryTake(out reply, timeoutMs))
            {
                Log.WriteLine("   no answer");
                return false;
            }
            var answer = (M_uDHSP)reply;
            Log.WriteLine("   <- {0}", answer.GetMessageClass());
            return answer.GetMessageClass() == eMultiSegmentMessageClass.Message_Received;
        }

        void Write(byte[] bytes)
        {
            lock (writeLock)
            {
                if (Kind == GatewayKind.Usb)   // input reports of 32 bytes, the last one padded with zeros
                    Array.Resize(ref bytes, (bytes.Length + 31) / 32 * 32);
                stream.Write(bytes, 0, bytes.Length);
                stream.Flush();
            }
        }

        void ReadLoop()
        {
            try
            {
                while (!closing)
                {
                    if (Kind == GatewayKind.Legacy)
                        ReadLegacy();
                    else if (Kind == GatewayKind.Usb)
                        ReadUsb();
                    else
                        ReadMultiSegment();
                }
            }
            catch (Exception ex)
            {
                if (!closing)
                    Log.WriteLine("connection ended: {0}", ex.Message);
            }
            finally
            {
                closing = true;
                replies.CompleteAdding();
                Received.CompleteAdding();
            }
        }

        // uDHSP: the total length is the little-endian uint32 at offset 4 of the header (as SecureTcpServer reads it)
        void ReadMultiSegment()
        {
            byte[] head = ReadExactly(8);
            int total = BitConverter.ToInt32(head, 4);
            byte[] msg = new byte[total];
            Array.Copy(head, msg, 8);
            ReadExactly(msg, 8, total - 8);

            var parsed = new M_uDHSP();
            bool ok = parsed.DeSerialize(msg, Technology);
            var cls = ok ? parsed.GetMessageClass() : eMultiSegmentMessageClass.UNDEFINDED;
            if (ok && (cls == eMultiSegmentMessageClass.Lock_Identification || cls == eMultiSegmentMessageClass.Lock_Status ||
                       cls == eMultiSegmentMessageClass.Lock_Configuration))
                ok = ReadOta(msg, ref parsed);
            if (cls == eMultiSegmentMessageClass.Message_Received || cls == eMultiSegmentMessageClass.Message_Error)
            {
                replies.Add(parsed);
                return;
            }
            Log.WriteLine("<- {0}", ok ? Describe(parsed) : "undecodable message of " + total + " bytes");
            var answer = new M_uDHSP(ok ? eMultiSegmentMessageClass.Message_Received : eMultiSegmentMessageClass.Message_Error, Technology);
            answer.GetMessage().GatewayUniqueID = (byte[])Mac.Clone();   // HMS forwards the answer to the server
            if (ok)
                answer.GetMessage().MessageSequence = parsed.GetMessage().MessageSequence;
            Write(answer.Serialize());
            if (ok)
                Received.Add(parsed);
        }

        // HMS sends a lock-cluster message as an OTA message (a ZigBee frame for the lock) under the lock class's
        // header (CSSLStreamIF.StreamMessageToGatewayMultiSegment): read the body as an OTA message, as a gateway
        // does before it forwards the frame, and show what the frame holds
        bool ReadOta(byte[] msg, ref M_uDHSP parsed)
        {
            byte[] asOta = (byte[])msg.Clone();
            BitConverter.GetBytes((uint)eMultiSegmentMessageClass.OTA_Message).CopyTo(asOta, 0);   // header offset 0: class
            var ota = new M_uDHSP();
            if (!ota.DeSerialize(asOta, Technology) || ((uDHSP_OTAMessage)ota.GetMessage()).ZigBeeMessage == null)
                return true;   // a plain lock-class message
            byte[] zb = ((uDHSP_OTAMessage)ota.GetMessage()).ZigBeeMessage;
            var frame = Renrara.Wireless.Zigbee.ZigbeeFrame.CreateNew(0, Renrara.Wireless.Zigbee.ClusterID.Reserved_For_OTA_Firmware_Update);
            frame.OTAMsg = zb;
            frame.Payload.Message = new byte[zb.Length];
            int n = frame.GetPayload();
            Log.WriteLine("<- OTA for node 0x{0:X4}: ZigBee frame of {1} bytes, cluster {2}, {3} bytes of attributes",
                ota.GetMessage().NodeID, zb.Length, frame.Cluster, n);
            LastOtaCluster = frame.Cluster;
            parsed = ota;
            return true;
        }

        /// <summary>The cluster of the last ZigBee frame HMS sent inside an OTA message.</summary>
        public Renrara.Wireless.Zigbee.ClusterID? LastOtaCluster { get; private set; }

        // XDHSP over TCP: single bytes ENQ/ACK, 4-byte confirmations, or a message whose total length is the
        // little-endian uint32 at offset 24 of its 32-byte header
        void ReadLegacy()
        {
            byte first = ReadExactly(1)[0];
            if (first == ACK)
            {
                replies.Add(first);
                return;
            }
            if (first == ENQ)
            {
                Write(new[] { ACK });
                ReceiveLegacyMessage(ReadExactly(1)[0]);
                return;
            }
            if (first == 0xFE)
            {
                byte[] conf = new byte[4];
                conf[0] = first;
                ReadExactly(conf, 1, 3);
                replies.Add(conf);
                return;
            }
            Log.WriteLine("<- stray byte {0:X2}", first);
        }

        void ReceiveLegacyMessage(byte first)
        {
            byte[] head = new byte[28];
            head[0] = first;
            ReadExactly(head, 1, 27);
            int total = BitConverter.ToInt32(head, 24);
            byte[] msg = new byte[total];
            Array.Copy(head, msg, 28);
            ReadExactly(msg, 28, total - 28);
            TakeLegacyMessage(msg);
        }

        // USB: HMS writes output reports of 34 bytes (SendUSB: report id, 32 data bytes, a zero); ENQ, ACK and the
        // confirmation each take one report, a message as many as its length (header offset 24) asks
        void ReadUsb()
        {
            byte[] report = ReadReport();
            if (report[1] == ACK)
                replies.Add(ACK);
            else if (report[1] == UsbConfirm[0])
                replies.Add(new[] { report[1], report[2], report[3], report[4] });
            else if (report[1] != ENQ)
                Log.WriteLine("<- stray report {0}", BitConverter.ToString(report));
            else
            {
                Write(new[] { ACK });
                report = ReadReport();
                byte[] msg = new byte[BitConverter.ToInt32(report, 25)];
                for (int at = 0; ; report = ReadReport())
                {
                    Array.Copy(report, 1, msg, at, Math.Min(32, msg.Length - at));
                    if ((at += 32) >= msg.Length)
                        break;
                }
                TakeLegacyMessage(msg);
            }
        }

        byte[] ReadReport()
        {
            byte[] report = ReadExactly(34);
            lastHeard = DateTime.Now;
            return report;
        }

        void TakeLegacyMessage(byte[] msg)
        {
            var parsed = new M_XDHSP();
            bool ok = parsed.DeSerialize(msg, HmsLegacyEncryption, Technology);
            // USB: until the gateway has identified itself HMS sends the bare 32-byte header of its message
            bool headerOnly = msg.Length == 32;
            var cls = (eLegacyMessageClass)BitConverter.ToUInt16(msg, 0);
            Log.WriteLine("<- {0}", ok ? Describe(parsed) : headerOnly ? cls + " (header only)" : "undecodable message of " + msg.Length + " bytes");
            var conf = (byte[])(Kind == GatewayKind.Usb ? UsbConfirm : LegacyConfirmFromGateway).Clone();
            conf[3] = (byte)(ok || headerOnly ? 0 : 1);
            Write(conf);
            if (ok)
                Received.Add(parsed);
            if (Kind == GatewayKind.Usb && cls == eLegacyMessageClass.StatusRequest && (headerOnly ||
                ((XDHSP_StatusRequest)parsed.GetMessage()).SelectedRequest == XDHSP_StatusRequest.eStatusRequestAttributes.ESGIP_REQUEST_IDENTIFY))
                ThreadPool.QueueUserWorkItem(_ => { if (Send(identification)) Identified.Set(); });
        }

        /// <summary>HMS encrypts legacy messages (HMS.m_bEnableEncryptionLegacy); the stand-in does the same.</summary>
        public bool HmsLegacyEncryption { get; set; } = true;

        byte[] ReadExactly(int n)
        {
            byte[] b = new byte[n];
            ReadExactly(b, 0, n);
            return b;
        }

        void ReadExactly(byte[] b, int offset, int n)
        {
            while (n > 0)
            {
                int got = stream.Read(b, offset, n);
                if (got <= 0)
                    throw new EndOfStreamException("HMS closed the connection");
                offset += got;
                n -= got;
            }
        }

        public static string Describe(M_DHSP msg)
        {
            string json;
            try { json = msg.SerializeToJson(); }
            catch (Exception ex) { json = "(no JSON: " + ex.Message + ")"; }
            var cls = msg is M_uDHSP u ? u.GetMessageClass().ToString() : ((M_XDHSP)msg).GetMessageClass().ToString();
            return cls + " " + json;
        }

        public void Dispose()
        {
            closing = true;
            try { stream?.Close(); } catch (Exception) { }
            try { client?.Close(); } catch (Exception) { }
        }
    }
}
