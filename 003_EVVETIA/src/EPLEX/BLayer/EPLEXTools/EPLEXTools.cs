using System;

namespace EVVETIA.EPLEX.BLayer.EPLEXTools
{
    /// <summary>
    /// The caller of an EPLEX/Wireless server interface; its fields are those of
    /// EVVETIA.GEN.Tools.CSessionAuthenticationInfoBase (004), shared with the monitoring manager (007).
    /// </summary>
    [Serializable]
    public class CSessionAuthenticationInfo : EVVETIA.GEN.Tools.CSessionAuthenticationInfoBase
    {
    }

    /// <summary>
    /// Which kind of name IEPLEXLockManagement.IsNameExist searches for.
    /// </summary>
    [Serializable]
    public enum EPlexNamesToSearch
    {
    }

    /// <summary>
    /// A firmware file handed to IEPLEXLockManagement.InsertFirmwareFile.
    /// </summary>
    [Serializable]
    public class CFirmwareData
    {
    }

    /// <summary>
    /// A note handed to IEPLEXLockManagement.AddNote.
    /// </summary>
    [Serializable]
    public class CNoteData
    {
    }
}
