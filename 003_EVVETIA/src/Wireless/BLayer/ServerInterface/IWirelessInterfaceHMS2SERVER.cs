using System;
using EVVETIA.GEN.Tools;

namespace EVVETIA.Wireless.BLayer.ServerInterface
{
    public interface IWirelessInterfaceHMS2SERVER
    {
        /// <summary>
        /// Allows HMS to send a PQueueObject to the Server
        /// </summary>
        EVVETIATools.eMonRetCodes SendPQueueObjectToServer(PQueueObject PQueueMsg);

        /// <summary>
        /// returns the server's build version
        /// </summary>
        /// <param name="sServerVersion">Version of the server</param>
        bool GetServerVersion(ref string sServerVersion);

        bool Test();
    }
}
