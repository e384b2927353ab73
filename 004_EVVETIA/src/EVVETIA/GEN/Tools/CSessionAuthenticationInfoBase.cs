using System;

namespace EVVETIA.GEN.Tools
{
    /// <summary>
    /// Who calls a server interface: operator, client and its session ticket. Moved here from a nested
    /// class of 007's CMonitoringManagerBase so that 003's CSessionAuthenticationInfo (which references
    /// 004 and 008, not 007) can derive from it.
    /// </summary>
    [Serializable]
    public class CSessionAuthenticationInfoBase
    {
        public UInt32 OperatorID;
        public UInt64 OperatorType;
        public UInt64 ClientID;
        public UInt64 ClientType;
        public UInt64 SessionTicket;
        public UInt32 SiteID;
        public String Workstation;
    }
}
