/*
 * Base of the multi-segment gateway messages. XSerialize writes a fixed 61-byte header and then
 * the bytes from XSerializeAttributes. XDeSerialize works the other way: it reads the framing with
 * MapHeaderInMessage, checks the length and class, builds the matching subclass through
 * CreateMessageClass, copies the header fields and lets the subclass parse the attributes. The
 * total length and attribute count change only in XSerialize, XDeSerialize and OverwriteHeader, so
 * GetHeader reports whichever of these ran last. The door list helpers convert between a bitmask
 * and a list of device numbers held in m_DeviceMap.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    // Multi-segment gateway message (header layout: see DHSP.cs)
    [Serializable]
    [DataContract(Name = "uDHSP")]
    public abstract class uDHSP : DHSP
    {
        /// <summary>
        /// Size of the whole header. XSerialize fills bytes 0 to 50, and bytes 51 to 60 stay zero.
        /// </summary>
        public const int HEADER_LENGTH = 61;

        // The framing part of the header: class, total length, sequence, attribute count
        public struct MESSAGE_CLASS_HEADER
        {
            /// <summary>
            /// MapHeaderInMessage fills these from bytes 0 to 13 of a message, in field order,
            /// taking 4, 4, 4 and 2 bytes.
            /// </summary>
            public uint uiMessageClass;
            public uint uiTotalMsgLen;
            public uint uiMessageSequence;
            public ushort usNumberOfAttributes;
        }

        public struct MESSAGE_CLASS_ATTRIBUTES
        {
            public byte[] BinAttribute;
        }

        // Door list of a lock control: bit n of DeviceListMap set = device n addressed
        [Serializable]
        public class DeviceMap
        {
            /// <summary>
            /// Bit i % 8 of byte i / 8 marks device i.
            /// </summary>
            public byte[] DeviceListMap;
            /// <summary>
            /// Device numbers. MapFromDeviceListMap rebuilds this list from the bitmask, and
            /// MapBroadcastDeviceList turns it back into one.
            /// </summary>
            public List<ushort> BroadcastDevices = new List<ushort>();
        }

        private eMultiSegmentMessageClass m_MessageClass = eMultiSegmentMessageClass.UNDEFINDED;
        private ushort m_MessageExpiry;
        private uint m_MessageSequence;
        /// <summary>
        /// Both this and m_NumberOfAttributes are zero until XSerialize, XDeSerialize or
        /// OverwriteHeader sets them.
        /// </summary>
        private uint m_TotalMsgLen;
        private ushort m_NumberOfAttributes;
        protected DeviceMap m_DeviceMap = new DeviceMap();

        /// <summary>
        /// Init is not called here; uDHSP_LockStatus calls it from its own constructor.
        /// </summary>
        protected uDHSP(eMultiSegmentMessageClass eMessageID, eWirelessTechnology eWTech)
        {
            m_MessageClass = eMessageID;
            m_wTech = eWTech;
        }

        [DataMember(Name = "Message_ID")]
        public eMultiSegmentMessageClass MessageClass { get { return m_MessageClass; } private set { m_MessageClass = value; } }

        // Duration (minutes)
        [DataMember(Name = "MessageExpiry")]
        public ushort MessageExpiry { get { return m_MessageExpiry; } set { m_MessageExpiry = value; } }

        [DataMember(Name = "MessageSequence")]
        public uint MessageSequence { get { return m_MessageSequence; } set { m_MessageSequence = value; } }

        protected override void Init(eWirelessTechnology eWTech)
        {
            base.Init(eWTech);
            // Recreates the door list holder only when it is null.
            if (m_DeviceMap == null)
                m_DeviceMap = new DeviceMap();
        }

        public MESSAGE_CLASS_HEADER GetHeader()
        {
            MESSAGE_CLASS_HEADER hdr = new MESSAGE_CLASS_HEADER();
            hdr.uiMessageClass = (uint)m_MessageClass;
            hdr.uiTotalMsgLen = m_TotalMsgLen;
            hdr.uiMessageSequence = m_MessageSequence;
            hdr.usNumberOfAttributes = m_NumberOfAttributes;
            return hdr;
        }

        // Take the framing of hdr, with eMsg as the message class
        public void OverwriteHeader(MESSAGE_CLASS_HEADER hdr, eMultiSegmentMessageClass eMsg)
        {
            m_TotalMsgLen = hdr.uiTotalMsgLen;
            m_MessageSequence = hdr.uiMessageSequence;
            m_NumberOfAttributes = hdr.usNumberOfAttributes;
            m_MessageClass = eMsg;
        }

        public void ChangeClassType(eMultiSegmentMessageClass eMsg)
        {
            m_MessageClass = eMsg;
        }

        // Read the framing part of the header at the start of buf
        public static bool MapHeaderInMessage(byte[] buf, ref MESSAGE_CLASS_HEADER hdr)
        {
            // The four framing fields need 14 bytes. A shorter or null buffer fails and leaves hdr
            // untouched.
            if (buf == null || buf.Length < 14)
                return false;
            hdr.uiMessageClass = GetUInt(buf, 0, 4);
            hdr.uiTotalMsgLen = GetUInt(buf, 4, 4);
            hdr.uiMessageSequence = GetUInt(buf, 8, 4);
            hdr.usNumberOfAttributes = (ushort)GetUInt(buf, 12, 2);
            return true;
        }

        public byte[] XSerialize(ref ushort nAttributes)
        {
            return XSerialize(ref nAttributes, false);
        }

        // Multi-segment messages travel over TLS: bEncrypt adds nothing to the message itself
        public override byte[] XSerialize(ref ushort nAttributes, bool bEncrypt)
        {
            // Attributes are serialized first because the header carries their count and the total
            // length.
            nAttributes = 0;
            byte[] attributes = XSerializeAttributes(ref nAttributes);
            // Example: 20 attribute bytes give an 81-byte buffer and a total length of 81.
            byte[] buf = new byte[HEADER_LENGTH + attributes.Length];

            m_TotalMsgLen = (uint)buf.Length;
            m_NumberOfAttributes = nAttributes;

            PutUInt(buf, 0, (uint)m_MessageClass, 4);
            PutUInt(buf, 4, m_TotalMsgLen, 4);
            PutUInt(buf, 8, m_MessageSequence, 4);
            PutUInt(buf, 12, m_NumberOfAttributes, 2);
            PutUInt(buf, 14, GatewayID, 2);
            PutUInt(buf, 16, NodeID, 2);
            PutUInt(buf, 18, DeviceID, 4);
            // Device type and priority take one byte each.
            buf[22] = (byte)DeviceType;
            buf[23] = Priority;
            PutUInt(buf, 24, ConvertDateTimeToZCL(MessageTime), 4);
            PutUInt(buf, 28, m_MessageExpiry, 2);
            PutUInt(buf, 30, TransactionID, 4);
            // At most six bytes of the gateway unique id are copied. A shorter id leaves the rest
            // zero, and a null one leaves all six zero.
            if (GatewayUniqueID != null)
                Array.Copy(GatewayUniqueID, 0, buf, 34, Math.Min(6, GatewayUniqueID.Length));
            PutUInt(buf, 40, ClientTransactionID, 4);
            PutUInt(buf, 44, (ushort)ClientTransactionStatus, 2);
            PutUInt(buf, 46, (ushort)TransactionStatus, 2);
            PutUInt(buf, 48, (ushort)DetailEventID, 2);
            // The technology byte at offset 50 is not read back by XDeSerialize, which takes
            // eWTech from its caller.
            buf[50] = (byte)m_wTech;

            attributes.CopyTo(buf, HEADER_LENGTH);
            return buf;
        }

        // Build the message of buf: the class named in its header, the header values, then the
        // attributes. False when buf is not a whole, well-formed multi-segment message.
        public static bool XDeSerialize(byte[] buf, ref ushort nAttributes, ref uDHSP msg, eWirelessTechnology eWTech)
        {
            MESSAGE_CLASS_HEADER hdr = new MESSAGE_CLASS_HEADER();
            if (!MapHeaderInMessage(buf, ref hdr))
                return false;
            // The total length must cover the header plus at least three bytes and must fit in
            // buf, and bytes past it are ignored. Example: a 61-byte header with one 3-byte
            // attribute gives the smallest accepted length, 64.
            if (hdr.uiTotalMsgLen < HEADER_LENGTH + 3 || hdr.uiTotalMsgLen > buf.Length)
                return false;
            // Only class values the enum defines are accepted before a subclass is built.
            if (!Enum.IsDefined(typeof(eMultiSegmentMessageClass), (int)hdr.uiMessageClass))
                return false;

            uDHSP newMsg = null;
            if (!CreateMessageClass((eMultiSegmentMessageClass)hdr.uiMessageClass, ref newMsg, eWTech))
                return false;
            // msg is set here, so it already holds the new object if attribute parsing later
            // fails.
            msg = newMsg;

            msg.m_TotalMsgLen = hdr.uiTotalMsgLen;
            msg.m_MessageSequence = hdr.uiMessageSequence;
            msg.m_NumberOfAttributes = hdr.usNumberOfAttributes;
            msg.GatewayID = (ushort)GetUInt(buf, 14, 2);
            msg.NodeID = (ushort)GetUInt(buf, 16, 2);
            msg.DeviceID = GetUInt(buf, 18, 4);
            // The byte passes through sbyte, so values 0x80 to 0xFF give negative device types.
            msg.DeviceType = (eDeviceTypes)(sbyte)buf[22];
            msg.Priority = buf[23];
            msg.MessageTime = ConvertToDateTime(GetUInt(buf, 24, 4));
            msg.m_MessageExpiry = (ushort)GetUInt(buf, 28, 2);
            msg.TransactionID = GetUInt(buf, 30, 4);
            // Always a fresh six-byte id, copied from bytes 34 to 39.
            msg.GatewayUniqueID = new byte[6];
            Array.Copy(buf, 34, msg.GatewayUniqueID, 0, 6);
            msg.ClientTransactionID = GetUInt(buf, 40, 4);
            msg.ClientTransactionStatus = (eTransactionStatus)GetUInt(buf, 44, 2);
            msg.TransactionStatus = (eTransactionStatus)GetUInt(buf, 46, 2);
            msg.DetailEventID = (eWirelessCommandType)GetUInt(buf, 48, 2);

            try
            {
                // Attributes run from the end of the header up to the total length. Any exception
                // from the subclass parsing reports false instead of propagating.
                return msg.ParseAttributes(buf, HEADER_LENGTH, (int)hdr.uiTotalMsgLen, ref nAttributes);
            }
            catch (Exception)
            {
                return false;
            }
        }

        // The message class object of a class value
        public static bool CreateMessageClass(eMultiSegmentMessageClass eMsg, ref uDHSP msg, eWirelessTechnology eWTech)
        {
            // Each class value with a case maps to its message type, and Firmware_Update and
            // Lock_Configuration share uDHSP_FirmwareUpdate. Values with no case return false and
            // leave msg as it was.
            switch (eMsg)
            {
                case eMultiSegmentMessageClass.Gateway_Configuration: msg = new uDHSP_GatewayConfiguration(eMsg, eWTech); break;
                case eMultiSegmentMessageClass.Gateway_Control: msg = new uDHSP_GatewayControl(eMsg, eWTech); break;
                case eMultiSegmentMessageClass.ZigBee_Network_Control: msg = new uDHSP_ZigBeeNetworkControl(eMsg, eWTech); break;
                case eMultiSegmentMessageClass.Firmware_Update:
                case eMultiSegmentMessageClass.Lock_Configuration: msg = new uDHSP_FirmwareUpdate(eMsg, eWTech); break;
                case eMultiSegmentMessageClass.Gateway_Identification: msg = new uDHSP_GatewayRouterIdentification(eMsg, eWTech); break;
                case eMultiSegmentMessageClass.Gateway_Status: msg = new uDHSP_GatewayRouterStatus(eMsg, eWTech); break;
                case eMultiSegmentMessageClass.Gateway_Request: msg = new uDHSP_GatewayRequest(eMsg, eWTech); break;
                case eMultiSegmentMessageClass.ZigBee_Network_Topology: msg = new uDHSP_ZigbeeNetworkTopology(eMsg, eWTech); break;
                case eMultiSegmentMessageClass.Gateway_Firmware_Store_Status: msg = new uDHSP_GatewayFirmwareStoreStatus(eMsg, eWTech); break;
                case eMultiSegmentMessageClass.Device_Status: msg = new uDHSP_DeviceStatus(eMsg, eWTech); break;
                case eMultiSegmentMessageClass.Channel_Scan_Report: msg = new uDHSP_ChannelScanReport(eMsg, eWTech); break;
                case eMultiSegmentMessageClass.OTA_File_Transfer_Status: msg = new uDHSP_OTAFileTransferStatus(eMsg, eWTech); break;
                case eMultiSegmentMessageClass.Gateway_Event_Log: msg = new uDHSP_GatewayEventLog(eMsg, eWTech); break;
                case eMultiSegmentMessageClass.OTA_Message: msg = new uDHSP_OTAMessage(eMsg, eWTech); break;
                case eMultiSegmentMessageClass.Transaction_Status: msg = new uDHSP_TransactionStatus(eMsg, eWTech); break;
                case eMultiSegmentMessageClass.Device_Secure_Firmware_Update_Information: msg = new uDHSP_DeviceSecureFirmwareUpdateInformation(eMsg, eWTech); break;
                case eMultiSegmentMessageClass.Lock_Request: msg = new uDHSP_LockRequest(eMsg, eWTech); break;
                case eMultiSegmentMessageClass.Lock_Identification: msg = new uDHSP_LockIdentification(eMsg, eWTech); break;
                case eMultiSegmentMessageClass.Lock_Status: msg = new uDHSP_LockStatus(eMsg, eWTech); break;
                case eMultiSegmentMessageClass.Lock_Control: msg = new uDHSP_LockControl(eMsg, eWTech); break;
                case eMultiSegmentMessageClass.Message_Received: msg = new uDHSP_MessageReveived(eMsg, eWTech); break;
                case eMultiSegmentMessageClass.Message_Error: msg = new uDHSP_MessageError(eMsg, eWTech); break;
                case eMultiSegmentMessageClass.Message_Unsupported: msg = new uDHSP_MessageUnsupported(eMsg, eWTech); break;
                default:
                    return false;
            }
            return true;
        }

        #region door list

        // Door list bitmask received -> device list
        protected void MapFromDeviceListMap()
        {
            // The list is rebuilt from scratch, so it stays empty when no bitmask was received.
            m_DeviceMap.BroadcastDevices = new List<ushort>();
            if (m_DeviceMap.DeviceListMap == null)
                return;
            for (int i = 0; i < m_DeviceMap.DeviceListMap.Length * 8; i++)
            {
                // Example: the bitmask {0x05, 0x80} gives devices 0, 2 and 15.
                if ((m_DeviceMap.DeviceListMap[i / 8] & (1 << (i % 8))) != 0)
                    m_DeviceMap.BroadcastDevices.Add((ushort)i);
            }
        }

        protected bool IsBroadcastListPopulated()
        {
            // True only when at least one device is listed; a null holder or list counts as empty.
            return m_DeviceMap != null && m_DeviceMap.BroadcastDevices != null && m_DeviceMap.BroadcastDevices.Count > 0;
        }

        // Device list -> door list bitmask to send
        protected void MapBroadcastDeviceList()
        {
            // BroadcastDevices must not be null here.
            int iMax = 0;
            foreach (ushort id in m_DeviceMap.BroadcastDevices)
                iMax = Math.Max(iMax, id);
            // Allocates just enough bytes for the highest device. Devices 0, 2 and 15 give the two
            // bytes {0x05, 0x80}, and an empty list gives a single zero byte.
            m_DeviceMap.DeviceListMap = new byte[iMax / 8 + 1];
            foreach (ushort id in m_DeviceMap.BroadcastDevices)
                m_DeviceMap.DeviceListMap[id / 8] |= (byte)(1 << (id % 8));
        }

        #endregion
    }
}
