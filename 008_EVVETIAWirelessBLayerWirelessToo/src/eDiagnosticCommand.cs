/*
 * Diagnostic commands, numbered 0 to 4 in declaration order.
 */
namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    public enum eDiagnosticCommand:int
    {
        CancelTest = 0,
        StartLoopBackTest,
        StartLineIdleTest,
        RetrieveTraceLog,
        TestStatus,
    }
}
