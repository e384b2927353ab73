namespace EVVETIA.Wireless.BLayer.WirelessTools
{
  public enum eTimeSyncRequestType
  {
    None,
    //Time sync request is needed.
    TimeSyncRequestOnly,
    //DST transition is needed.
    DSTTransitionOnly,
    //Both time sync request and DST transition are needed.
    TimeSyncAndDSTTransition
  }
}
