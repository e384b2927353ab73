// Stand-in for a lock gateway: the messages it sends, built with the project's own 008 classes.
using System;
using EVVETIA.Wireless.BLayer.WirelessTools;
using Renrara.Wireless.Zigbee;

namespace GatewayStandIn
{
    public class MessageFactory
    {
        public const string Names = "ident, status, lockid, lockstatus (multi: with audits), audit (legacy, usb), request (multi: HMS answers with a Gateway_Control command), ota (lock identification inside a ZigBee frame, multi)";
        public const ushort LockNode = 0x1234;

        readonly GatewayKind kind;
        readonly byte[] mac;
        uint transaction;

        public MessageFactory(GatewayKind kind, byte[] mac)
        {
            this.kind = kind;
            this.mac = mac;
        }

        public eWirelessTechnology Technology { get; set; } = eWirelessTechnology.EPlex;

        /// <summary>The first message: the gateway's status (USB: its identification, which HMS asks for), which HMS registers the gateway by.</summary>
        public M_DHSP Registration() => Build(kind == GatewayKind.Usb ? "ident" : "status");

        public M_DHSP Build(string name)
        {
            switch (name)
            {
                case "ident": return kind != GatewayKind.MultiSegment ? Legacy(eLegacyMessageClass.GatewayRouterIdentification) : Multi(eMultiSegmentMessageClass.Gateway_Identification);
                case "status": return kind != GatewayKind.MultiSegment ? LegacyStatus() : MultiStatus();
                case "lockid": return kind != GatewayKind.MultiSegment ? LegacyLockId() : MultiLockId();
                case "lockstatus": return kind != GatewayKind.MultiSegment ? LegacyLockStatus() : MultiLockStatus();
                case "audit": return LegacyAudit();
                case "request": return Multi(eMultiSegmentMessageClass.Gateway_Request);
                case "ota": return Ota(ClusterID.LOCK_ID, MultiLockId("L1", false));
                default: throw new ArgumentException("unknown message '" + name + "'; known: " + Names);
            }
        }

        void Fill(DHSP d, eDeviceTypes type, ushort node)
        {
            d.GatewayUniqueID = (byte[])mac.Clone();
            d.GatewayID = 1;
            d.NodeID = node;
            d.DeviceType = type;
            d.DeviceID = node;
            d.MessageTime = DateTime.Now;
            d.Priority = 1;
            d.TransactionID = ++transaction;
        }

        M_uDHSP Multi(eMultiSegmentMessageClass cls, eDeviceTypes type = eDeviceTypes.Gateway, ushort node = 0)
        {
            var m = new M_uDHSP(cls, Technology);
            Fill(m.GetMessage(), type, node);
            return m;
        }

        M_XDHSP Legacy(eLegacyMessageClass cls, eDeviceTypes type = eDeviceTypes.Gateway, ushort node = 0)
        {
            var m = new M_XDHSP(cls);
            Fill(m.GetMessage(), type, node);
            return m;
        }

        M_DHSP MultiStatus()
        {
            var m = Multi(eMultiSegmentMessageClass.Gateway_Status);
            var s = (uDHSP_GatewayRouterStatus)m.GetMessage();
            s.AddToList(new uDHSP_GatewayRouterStatus.ControllerStatusInfo
            {
                m_ControllerType = 0, m_ZigBeeNodeID = 0, m_UpTime = 3600, m_LockCount = 1, m_RouterCount = 0,
                m_ZigBeeChannel = 15, m_ZigBeePANID = 0x1A2B, m_ZigBeeXPANID = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 },
                m_PermitJoinOn = false, m_DownloadReady = true
            });
            return m;
        }

        M_DHSP LegacyStatus()
        {
            var m = Legacy(eLegacyMessageClass.MiscellaneousRequest);
            ((XDHSP_MiscellaneousRequest)m.GetMessage()).MiscellaneousRequestAttributes =
                XDHSP_MiscellaneousRequest.eMiscellaneousRequestAttributes.ESGIP_HUB_MISC_LOCK_PROG_READY;
            return m;
        }

        // a ZigBee frame holds no more than ApplicationPayload.MaxSize (77) bytes of attributes: over the air, a short
        // product string and no ZigBee MAC
        M_uDHSP MultiLockId(string product = "stand-in lock", bool withMac = true)
        {
            var m = Multi(eMultiSegmentMessageClass.Lock_Identification, eDeviceTypes.Lock, LockNode);
            var l = (uDHSP_LockIdentification)m.GetMessage();
            l.LockInternalID = 7;
            l.ProductString = product;
            l.LockFWVersion = 0x01020304;
            l.ConfigTimeStamp = new DateTime(2026, 1, 1);
            if (withMac)
                l.ZigBeeMAC = new byte[] { 0, 0x0D, 0x6F, 0, 1, 2, 3, 4 };
            return m;
        }

        M_DHSP LegacyLockId()
        {
            var m = Legacy(eLegacyMessageClass.LockIdentification, eDeviceTypes.Lock, LockNode);
            var l = (XDHSP_LockIdentification)m.GetMessage();
            l.LockInternalID = 7;
            l.ProductString = "stand-in lock";
            l.LockFWVersion = 0x01020304;
            l.ConfigTimeStamp = new DateTime(2026, 1, 1);
            l.ZigBeeMAC = new byte[] { 0, 0x0D, 0x6F, 0, 1, 2, 3, 4 };
            l.AddToListCurrent();
            return m;
        }

        M_uDHSP MultiLockStatus()
        {
            var m = Multi(eMultiSegmentMessageClass.Lock_Status, eDeviceTypes.Lock, LockNode);
            var s = (uDHSP_LockStatus)m.GetMessage();
            s.BatteryLevel = 87;
            s.LockState = 1;
            s.LockID = LockNode;
            s.AuditCount = 2;
            s.LockEvent = AuditTrail();
            return m;
        }

        M_DHSP LegacyLockStatus()
        {
            var m = Legacy(eLegacyMessageClass.LockStatus, eDeviceTypes.Lock, LockNode);
            var s = (XDHSP_LockStatus)m.GetMessage();
            s.DeviceID = LockNode;
            s.BatteryLevel = 87;
            s.LockState = 1;
            s.LockModel = new byte[] { 0x45, 0x4C };
            s.AddToList();
            return m;
        }

        M_DHSP LegacyAudit()
        {
            var m = Legacy(eLegacyMessageClass.LockAudit, eDeviceTypes.Lock, LockNode);
            var a = (XDHSP_LockAudit)m.GetMessage();
            a.AddToList(new XDHSP_LockAudit.LockEventInfo { m_LockID = 7, m_Event = AuditEvents5700.KEY_OVERRIDE_DETECTED, m_EventTime = new DateTime(2026, 1, 2, 8, 0, 0), m_UserID = 3 });
            a.AddToList(new XDHSP_LockAudit.LockEventInfo { m_LockID = 7, m_Event = AuditEvents5700.DEADBOLT_PROJECTED, m_EventTime = new DateTime(2026, 1, 2, 8, 1, 0), m_UserID = 3 });
            return m;
        }

        /// <summary>Two audit records as a lock reports them (door opened by key, then locked).</summary>
        static byte[] AuditTrail() => new byte[] { 0x01, 0x00, 0x10, 0x20, 0x30, 0x40, 0x02, 0x00, 0x11, 0x21, 0x31, 0x41 };

        /// <summary>
        /// A lock-cluster message as it comes over the air: its attributes inside a ZigBee frame (009, native ZBFraming)
        /// carried by an OTA message, which HMS unwraps.
        /// </summary>
        public M_DHSP Ota(ClusterID cluster, M_uDHSP inner)
        {
            ushort n = 0;
            var frame = ZigbeeFrame.CreateNew(0, cluster);
            frame.Payload.Message = inner.GetMessage().XSerializeAttributes(ref n);
            frame.Build();
            var m = Multi(eMultiSegmentMessageClass.OTA_Message, eDeviceTypes.Lock, inner.GetMessage().NodeID);
            ((uDHSP_OTAMessage)m.GetMessage()).ZigBeeMessage = frame.OTAMsg;
            return m;
        }
    }
}
