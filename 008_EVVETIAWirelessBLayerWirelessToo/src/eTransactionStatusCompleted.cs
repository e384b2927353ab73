/*
 * Final transaction states only. Each explicit value equals the same-named member of
 * eTransactionStatus, so a cast between the two keeps the name; for example, Cancelled is 9 in
 * both.
 */
namespace EVVETIA.Wireless.BLayer.WirelessTools
{
  /// <summary>
  /// Represents all the transaction completed status
  /// </summary>
	public enum eTransactionStatusCompleted
	{
    None = 0,
    Success = 1,
    Failed = 2,
    Cancelled = 9,
    AccessDenied = 10,
    Unable2Deliver = 11,
    NotRespond = 12,
    TimeOut = 13,
    TooLateSuccess = 14,
    TooLateError = 15,
    Completed = 16,
    NotSupported = 19,
    CancelledWrongLockModel = 21,
    FailedTXFailure = 22,
    FailedLowBatt = 23,
    FailedRejected = 24
	}
}
