/*
 * Broad status groups numbered 1000 to 1004, above every eTransactionStatus value.
 */
namespace EVVETIA.Wireless.BLayer.WirelessTools
{
  public enum eTransactionStatusMain
  {
    All = 1000,
    Completed,
    Pending,
    Error,
    Other
  }
}
