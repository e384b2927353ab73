using System;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    /// <summary>
    /// A command handed to IWirelessCommandInterface.SendCommand.
    /// </summary>
    [Serializable]
    public class CWirelessCommandMessage
    {
    }

    /// <summary>
    /// A gateway/router as the gateway wizard describes it (IWirelessInterface configuration, reboot, update).
    /// </summary>
    [Serializable]
    public class CGatewayRouterWizardInfo
    {
    }

    /// <summary>
    /// A lock audit handed to IWirelessInterface.SaveWirelessLockAudit.
    /// </summary>
    [Serializable]
    public class CLockAuditInfo
    {
    }

    /// <summary>
    /// The system's emergency state, returned by IWirelessInterface.GetCurrentSystemState.
    /// </summary>
    [Serializable]
    public class CSystemEmergencyStateMessage
    {
    }

    /// <summary>
    /// The result of an IWirelessWebServiceAPI call.
    /// </summary>
    [Serializable]
    public class CWirelessReturnStatus
    {
    }

    /// <summary>
    /// A door listed by IWirelessWebServiceAPI.GetDoorList.
    /// </summary>
    [Serializable]
    public class CDoorInfo
    {
    }
}
