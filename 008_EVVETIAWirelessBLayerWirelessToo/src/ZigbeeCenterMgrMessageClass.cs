namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    /// <summary>
    /// Ids the ZigBee center manager (OTA message) mapping tests first
    /// </summary>
    public enum ZigbeeCenterMgrMessageClass : int
    {
        eZBCM_OTAMessage = 0x20,                // class code of the OTA message (eMultiSegmentMessageClass.OTA_Message)
        eZBCM_MessageTransactionID = 0xF000,    // transaction id attribute (eGlobalAttributes.ESGIP_TRANS_ID)
    }
}
