/*
 * Marks a transaction record as a request, a device, or neither.
 */
namespace EVVETIA.Wireless.BLayer.WirelessTools
{
	public enum eTransactionDBType
	{
    None=0,
		TransactionRequest=1,
		TransactionDevice,
	}
}
