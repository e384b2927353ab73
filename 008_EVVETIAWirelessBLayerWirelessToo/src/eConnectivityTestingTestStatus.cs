/*
 * Connectivity test state. Zero means no test is running.
 */
namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    public enum eConnectivityTestingTestStatus:int
    {
        TestNotRunning = 0,
        LoopBackTestInProgress = 1,
        LineIdleTestInProgress = 2,
    }
}
