using System.Linq;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    public enum eGatewayStatus:int
    {
	    OFFLINE,	    // Server established contact and connection was dropped. Implies server attempting to contact gateway currently.
	    ONLINE,		    // Server still online with gateway.
	    COMMISSIONING_PENDING,	// Server Offline with close connection to server still pending.
        UNKNOWN,        // device status unknown, take action to identify something is amiss.
        NOT_REGISTERED, // gateway not registered with master
        IP_DIFFERENT    // gateway IP different from the registered IP in db table.
    };

}
