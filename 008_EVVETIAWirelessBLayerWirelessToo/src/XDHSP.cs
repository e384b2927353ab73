/*
 * Turns legacy gateway messages into bytes and back: a fixed 32-byte header followed by the
 * attribute bytes each subclass produces. XSerialize fills the header from the message's own
 * fields and appends the output of XSerializeAttributes. The static XDeSerialize reads the class
 * value from the first two header bytes, gets a fresh subclass from CreateMessageClass, copies the
 * header fields into it and hands the rest to ParseAttributes. Subclasses supply the attribute
 * mapping; this class keeps the class value, time-to-live and total length that the header
 * carries.
 */
using System;
using System.Runtime.Serialization;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    // Legacy gateway message (header layout: see DHSP.cs)
    [Serializable]
    [DataContract(Name = "XDHSP")]
    public abstract class XDHSP : DHSP
    {
        /// <summary>
        /// Header bytes 0 to 31; attributes start at this offset both when writing and when
        /// parsing.
        /// </summary>
        public const int HEADER_LENGTH = 32;

        public struct MESSAGE_CLASS_HEADER
        {
            public ushort usMessageClass;
            public uint uiTotalMsgLen;
        }

        /// <summary>
        /// Starts as UNDEFINDED; the class-value constructor, OverwriteHeader or the Message_ID
        /// member in JSON replace it.
        /// </summary>
        private eLegacyMessageClass m_MessageClass = eLegacyMessageClass.UNDEFINDED;
        private ushort m_MessageTTL;
        /// <summary>
        /// Full message length, header included, set by XSerialize, XDeSerialize and
        /// OverwriteHeader; GetHeader returns whatever value it last held, 0 before any of them
        /// runs.
        /// </summary>
        private uint m_TotalMsgLen;

        protected XDHSP()
        {
        }

        protected XDHSP(eLegacyMessageClass eMessageID)
        {
            m_MessageClass = eMessageID;
        }

        [DataMember(Name = "Message_ID")]
        public eLegacyMessageClass MessageClass { get { return m_MessageClass; } private set { m_MessageClass = value; } }

        // Duration (minutes)
        [DataMember(Name = "MessageTTL")]
        public ushort MessageTTL { get { return m_MessageTTL; } set { m_MessageTTL = value; } }

        // Marks the JSON of a legacy message for the EPLEX Server listener
        [DataMember(Name = "IsLegacy")]
        public bool IsLegacy { get { return true; } private set { } }

        public MESSAGE_CLASS_HEADER GetHeader()
        {
            MESSAGE_CLASS_HEADER hdr = new MESSAGE_CLASS_HEADER();
            hdr.usMessageClass = (ushort)m_MessageClass;
            hdr.uiTotalMsgLen = m_TotalMsgLen;
            return hdr;
        }

        // Take the framing of hdr, with eMsg as the message class
        public void OverwriteHeader(MESSAGE_CLASS_HEADER hdr, eLegacyMessageClass eMsg)
        {
            m_TotalMsgLen = hdr.uiTotalMsgLen;
            m_MessageClass = eMsg;
        }

        public static bool MapHeaderInMessage(byte[] buf, ref MESSAGE_CLASS_HEADER hdr)
        {
            // 28 bytes are the least that covers the total-length field at bytes 24 to 27.
            if (buf == null || buf.Length < 28)
                return false;
            hdr.usMessageClass = (ushort)GetUInt(buf, 0, 2);
            hdr.uiTotalMsgLen = GetUInt(buf, 24, 4);
            return true;
        }

        // No cipher, key or IV is defined for legacy messages: bEncrypt leaves the bytes as they are
        public override byte[] XSerialize(ref ushort nAttributes, bool bEncrypt)
        {
            nAttributes = 0;
            byte[] attributes = XSerializeAttributes(ref nAttributes);
            // The buffer size is the total length: for 10 attribute bytes it is 42, and that value
            // is both kept in m_TotalMsgLen and written at byte 24.
            byte[] buf = new byte[HEADER_LENGTH + attributes.Length];
            m_TotalMsgLen = (uint)buf.Length;

            PutUInt(buf, 0, (ushort)m_MessageClass, 2);
            PutUInt(buf, 2, GatewayID, 2);
            PutUInt(buf, 4, DeviceID, 4);
            PutUInt(buf, 8, ConvertDateTimeToZCL(MessageTime), 4);
            PutUInt(buf, 12, TransactionID, 4);
            // Copies at most 6 bytes; a shorter id leaves the rest of bytes 16 to 21 at zero, and
            // a null id leaves all six at zero.
            if (GatewayUniqueID != null)
                Array.Copy(GatewayUniqueID, 0, buf, 16, Math.Min(6, GatewayUniqueID.Length));
            PutUInt(buf, 22, NodeID, 2);
            PutUInt(buf, 24, m_TotalMsgLen, 4);
            // Device type and priority each take one byte; the TTL fills the last two header
            // bytes.
            buf[28] = (byte)DeviceType;
            buf[29] = Priority;
            PutUInt(buf, 30, m_MessageTTL, 2);

            attributes.CopyTo(buf, HEADER_LENGTH);
            return buf;
        }

        // Build the message of buf: the class named in its header, the header values, then the
        // attributes. False when buf is not a whole, well-formed legacy message.
        public static bool XDeSerialize(byte[] buf, bool bUseEncryption, ref ushort nAttributes, ref XDHSP msg)
        {
            MESSAGE_CLASS_HEADER hdr = new MESSAGE_CLASS_HEADER();
            if (!MapHeaderInMessage(buf, ref hdr))
                return false;
            // Rejects a declared length under 35 (the header plus at least 3 attribute bytes) or
            // one beyond the buffer, so a 40-byte buffer that declares 50 fails here.
            if (hdr.uiTotalMsgLen < HEADER_LENGTH + 3 || hdr.uiTotalMsgLen > buf.Length)
                return false;
            // Only class values named in eLegacyMessageClass pass; a defined value without a case
            // in CreateMessageClass still fails at the null check below.
            if (!Enum.IsDefined(typeof(eLegacyMessageClass), (int)hdr.usMessageClass))
                return false;

            XDHSP newMsg = null;
            CreateMessageClass((eLegacyMessageClass)hdr.usMessageClass, ref newMsg);
            if (newMsg == null)
                return false;
            // msg is assigned before the attributes are parsed, so on a false return from
            // ParseAttributes or an exception the caller's msg already holds the partly filled
            // message.
            msg = newMsg;

            msg.m_TotalMsgLen = hdr.uiTotalMsgLen;
            msg.GatewayID = (ushort)GetUInt(buf, 2, 2);
            msg.DeviceID = GetUInt(buf, 4, 4);
            msg.MessageTime = ConvertToDateTime(GetUInt(buf, 8, 4));
            msg.TransactionID = GetUInt(buf, 12, 4);
            msg.GatewayUniqueID = new byte[6];
            Array.Copy(buf, 16, msg.GatewayUniqueID, 0, 6);
            msg.NodeID = (ushort)GetUInt(buf, 22, 2);
            // The byte is read as signed, so 0xFF becomes -1 before the cast to eDeviceTypes.
            msg.DeviceType = (eDeviceTypes)(sbyte)buf[28];
            msg.Priority = buf[29];
            msg.m_MessageTTL = (ushort)GetUInt(buf, 30, 2);

            // Any exception thrown while parsing the attributes turns into a false return instead
            // of reaching the caller.
            try
            {
                return msg.ParseAttributes(buf, HEADER_LENGTH, (int)hdr.uiTotalMsgLen, ref nAttributes);
            }
            catch (Exception)
            {
                return false;
            }
        }

        // The message class object of a class value; null where the class has none
        public static void CreateMessageClass(eLegacyMessageClass eMsg, ref XDHSP msg)
        {
            // Each case passes the class value on to the subclass constructor, which stores it as
            // the message class; any other value sets msg to null rather than leaving it
            // unchanged.
            switch (eMsg)
            {
                case eLegacyMessageClass.GatewayConfiguration: msg = new XDHSP_GatewayConfiguration(eMsg); break;
                case eLegacyMessageClass.ZigBeeNetworkControl: msg = new XDHSP_ZigBeeNetworkControl(eMsg); break;
                case eLegacyMessageClass.StatusRequest: msg = new XDHSP_StatusRequest(eMsg); break;
                case eLegacyMessageClass.ZigbeeMiscControl: msg = new XDHSP_ZigbeeMiscControl(eMsg); break;
                case eLegacyMessageClass.ZigbeeFirmwareMiscControl: msg = new XDHSP_FirmwareUpgrade(eMsg); break;
                case eLegacyMessageClass.LockConfig: msg = new XDHSP_LockConfig(eMsg); break;
                case eLegacyMessageClass.LockControl: msg = new XDHSP_LockControl(eMsg); break;
                case eLegacyMessageClass.GatewayRouterIdentification: msg = new XDHSP_GatewayRouterIdentification(eMsg); break;
                case eLegacyMessageClass.GatewayRouterStatus: msg = new XDHSP_GatewayRouterStatus(eMsg); break;
                case eLegacyMessageClass.ZigbeeNetworkTopology: msg = new XDHSP_ZigbeeNetworkTopology(eMsg); break;
                case eLegacyMessageClass.LockIdentification: msg = new XDHSP_LockIdentification(eMsg); break;
                case eLegacyMessageClass.LockEvent: msg = new XDHSP_LockEvent(eMsg); break;
                case eLegacyMessageClass.LockAudit: msg = new XDHSP_LockAudit(eMsg); break;
                case eLegacyMessageClass.LockUpdateProgress: msg = new XDHSP_LockUpdateProgress(eMsg); break;
                case eLegacyMessageClass.MiscellaneousRequest: msg = new XDHSP_MiscellaneousRequest(eMsg); break;
                case eLegacyMessageClass.TransactionResponse: msg = new XDHSP_TransactionResponse(eMsg); break;
                case eLegacyMessageClass.RFState: msg = new XDHSP_LockRFState(eMsg); break;
                case eLegacyMessageClass.LockStatus: msg = new XDHSP_LockStatus(eMsg); break;
                case eLegacyMessageClass.ZacRequest: msg = new XDHSP_ZACRequest(eMsg); break;
                case eLegacyMessageClass.MessageDeliveryStatus: msg = new XDHSP_MessageDeliveryStatus(eMsg); break;
                default: msg = null; break;
            }
        }
    }
}
