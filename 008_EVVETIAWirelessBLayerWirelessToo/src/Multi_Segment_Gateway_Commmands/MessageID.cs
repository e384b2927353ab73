namespace Multi_Segment_Gateway_Commmands
{
    /// <summary>
    /// Message id of a multi-segment command / message as it travels in JSON ("Message_ID");
    /// the values are those of EVVETIA.Wireless.BLayer.WirelessTools.eMultiSegmentMessageClass
    /// </summary>
    public enum MessageID
    {
        GatewayConfiguration = 0x01,
        GatewayControl = 0x02,
        ZigBeeNetworkControl = 0x03,
        FirmwareUpdate = 0x04,
        GatewayIdentification = 0x10,
        GatewayStatus = 0x11,
        GatewayRequest = 0x12,
        ZigbeeNetworkTopology = 0x13,
        GatewayFirmwareStoreStatus = 0x14,
        DeviceStatus = 0x15,
        ChannelScanReport = 0x16,
        OTAFileTransferStatus = 0x17,
        GatewayEventLog = 0x18,
        OTAMessage = 0x20,
        TransactionStatus = 0x80,
        DeviceSecureFirmwareUpdateInformation = 0xF001,
        LockRequest = 0xF020,
        LockIdentification = 0xF024,
        LockStatus = 0xF025,
        LockControl = 0xF026,
        // No message class of their own: a lock status that carries audits (M_uDHSP) and a lock RF state
        Lock_Status_Update = 0xF027,
        LockRFState = 0xF029,
    }
}
