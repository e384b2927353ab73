namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    /// <summary>
    /// A gateway's state as HMS (001) tracks it; moved here from 001 so that 003's IWirelessInterface sees it too.
    /// </summary>
    public enum InternalGatewayStatus
    {
        OnLine,
        OffLine,
        Unknown
    }
}
