/*
 * Runs gateway jobs through the shared in-process HMS fixture. Each fact connects a peer Gateway
 * of one kind under a MAC address of its own and waits until ComManager lists its engine. It then
 * has the gateway send a message and looks for the JSON that HMS forwards to the server side, or
 * hands a command to ConsumerOfMessageFromServer and waits for the gateway to receive it. Polling
 * is needed because HMS registers gateways on its own threads. Facts that change the static
 * HMS._serviceType restore it in finally, because every fact in the collection shares that one
 * HMS.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using EVVETIA.Wireless.BLayer.WirelessTools;
using GatewayStandIn;
using lorraNo;
using Renrara.Wireless.Zigbee;
using Xunit;

namespace Tests.Gateways
{
    // Every gateway job of HMS (001) through its own code: HMS in-process, the gateway stand-in as its peer and a
    // TLS listener as the EPLEX Server's side.
    [Collection("HMS in-process")]
    public class GatewayJobTests
    {
        readonly HmsInProcess hms;
        /// <summary>
        /// xUnit passes in the collection fixture, so all these facts share one HMS and its ports.
        /// </summary>
        public GatewayJobTests(HmsInProcess hms) { this.hms = hms; }

        /// <summary>
        /// Only the last byte differs between facts, so engines never collide; no fact uses 0x0C,
        /// the last byte of HmsInProcess.UsbMac.
        /// </summary>
        static byte[] Mac(byte last) => new byte[] { 0x0A, 0x1B, 0x2C, 0x3D, 0x4E, last };

        /// <summary>
        /// The bytes are written in decimal with no spaces, as the forwarded JSON writes them:
        /// Mac(1) gives "GatewayUniqueID":[10,27,44,61,78,1].
        /// </summary>
        static string Json(byte[] mac) => "\"GatewayUniqueID\":[" + string.Join(",", mac) + "]";

        // HMS acknowledges the first message before it registers the gateway
        static GWYEngine Engine(byte[] mac, Func<GWYEngine, bool> until = null, int seconds = 5)
        {
            GWYEngine engine = null;
            // Polls every 100 ms until the engine exists and the condition holds, or until time
            // runs out; it then returns the last lookup, which can be null or an engine that fails
            // the condition, and the caller asserts on it.
            for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(100))
                if ((engine = HMS.eComManagerObj.FindGateway(mac)) != null && (until == null || until(engine)))
                    break;
            return engine;
        }

        Gateway Registered(GatewayKind kind, byte[] mac)
        {
            bool registered;
            Gateway gateway = hms.Connect(kind, mac, out registered);
            // registered reports whether the gateway's first message was answered within the 10 s
            // that Connect allows.
            Assert.True(registered);
            Assert.NotNull(Engine(mac));
            return gateway;
        }

        /// <summary>
        /// Sets the header fields that route the command: the MAC address picks the gateway, and
        /// the transaction id lets the test recognise the message when it arrives.
        /// </summary>
        static T Command<T>(T msg, byte[] mac, uint transaction) where T : M_DHSP
        {
            DHSP d = msg.GetMessage();
            d.GatewayUniqueID = mac;
            d.GatewayID = 1;
            d.MessageTime = DateTime.Now;
            d.TransactionID = transaction;
            return msg;
        }

        [Fact]
        public void MultiSegmentGatewayRegistersAndItsStatusReachesTheServer()
        {
            byte[] mac = Mac(1);
            using (Registered(GatewayKind.MultiSegment, mac))
            {
                // IsLegacy tells which transport and protocol HMS picked for this engine.
                Assert.False(Engine(mac).IsLegacy);
                Assert.Equal(eGWYConnectionStatus.ONLINE, Engine(mac).GWYConnectionStatus);
                // The gateway's registration status must reach the server as JSON carrying the
                // same MAC address.
                Assert.NotNull(hms.ToServer(Json(mac), "\"Message_ID\":" + (int)eMultiSegmentMessageClass.Gateway_Status));
            }
        }

        [Fact]
        public void LegacyGatewayRegistersAndItsStatusReachesTheServer()
        {
            byte[] mac = Mac(2);
            using (Registered(GatewayKind.Legacy, mac))
            {
                Assert.True(Engine(mac).IsLegacy);
                Assert.NotNull(hms.ToServer(Json(mac), "\"MiscellaneousRequest\":" +
                    (int)XDHSP_MiscellaneousRequest.eMiscellaneousRequestAttributes.ESGIP_HUB_MISC_INTERNAL_GATEWAY_ONLINE));
            }

            // the same converter gives back a stream that parses only as multi-segment as what it parsed
            bool parsed = false;
            object status = HMS.eComManagerObj.GetXDHSPMessage(
                Command(new M_uDHSP(eMultiSegmentMessageClass.Gateway_Status, HMS._serviceType), mac, 56).Serialize(), ref parsed);
            // parsed is set through ref by GetXDHSPMessage.
            Assert.True(parsed);
            Assert.IsType<uDHSP_GatewayRouterStatus>(status);
        }

        [Fact]
        public void MessagesFromEitherGatewayAreAcknowledgedAndForwardedAsJson()
        {
            byte[] multiMac = Mac(3), legacyMac = Mac(4);
            using (Gateway multi = Registered(GatewayKind.MultiSegment, multiMac))
            using (Gateway legacy = Registered(GatewayKind.Legacy, legacyMac))
            {
                Assert.True(multi.Send(new MessageFactory(GatewayKind.MultiSegment, multiMac).Build("lockstatus")));
                // 87 is the battery level in the "lockstatus" message that MessageFactory builds,
                // so it proves that this message was the one forwarded.
                Assert.NotNull(hms.ToServer(Json(multiMac), "\"BatteryLevel\":87"));
                Assert.True(legacy.Send(new MessageFactory(GatewayKind.Legacy, legacyMac).Build("audit")));
                Assert.NotNull(hms.ToServer(Json(legacyMac), "\"Message_ID\":" + (int)eLegacyMessageClass.LockAudit));
            }
        }

        [Fact]
        public void CommandsReachTheGatewaysOverTheirOwnTransport()
        {
            byte[] multiMac = Mac(5), legacyMac = Mac(6);
            using (Gateway multi = Registered(GatewayKind.MultiSegment, multiMac))
            using (Gateway legacy = Registered(GatewayKind.Legacy, legacyMac))
            {
                M_DHSP received;
                HMS.eComManagerObj.ConsumerOfMessageFromServer(Command(new M_uDHSP(eMultiSegmentMessageClass.Gateway_Control, eWirelessTechnology.EPlex), multiMac, 51));
                // TryTake waits up to 15 s for the gateway to receive something.
                Assert.True(multi.Received.TryTake(out received, 15000));
                Assert.Equal(51u, received.GetMessage().TransactionID);
                // the gateway's Message_Received, the delivery status, goes on to the server
                Assert.NotNull(hms.ToServer(Json(multiMac), "\"Message_ID\":" + (int)eMultiSegmentMessageClass.Message_Received));

                HMS.eComManagerObj.ConsumerOfMessageFromServer(Command(new M_XDHSP(eLegacyMessageClass.LockControl), legacyMac, 52));
                Assert.True(legacy.Received.TryTake(out received, 15000));
                Assert.Equal(52u, received.GetMessage().TransactionID);
            }
        }

        [Fact]
        public void UsbGatewayIsCommissionedItsAuditReachesTheServerAndCommandsReachIt()
        {
            byte[] mac = HmsInProcess.UsbMac;
            // CUSBInterface asked the stand-in, its USB device, to identify itself and registered it by its answer
            Assert.True(hms.Usb.Identified.Wait(15000));
            // The USB gateway has no network address, so its engine holds the static
            // IPAddress.None instance itself; ?. turns a missing engine into null, which fails the
            // check.
            Assert.Same(IPAddress.None, Engine(mac)?.GWYIP);
            Assert.True(hms.Usb.Send(new MessageFactory(GatewayKind.Usb, mac).Build("audit")));
            Assert.NotNull(hms.ToServer(Json(mac), "\"Message_ID\":" + (int)eLegacyMessageClass.LockAudit));

            M_DHSP received;
            HMS.eComManagerObj.ConsumerOfMessageFromServer(Command(new M_XDHSP(eLegacyMessageClass.LockControl), mac, 55));
            // SendMessageToUSBGateway waits for the lock that ReceiveGatewayThread takes again at once: seconds, more under load
            while (hms.Usb.Received.TryTake(out received, 60000) && received.GetMessage().TransactionID != 55) { }
            Assert.Equal(55u, received?.GetMessage().TransactionID);
        }

        [Fact]
        public void LockMessagesTravelWrappedInOtaMessages()
        {
            byte[] mac = Mac(7);
            eWirelessTechnology before = HMS._serviceType;
            HMS._serviceType = eWirelessTechnology.ZIGBEE_WIRELESS_TECHNOLOGY;   // ServiceType 2
            try
            {
                using (Gateway gateway = Registered(GatewayKind.MultiSegment, mac))
                {
                    M_DHSP received;
                    HMS.eComManagerObj.ConsumerOfMessageFromServer(Command(new M_uDHSP(eMultiSegmentMessageClass.Lock_Configuration, eWirelessTechnology.EPlex), mac, 53));
                    Assert.True(gateway.Received.TryTake(out received, 15000));
                    // LastOtaCluster shows that the lock command reached the gateway inside an OTA
                    // message on the DoorLockSecureConfig cluster.
                    Assert.Equal(ClusterID.DoorLockSecureConfig, gateway.LastOtaCluster);

                    Assert.True(gateway.Send(new MessageFactory(GatewayKind.MultiSegment, mac).Build("ota")));
                    // The gateway's OTA message must come out as a Lock_Identification that also
                    // holds "L1".
                    Assert.NotNull(hms.ToServer(Json(mac), "\"Message_ID\":" + (int)eMultiSegmentMessageClass.Lock_Identification, "\"L1\""));
                }
            }
            finally
            {
                HMS._serviceType = before;
            }
        }

        [Fact]
        public void GatewaysThatGoAwayAreSeenOffline()
        {
            byte[] multiMac = Mac(8), legacyMac = Mac(9);
            // Disposing right after registration drops the connection at once.
            Registered(GatewayKind.MultiSegment, multiMac).Dispose();
            Registered(GatewayKind.Legacy, legacyMac).Dispose();
            // HMS waits 20 s for the gateway to come back before it calls it offline
            Assert.Equal(eGWYConnectionStatus.OFFLINE, Engine(multiMac, e => e.GWYConnectionStatus == eGWYConnectionStatus.OFFLINE, 30).GWYConnectionStatus);
            // Five seconds are enough here, because the legacy gateway was closed at almost the
            // same moment and has already waited through the first call.
            Assert.Equal(eGWYConnectionStatus.OFFLINE, Engine(legacyMac, e => e.GWYConnectionStatus == eGWYConnectionStatus.OFFLINE, 5).GWYConnectionStatus);
            Assert.NotNull(hms.ToServer(Json(legacyMac), "\"MiscellaneousRequest\":" +
                (int)XDHSP_MiscellaneousRequest.eMiscellaneousRequestAttributes.ESGIP_HUB_MISC_INTERNAL_GATEWAY_OFFLINE));
        }

        [Fact]
        public void FirstMessageOtherThanStatusOrIdentificationIsRefused()
        {
            byte[] mac = Mac(10);
            bool registered;
            // The first message is a lock status rather than a registration, so HMS gives no
            // answer.
            using (hms.Connect(GatewayKind.MultiSegment, mac, out registered, f => f.Build("lockstatus")))
            {
                Assert.False(registered);
                // Gives HMS time to finish handling the message before the engine's absence is
                // checked.
                Thread.Sleep(500);
                Assert.Null(HMS.eComManagerObj.FindGateway(mac));
            }
        }

        [Fact]
        public void CommandForAGatewayNotConnectedIsNotQueued()
        {
            byte[] mac = Mac(11);
            HMS.eComManagerObj.ConsumerOfMessageFromServer(Command(new M_uDHSP(eMultiSegmentMessageClass.Gateway_Control, eWirelessTechnology.EPlex), mac, 54));
            // "0A1B2C3D4E0B" is Mac(11) in hex; no pool worker may exist for it.
            Assert.DoesNotContain(CThreadPoolManager.ThreadPoolList, w => w.m_NodeUniqueID == "0A1B2C3D4E0B");
        }

        [Fact]
        public void WrappedLockMessageOlderThanTheExpiryWindowIsNotSent()
        {
            byte[] mac = Mac(13);
            eWirelessTechnology before = HMS._serviceType;
            HMS._serviceType = eWirelessTechnology.ZIGBEE_WIRELESS_TECHNOLOGY;
            try
            {
                using (Gateway gateway = Registered(GatewayKind.MultiSegment, mac))
                {
                    M_uDHSP command = Command(new M_uDHSP(eMultiSegmentMessageClass.Lock_Configuration, eWirelessTechnology.EPlex), mac, 57);
                    // The message time lies 60 s beyond the expiry window: with an
                    // m_RetryExpirySeconds of 300 it is 360 s old.
                    command.GetMessage().MessageTime = DateTime.Now.AddSeconds(-(HMS.m_RetryExpirySeconds + 60.0));
                    HMS.eComManagerObj.ConsumerOfMessageFromServer(command);
                    M_DHSP received;
                    // Nothing received within 5 s counts as not sent.
                    Assert.False(gateway.Received.TryTake(out received, 5000));
                }
            }
            finally
            {
                HMS._serviceType = before;
            }
        }

        [Fact]
        public void LegacyConnectionNotOpenedWithEnqIsClosed()
        {
            using (TcpClient client = new TcpClient("127.0.0.1", HmsInProcess.LegacyPort))
            {
                NetworkStream stream = client.GetStream();
                stream.ReadTimeout = 10000;
                // The first byte is not ENQ.
                stream.WriteByte(0x06);
                // Read returns 0 only when HMS closes the connection; if HMS keeps it open, the 10
                // s ReadTimeout makes Read throw and the test fails.
                Assert.Equal(0, stream.Read(new byte[1], 0, 1));
            }
        }
    }
}
