using EVVETIA.Wireless.BLayer.WirelessTools;
using EVVETIA.EPLEX.BLayer.EPLEXTools;

namespace EVVETIA.Wireless.BLayer.ServerInterface
{
    /// <summary>
    /// Defines the methods exposed via the .NET remoting layer.
    /// </summary>
    public interface IWirelessCommandInterface
    {
        bool SendCommand(CSessionAuthenticationInfo authInfo, CWirelessCommandMessage inCommand);
    }
}    
