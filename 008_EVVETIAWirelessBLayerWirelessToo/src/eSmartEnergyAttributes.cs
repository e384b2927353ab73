namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    /// <summary>
    /// Global attribute ids the multi-segment parsers use under this name
    /// </summary>
    public enum eSmartEnergyAttributes : int
    {
        ESE_TransactionID = 0xF000,             // same id as eGlobalAttributes.ESGIP_TRANS_ID
        ESE_uDHSP_DecodingCompleted = 0xF10F,   // sentinel handed to MapFromAttributs after the last record
    }
}
