using System;
using System.Runtime.InteropServices;

namespace Renrara.Wireless.Zigbee
{
    /// <summary>
    /// Defines what Zigbee Profile ID the application will send or receive. A profile is a design between different devices to transport types of application messages.
    /// </summary>
    public enum ClusterID : ushort
    {
        /// <summary>
        /// Reserved for OTA Firmware Update use
        /// </summary>
        Reserved_For_OTA_Firmware_Update = 0x0000,
        Device_Secure_Firmware_Update_Information = 0x0001,
        Product_Specific_Device_Extension_Messages = 0x0002,
        DoorLockSecureConfig = 0x0003,
        DoorLockConfiguration = 0x00FF,

        GENERAL = 0x20,
        ROUTER_ID = 0x21,
        ROUTER_STATUS = 0x22,
        ROUTER_CTRL = 0x23,
        LOCK_ID = 0x24,
        LOCK_STATUS = 0x25,
        LOCK_CTRL = 0x26,
        RSSI = 0x27,
        FILE_TRANSFER = 0x28
    }

    /// <summary>
    /// Used to create Zigbee frame to be sent or to deconstruct a received Zigbee frame to get the Application payload
    /// </summary>
    public class ZigbeeFrame
    {
        /// <summary>
        /// The maximum size of a ZigBee frame
        /// </summary>
        public static readonly int MaxSize = ApplicationPayload.MaxSize + Marshal.SizeOf(typeof(ZB_SERIAL_FRAME)) + 2;

        /// <summary>
        /// The number of entries in the AES-128 key schedule
        /// </summary>
        public const int AES_128_KEY_SCHEDULE_SIZE = 44;

        /// <summary>
        /// The constructed ZigBee message in byte array format. The caller provides the array to be filled
        /// </summary>
        public byte[] OTAMsg;

        /// <summary>
        /// The length written to OTAMsg (valid only after a call to Build)
        /// </summary>
        public int Length { get; set; }

        /// <summary>
        /// The application payload to be sent or has been recived
        /// </summary>
        public ApplicationPayload Payload { get; set; }

        /// <summary>
        /// The ID of the cluster the message is targeting
        /// </summary>
        public ClusterID Cluster { get; private set; }

        /// <summary>
        /// The ZigBee Node ID that the message is being sent to
        /// </summary>
        public ushort DestinationNodeId { get; private set; }

        /// <summary>
        /// The ZigBee Node ID that the message was sent by
        /// </summary>
        public ushort SourceNodeId { get; private set; }

        private ZB_CONTEXT Context;

        /// <summary>
        /// Creates a new ZigbeeFrame object
        /// </summary>
        /// <param name="destinationNodeId"></param>
        /// <param name="clusterId"></param>
        /// <returns></returns>
        public static ZigbeeFrame CreateNew(ushort destinationNodeId, ClusterID clusterId)
        {
            ZigbeeFrame z = new ZigbeeFrame();
            z.DestinationNodeId = destinationNodeId;
            z.Cluster = clusterId;
            return z;
        }

        /// <summary>
        /// Private Constructor to ensure the DestinationNodeId and Cluster are explicitly set
        /// </summary>
        private ZigbeeFrame()
        {
            byte[] xPANIDTmp = { 0x01, 0x02, 0x03, 0x04, 0x08, 0x06, 0x07, 0x08 };
            Context = new ZB_CONTEXT();
            ZB_initContext(xPANIDTmp, ref Context);

            OTAMsg = new byte[MaxSize];
            Payload = new ApplicationPayload();
        }


        /// <summary>
        /// Builds the ZigBee frame. Both the Payload property and the Destination property must be set before this call.
        /// The result will be placed into the OTAMsg byte array and that actual length placed into the Length property
        /// </summary>
        /// <returns>The actuall length of the built frame</returns>
        public int Build()
        {
            int result = 0;
            byte[] OTAMsgTmp = new byte[MaxSize];
            result = ZB_buildZigBeeFrame(ref Context, OTAMsgTmp, MaxSize, Payload.Message, Payload.Message.Length, DestinationNodeId, (ushort)Cluster);
            switch (result)
            {
                case -1: throw new InvalidOperationException("PAYLOAD_EXCEED_MAX");
                case -2: throw new InvalidOperationException("BUFFER_TOO_SMALL");
                case -3: throw new InvalidOperationException("INVALID_FRAME");
                case -4: throw new InvalidOperationException("LRC_ERROR");
                case -5: throw new InvalidOperationException("INVALID_PROFILE_ID");
            }
            Array.Resize(ref OTAMsg, result);
            Array.Copy(OTAMsgTmp, OTAMsg, result);
            Length = result;
            return result;
        }

        /// <summary>
        /// Extract's the application payload from the ZigBee frame, Both the OTAMsg property must be set before this call.
        /// Along with determining the Length of the payload, both the Payload and SourceNodeId properties will be set
        /// </summary>
        /// <returns>The length of the application payload</returns>
        public int GetPayload()
        {
            int result = 0;
            ushort dstEndpointTmp = 0;
            ushort profileIDTmp = 0;
            ushort srcNodeIDTmp = 0;
            byte[] payloadTmp = new byte[ApplicationPayload.MaxSize];
            result = ZB_extractPayload(ref Context, OTAMsg, OTAMsg.Length, payloadTmp, ref srcNodeIDTmp, ref dstEndpointTmp, ref profileIDTmp);
            SourceNodeId = srcNodeIDTmp;
            Cluster = (ClusterID)(profileIDTmp);
            switch (result)
            {
                case -2: throw new InvalidOperationException("BUFFER_TOO_SMALL");
                case -3: throw new InvalidOperationException("INVALID_FRAME");
                case -4: throw new InvalidOperationException("LRC_ERROR");
                case -5: throw new InvalidOperationException("INVALID_PROFILE_ID");
            }

            byte[] tmpPayload = new byte[result];
            Array.Copy(payloadTmp, 0, tmpPayload, 0, result);
            Payload.Message = tmpPayload;

            Payload.MessageLength = result;

            return result;
        }

        [DllImport("ZBFraming.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "ZB_buildZigBeeFrame")]
        static extern int ZB_buildZigBeeFrame(ref ZB_CONTEXT ctx, byte[] OTAMsg, [In] int MaxMsgLen, [In] byte[] payload, [In] int payloadLen, [In] ushort DstNodeID, [In] ushort clusterID);

        [DllImport("ZBFraming.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "ZB_extractPayload")]
        static extern int ZB_extractPayload(ref ZB_CONTEXT ctx, [In] byte[] OTAMsg, [In] int msgLen, byte[] payload, ref ushort srcNodeID, ref ushort DstEndpoint, ref ushort clusterID);

        [DllImport("ZBFraming.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "ZB_initContext")]
        static extern void ZB_initContext(byte[] xPANID, ref ZB_CONTEXT ctx);

        [DllImport("ZBFraming.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "ZB_showFrame")]
        internal static extern void ZB_showFrame(ref ZB_CONTEXT ctx, byte[] OTAMsg, int msgLen);

    }

    /// <summary>
    /// Defines the application payload of a Zigbee frame. For the application protocol design all CLUSTERS
    /// </summary>
    public class ApplicationPayload
    {
        /// <summary>
        /// The maximum size in bytes of the ApplicationPlyload
        /// </summary>
        public const int MaxSize = 77;

        /// <summary>
        /// The actual bytes of the Zigbee application payload
        /// </summary>
        public byte[] Message { get; set; }

        /// <summary>
        /// The length of the Message field that has been populated
        /// </summary>
        public int MessageLength { get; set; }

        /// <summary>
        /// Creates a new ApplicationPayload
        /// </summary>
        public ApplicationPayload()
        {
            Message = new byte[MaxSize];
            MessageLength = MaxSize;
        }

        /// <summary>
        /// Clears the Message field and sets MessageLength to zero
        /// </summary>
        public void Clear()
        {
            Array.Clear(Message, 0, MessageLength);
            MessageLength = 0;
        }

    }
}
