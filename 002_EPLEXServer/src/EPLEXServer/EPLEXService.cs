/*
 * The "EPLEX Server" Windows service (HMS checks that a service of this name runs before it forwards
 * anything). OnStart reads where to listen for HMS from the config file, creates the event router and
 * starts the HMS_Listener; OnStop stops the listener.
 */
using System;
using System.Configuration;
using System.ServiceProcess;
using EVVETIA.Wireless.BLayer.ServerImplementators;

namespace EPLEXServer
{
    public class EPLEXService : ServiceBase
    {
        // Where HMS forwards the gateway messages (HMS: ExternalServiceIP / ExternalServiceCommunicationPort).
        // The address is also the subject of the server certificate that HMS_Listener looks for.
        public static string hmsListenIP = "127.0.0.1";
        public static int hmsListenPort = 6000;

        // Every message HMS forwards ends here
        public static CMesgEventsRouter CMesgEventsRouterObj;

        private HMS_Listener hmsListener;

        public EPLEXService()
        {
            ServiceName = "EPLEX Server";
        }

        protected override void OnStart(string[] args)
        {
            if (ConfigurationManager.AppSettings["HMSListenIP"] != null)
                hmsListenIP = ConfigurationManager.AppSettings["HMSListenIP"];

            if (ConfigurationManager.AppSettings["HMSListenPort"] != null)
                hmsListenPort = Convert.ToInt32(ConfigurationManager.AppSettings["HMSListenPort"]);

            CMesgEventsRouterObj = new CMesgEventsRouter();
            hmsListener = new HMS_Listener();
        }

        protected override void OnStop()
        {
            if (hmsListener != null)
                hmsListener.Dispose();
        }
    }
}
