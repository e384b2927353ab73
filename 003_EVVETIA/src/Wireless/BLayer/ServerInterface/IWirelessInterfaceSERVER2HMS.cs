using EVVETIA.GEN.Tools;

namespace EVVETIA.Wireless.BLayer.ServerInterface
{
    public interface IWirelessInterfaceSERVER2HMS
	{
        /// <summary>
        /// Allows the SERVER to send a PQueueObject to the HMS
        /// </summary>
        EVVETIATools.eMonRetCodes SendPQueueObjectToHMS(PQueueObject PQueueMsg);      

        bool EnableHMSUSBCommunication(bool bEnable);

        bool IsHMSServiceActive();
	}
}
