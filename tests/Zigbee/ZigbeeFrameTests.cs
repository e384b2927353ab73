using System;
using Renrara.Wireless.Zigbee;
using Xunit;

namespace Tests.Zigbee
{
    public class ZigbeeFrameTests
    {
        static ZigbeeFrame Built(byte[] payload, ushort node, ClusterID cluster)
        {
            var frame = ZigbeeFrame.CreateNew(node, cluster);
            frame.Payload.Message = payload;
            frame.Build();
            return frame;
        }

        static ZigbeeFrame Received(byte[] otaMsg)
        {
            var frame = ZigbeeFrame.CreateNew(1, ClusterID.Reserved_For_OTA_Firmware_Update);
            frame.OTAMsg = otaMsg;
            frame.Payload.Message = new byte[otaMsg.Length];
            return frame;
        }

        [Fact]
        public void BuiltFrame_GivesBackPayloadAndCluster()
        {
            byte[] payload = { 0x0B, 0x00, 0x20, 0x01, 0x00, 0xF0, 0x23, 0x78, 0x56, 0x34, 0x12, 0xFF, 0xF0 };
            var sent = Built(payload, 0x1234, ClusterID.LOCK_STATUS);
            Assert.Equal(sent.Length, sent.OTAMsg.Length);
            Assert.True(sent.Length > payload.Length);

            var got = Received(sent.OTAMsg);
            Assert.Equal(payload.Length, got.GetPayload());
            Assert.Equal(payload, got.Payload.Message);
            Assert.Equal(ClusterID.LOCK_STATUS, got.Cluster);
        }

        [Fact]
        public void DamagedOrOversizedFrames_AreRefused()
        {
            var sent = Built(new byte[] { 1, 2, 3, 4 }, 7, ClusterID.LOCK_ID);

            byte[] flipped = (byte[])sent.OTAMsg.Clone();
            flipped[flipped.Length - 4] ^= 0x55;  // a payload byte: the LRC no longer matches
            Assert.Equal("LRC_ERROR", Assert.Throws<InvalidOperationException>(() => Received(flipped).GetPayload()).Message);

            byte[] cut = new byte[sent.OTAMsg.Length - 1];
            Array.Copy(sent.OTAMsg, cut, cut.Length);
            Assert.Equal("INVALID_FRAME", Assert.Throws<InvalidOperationException>(() => Received(cut).GetPayload()).Message);

            Assert.Equal("PAYLOAD_EXCEED_MAX", Assert.Throws<InvalidOperationException>(() => Built(new byte[ApplicationPayload.MaxSize + 1], 7, ClusterID.LOCK_ID)).Message);

            // a received frame may announce more payload than ApplicationPayload.MaxSize: one more (zero) byte, len + 1, LRC - 1
            byte[] full = Built(new byte[ApplicationPayload.MaxSize], 7, ClusterID.LOCK_ID).OTAMsg;
            byte[] longer = new byte[full.Length + 1];
            Array.Copy(full, longer, full.Length - 2);
            longer[2]++;
            longer[longer.Length - 2] = (byte)(full[full.Length - 2] - 1);
            longer[longer.Length - 1] = 0x03;
            Assert.Equal("BUFFER_TOO_SMALL", Assert.Throws<InvalidOperationException>(() => Received(longer).GetPayload()).Message);
        }
    }
}
