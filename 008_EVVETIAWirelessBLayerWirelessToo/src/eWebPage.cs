/*
 * Web pages, either none or the wireless door selection page.
 */
namespace EVVETIA.Wireless.BLayer.WirelessTools
{
	public enum eWebPage
	{
		NONE,
		SELECT_WIRELESS_DOOR
	}
}
