namespace EVVETIA.Wireless.BLayer.WirelessTools
{
	/// <summary>
  /// Represents the wireless technology that is currently selected for a door
	/// When we add new wireless technology as option just added in this enum
	/// </summary>
	public enum eWirelessTechnology
	{
    EPlex,
    Saflok,
    // controller types a gateway / router identification reports (uDHSP_GatewayRouterIdentification)
    ZIGBEE_WIRELESS_TECHNOLOGY,
    PRIVITIX_WIRELESS_TECHNOLOGY,
    EPLEX_IP,
    // a message rebuilt from JSON, not tied to a radio (002 HMS_Listener)
    None
	}
}
