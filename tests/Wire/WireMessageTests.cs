/*
 * Round-trips gateway messages through their wire and JSON forms. M_uDHSP carries multi-segment
 * messages and M_XDHSP legacy ones, and each wraps a class-specific body reached through
 * GetMessage. Most tests fill a body, serialize the wrapper, deserialize the bytes into a blank
 * wrapper and compare fields. Others damage or shorten a valid buffer and expect DeSerialize to
 * return false rather than throw. GatewayStatus builds the sample message several tests share, and
 * RoundTrip does the serialize and deserialize step for the command classes.
 */
using System;
using EVVETIA.Wireless.BLayer.WirelessTools;
using Xunit;

namespace Tests.Wire
{
    public class WireMessageTests
    {
        /// <summary>
        /// Compared after each round trip; every message gets a clone, so no message shares this
        /// array.
        /// </summary>
        static readonly byte[] Mac = { 0x00, 0x1A, 0x2B, 0x3C, 0x4D, 0x5E };
        static readonly DateTime Time = new DateTime(2024, 5, 6, 7, 8, 9);

        /// <summary>
        /// The constructor creates the body for the given class, so GetMessage returns it ready to
        /// cast and fill in place, with one controller entry added to its list.
        /// </summary>
        static M_uDHSP GatewayStatus()
        {
            M_uDHSP msg = new M_uDHSP(eMultiSegmentMessageClass.Gateway_Status, eWirelessTechnology.EPlex);
            uDHSP_GatewayRouterStatus st = (uDHSP_GatewayRouterStatus)msg.GetMessage();
            st.GatewayID = 7; st.NodeID = 0x1234; st.TransactionID = 0xA1B2C3D4; st.Priority = 3;
            st.GatewayUniqueID = (byte[])Mac.Clone(); st.MessageTime = Time; st.MessageSequence = 99;
            st.AddToList(new uDHSP_GatewayRouterStatus.ControllerStatusInfo
            {
                m_ControllerType = 0x0B, m_ZigBeeNodeID = 0x0102, m_UpTime = 3600, m_LockCount = 5,
                m_ZigBeeChannel = 15, m_ZigBeePANID = 0xBEEF, m_ZigBeeXPANID = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, m_PermitJoinOn = true
            });
            return msg;
        }

        [Fact]
        public void MultiSegmentMessageSurvivesTheWire()
        {
            byte[] bytes = GatewayStatus().Serialize();

            M_uDHSP rx = new M_uDHSP();
            // Deserialized through the M_DHSP base type, with the bool argument false as for a
            // plain multi-segment buffer.
            Assert.True(((M_DHSP)rx).DeSerialize(bytes, false, eWirelessTechnology.EPlex));
            uDHSP_GatewayRouterStatus st = Assert.IsType<uDHSP_GatewayRouterStatus>(rx.GetMessage());
            Assert.Equal(eMultiSegmentMessageClass.Gateway_Status, st.MessageClass);
            // Casts such as (ushort)7 make each boxed expected value the same type as its
            // property, because a boxed int never equals a boxed ushort.
            Assert.Equal(new object[] { (ushort)7, (ushort)0x1234, 0xA1B2C3D4, (byte)3, 99u, Time },
                         new object[] { st.GatewayID, st.NodeID, st.TransactionID, st.Priority, st.MessageSequence, st.MessageTime });
            Assert.Equal(Mac, st.GatewayUniqueID);
            var ci = Assert.Single(st.GetControllerList());
            Assert.Equal(0x0B, ci.m_ControllerType);
            Assert.Equal(0xBEEF, ci.m_ZigBeePANID);
            Assert.Equal(3600u, ci.m_UpTime);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, ci.m_ZigBeeXPANID);
            Assert.True(ci.m_PermitJoinOn);
        }

        [Fact]
        public void LegacyMultiItemMessageSurvivesTheWire()
        {
            M_XDHSP msg = new M_XDHSP(eLegacyMessageClass.LockStatus);
            XDHSP_LockStatus ls = (XDHSP_LockStatus)msg.GetMessage();
            ls.GatewayID = 3; ls.TransactionID = 42; ls.GatewayUniqueID = (byte[])Mac.Clone(); ls.MessageTTL = 0xFF;
            // The first entry uses values wider than a byte (300 and 70000), and the second has a
            // two-byte lock model, so field widths and variable lengths are both checked.
            ls.AddToList(new XDHSP_LockStatus.ControllerInfo { m_DeviceID = 11, m_BatteryLevel = 300, m_Odometer = 70000, m_LockModel = new byte[] { 0x41 } });
            ls.AddToList(new XDHSP_LockStatus.ControllerInfo { m_DeviceID = 12, m_LockState = 0x12, m_LockModel = new byte[] { 0x42, 0x43 } });
            byte[] bytes = msg.Serialize(true);
            // The buffer's own length sits as a UInt32 at byte offset 24, read here in machine
            // byte order.
            Assert.Equal((uint)bytes.Length, BitConverter.ToUInt32(bytes, 24));

            M_XDHSP rx = new M_XDHSP();
            // Deserialized with true, matching the flag Serialize was given.
            Assert.True(rx.DeSerialize(bytes, true, eWirelessTechnology.EPlex));
            XDHSP_LockStatus got = Assert.IsType<XDHSP_LockStatus>(rx.GetMessage());
            Assert.Equal(eLegacyMessageClass.LockStatus, got.MessageClass);
            // MessageTTL was set to 0xFF and is read back as a ushort.
            Assert.Equal(new object[] { (ushort)3, 42u, (ushort)0xFF }, new object[] { got.GatewayID, got.TransactionID, got.MessageTTL });
            Assert.Equal(Mac, got.GatewayUniqueID);
            var list = got.GetControllerList();
            Assert.Equal(2, list.Count);
            Assert.Equal(new object[] { (ushort)11, (ushort)300, 70000u }, new object[] { list[0].m_DeviceID, list[0].m_BatteryLevel, list[0].m_Odometer });
            Assert.Equal(new object[] { (ushort)12, (ushort)0x12 }, new object[] { list[1].m_DeviceID, list[1].m_LockState });
            Assert.Equal(new byte[] { 0x42, 0x43 }, list[1].m_LockModel);
        }

        [Fact]
        public void JsonMessageKeepsClassAndHeaderThroughSetMessage()
        {
            // as HMS forwards a gateway's message: wire bytes in, JSON out to the server
            M_uDHSP hms = new M_uDHSP();
            // The two-argument DeSerialize takes the wire bytes as they arrive from a gateway.
            Assert.True(hms.DeSerialize(GatewayStatus().Serialize(), eWirelessTechnology.EPlex));
            string json = hms.SerializeToJson();

            // JsonDeserialization rebuilds the body from the JSON text alone.
            uDHSP_GatewayRouterStatus fromJson = uDHSP_GatewayRouterStatus.JsonDeserialization(json);
            M_uDHSP server = new M_uDHSP(eMultiSegmentMessageClass.Gateway_Status, eWirelessTechnology.EPlex);
            server.SetMessage(fromJson);
            // SetMessage stores the given object itself, not a copy.
            Assert.Same(fromJson, server.GetMessage());
            Assert.Equal(new object[] { (ushort)7, 0xA1B2C3D4, Time }, new object[] { fromJson.GatewayID, fromJson.TransactionID, fromJson.MessageTime });
            Assert.Equal(Mac, fromJson.GatewayUniqueID);
            // ZigBeePANID on the body reads 0xBEEF, the value that was set only on the controller
            // entry.
            Assert.Equal(0xBEEF, fromJson.ZigBeePANID);

            M_XDHSP legacy = new M_XDHSP(eLegacyMessageClass.LockStatus);
            ((XDHSP)legacy.GetMessage()).GatewayID = 9;
            string legacyJson = legacy.SerializeToJson();
            // Legacy JSON carries an IsLegacy flag set to true.
            Assert.Contains("\"IsLegacy\":true", legacyJson);
            XDHSP_LockStatus lsJson = XDHSP_LockStatus.JsonDeserialization(legacyJson);
            M_XDHSP legacyServer = new M_XDHSP(eLegacyMessageClass.LockStatus);
            legacyServer.SetMessage(lsJson);
            Assert.Same(lsJson, legacyServer.GetMessage());
            Assert.Equal(9, lsJson.GatewayID);
        }

        [Fact]
        public void DamagedOrTruncatedBufferIsRejected()
        {
            byte[] good = GatewayStatus().Serialize();

            // Drops the last four bytes of a valid buffer.
            byte[] truncated = new byte[good.Length - 4];
            Array.Copy(good, truncated, truncated.Length);
            byte[] badType = (byte[])good.Clone();
            badType[uDHSP.HEADER_LENGTH + 2] = 0x0A;            // first record: a type with no defined length (DATA24)
            byte[] noEnd = (byte[])good.Clone();
            noEnd[good.Length - 3] = 0;                          // EOS record damaged

            // An all-zero 10-byte buffer joins the three damaged ones, and each must make
            // DeSerialize return false.
            foreach (byte[] bad in new[] { truncated, badType, noEnd, new byte[10] })
                Assert.False(new M_uDHSP().DeSerialize(bad, eWirelessTechnology.EPlex));

            byte[] legacy = new M_XDHSP(eLegacyMessageClass.LockStatus).Serialize(false);
            // M_XDHSP has to reject a multi-segment buffer, and a legacy buffer one byte short.
            Assert.False(new M_XDHSP().DeSerialize(good, false, eWirelessTechnology.EPlex));     // a multi-segment buffer
            Assert.False(new M_XDHSP().DeSerialize(Truncate(legacy), false, eWirelessTechnology.EPlex));
        }

        [Fact]
        public void MessageReceivedIsTheSixtyFourByteCollisionMessage()
        {
            // An acknowledgment of class Message_Received serializes to exactly 64 bytes.
            M_uDHSP ack = new M_uDHSP(eMultiSegmentMessageClass.Message_Received, eWirelessTechnology.EPlex);
            ack.GetMessage().MessageSequence = 5;
            byte[] bytes = ack.Serialize();
            Assert.Equal(64, bytes.Length);

            // A larger, zero-filled buffer like a receive buffer; deserializing still succeeds
            // because the header's total length of 64 bounds the message.
            byte[] readBuffer = new byte[8192];
            bytes.CopyTo(readBuffer, 0);
            uDHSP.MESSAGE_CLASS_HEADER hdr = new uDHSP.MESSAGE_CLASS_HEADER();
            // MapHeaderInMessage reads the header fields from the start of the buffer into hdr.
            uDHSP.MapHeaderInMessage(readBuffer, ref hdr);
            Assert.Equal(new object[] { 64u, 5u }, new object[] { hdr.uiTotalMsgLen, hdr.uiMessageSequence });
            M_uDHSP rx = new M_uDHSP();
            Assert.True(rx.DeSerialize(readBuffer, eWirelessTechnology.EPlex));
            Assert.Equal(eMultiSegmentMessageClass.Message_Received, rx.GetMessageClass());
        }

        /// <summary>
        /// Returns a copy without the last byte.
        /// </summary>
        static byte[] Truncate(byte[] b)
        {
            byte[] t = new byte[b.Length - 1];
            Array.Copy(b, t, t.Length);
            return t;
        }

        /// <summary>
        /// Serializes msg, deserializes the bytes into a fresh wrapper and asserts that the body
        /// has type T.
        /// </summary>
        static T RoundTrip<T>(M_uDHSP msg) where T : uDHSP
        {
            M_uDHSP rx = new M_uDHSP();
            Assert.True(rx.DeSerialize(msg.Serialize(), eWirelessTechnology.EPlex));
            return Assert.IsType<T>(rx.GetMessage());
        }

        // commands HMS sends to a gateway, set as MultiSegmentCommand sets them, keep their values on the wire
        [Fact]
        public void CommandsKeepTheirValuesOnTheWire()
        {
            M_uDHSP lc = new M_uDHSP(eMultiSegmentMessageClass.Lock_Control, eWirelessTechnology.EPlex);
            ((uDHSP_LockControl)lc.GetMessage()).RemoteCommand(uDHSP_LockControl.eRemoteLockCommand.ESGIP_REMOTE_UNLOCK);
            // RemoteCommand sets the command that SelectedRemoteCommand reads back after the round
            // trip.
            Assert.Equal(uDHSP_LockControl.eRemoteLockCommand.ESGIP_REMOTE_UNLOCK, RoundTrip<uDHSP_LockControl>(lc).SelectedRemoteCommand);

            M_uDHSP gc = new M_uDHSP(eMultiSegmentMessageClass.Gateway_Control, eWirelessTechnology.EPlex);
            ((uDHSP_GatewayControl)gc.GetMessage()).SelectedCommand = uDHSP_GatewayControl.eCommandTypeMasks.Reset_To_Factory;
            Assert.Equal(uDHSP_GatewayControl.eCommandTypeMasks.Reset_To_Factory, RoundTrip<uDHSP_GatewayControl>(gc).SelectedCommand);

            M_uDHSP zc = new M_uDHSP(eMultiSegmentMessageClass.ZigBee_Network_Control, eWirelessTechnology.EPlex);
            uDHSP_ZigBeeNetworkControl z = (uDHSP_ZigBeeNetworkControl)zc.GetMessage();
            z.ZigBeeNetworkControl = uDHSP_ZigBeeNetworkControl.eControlTypeMasks.Join_Control; z.JoinOnDuration = 9;
            uDHSP_ZigBeeNetworkControl got = RoundTrip<uDHSP_ZigBeeNetworkControl>(zc);
            // The control type and the join duration of 9 both have to survive the trip.
            Assert.Equal(new object[] { uDHSP_ZigBeeNetworkControl.eControlTypeMasks.Join_Control, (byte)9 }, new object[] { got.ZigBeeNetworkControl, got.JoinOnDuration });
        }

        [Fact]
        public void DownloadCompletedSendsOnlyItsTwoAttributes()
        {
            var upgrade = new XDHSP_FirmwareUpgrade(eLegacyMessageClass.ZigbeeFirmwareMiscControl) { FirmwareUpdate = (byte)eFWARE_UPDATE_TYPE.MHAL_FW_TYPE_DOWNLOAD_COMPLETED };
            ushort n = 0;
            // n is passed by ref and read back as the count of attributes written.
            upgrade.XSerializeAttributes(ref n);
            Assert.Equal(3, n);   // firmware update, transaction id, end of message
        }
    }
}
