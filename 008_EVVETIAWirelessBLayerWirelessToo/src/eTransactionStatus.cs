/*
 * Transaction states: created and pending stages, then success, failure, timeout and cancellation
 * outcomes.
 */
namespace EVVETIA.Wireless.BLayer.WirelessTools
{
  public enum eTransactionStatus
  {
    None = 0,
    Success,
    Failed,
    Created,
    Pending,
    Pending2Messenger,
    Pending2Hub,
    Pending2Lock,
    Pending2SubPub,
    Cancelled,
    AccessDenied,
    Unable2Deliver,
    NotRespond,
    TimeOut,
    TooLateSuccess,
    TooLateError,
    Completed,
    Pending4GracePeriod,
    // Need confirmation from the lock for Full Lockdown. 
    NeedConfirm, 
    NotSupported,
    Queued,
    CancelledWrongLockModel,
    FailedTXFailure,     
    FailedLowBatt,       
    FailedRejected,      
    FailedDeviceOffline,
    FailedDeviceNotInService,
    AcknowledgeReceived,
    /// <summary>
    /// The members above count up from None at 0 to AcknowledgeReceived at 27, and Pending2PMS is
    /// fixed at 100.
    /// </summary>
    Pending2PMS = 100
  }

}
