/*
 * Whether a timer is set, with None as the zero default.
 */
namespace EVVETIA.Wireless.BLayer.WirelessTools
{
	public enum eTimerStatus
	{
    None = 0,
    Set,
	}
}
