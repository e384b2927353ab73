/*
 * Lifecycle states of a thread pool callback: initiated, idle, busy, disposed.
 */
namespace EVVETIA.Wireless.BLayer.WirelessTools
{
	public enum eThreadPoolCallbackStates 
	{
		INITIATED = 0,
		IDLE,
		BUSY,
		DISPOSED,

	}
}
