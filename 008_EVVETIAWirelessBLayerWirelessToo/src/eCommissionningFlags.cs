namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    public enum eCommissionningFlags:int
    {
        DisableCLI          = 0x01, /**< To avoid local access to CLI for Network Address programming and configuration.
                                         This takes affect only when CLI is turned ON */
        IgnoreRecommission  = 0x02, /**< To Indicate recommissionning is not requored. */
        EncryptTCP          = 0x04, /**< To Maintain the encrypted TCP state. */
        RebootImmediately   = 0x08, /**< Device reboot immediately, mainly to test failed state. */
        ZBUseForm           = 0x10,  /**< Use form instead of startup  */
        ZBScanFormExtID     = 0x20,
    }
}
