/*
 * Gives derived classes one shared set of helpers: SQL services and utilities, audit and
 * monitoring managers, a tools object and an event logger. All of them are created in the
 * constructor and can be replaced through public setters. The constructor reads the host
 * application name from the hostAppName app setting, falls back to SYMELOR, and only then creates
 * the logger with that name. SQL and iSQLRet only hold values and have no logic here.
 */
using EVVETIA.GEN.Tools;
using System;
using System.Configuration;
using System.Net.Sockets;

namespace EVVETIA.GEN.Server.Tools
{
    /// <summary>
    /// this class contains SQL services, audit and monitoring managers and the event logger
    /// </summary>
    public class GenericClassBase
    {

        #region Variables

        /// <summary>
        /// Default host name, kept when the hostAppName setting is missing or empty.
        /// </summary>
        private string m_sHostAppName = "SYMELOR";
        private CSqlDbServices m_SqlServices;
        private CSqlDbUtilities m_SqlUtilities;
        private CAuditManager m_AuditManager;
        private CMonitoringManagerBase m_MonitoringManager;
        private LogMessages m_EventLogger;
        private string m_sSQL = String.Empty;
        private int m_iSQLRet = -1;
        private EVVETIATools m_tools;

        public CAuditManager AuditManager
        {
            get { return m_AuditManager; }
            set { m_AuditManager = value; }
        }

        /// <summary>
        /// Hostapplication name wich is writen to db-user table
        /// </summary>
        public string HostApplicationName
        {
            get { return m_sHostAppName; }
            set { m_sHostAppName = value; }
        }

        public int iSQLRet
        {
            get { return m_iSQLRet; }
            set { m_iSQLRet = value; }
        }

        public EVVETIATools EvvetiaTools
        {
            get { return m_tools; }
            set { m_tools = value; }
        }

        public LogMessages LogEvent
        {
            get { return m_EventLogger; }
            set { m_EventLogger = value; }
        }
        
        public string LogName
        {
            // Computed on each read, so with the default name it returns "SYMELOR Log", and it
            // follows later changes to HostApplicationName.
            get { return m_sHostAppName + " Log"; }
        }

        public CMonitoringManagerBase MonitoringManager
        {
            get { return m_MonitoringManager; }
            set { m_MonitoringManager = value; }
        }

        public string SQL
        {
            get { return m_sSQL; }
            set { m_sSQL = value; }
        }

        public CSqlDbServices SqlServices
        {
            get { return m_SqlServices; }
            set { m_SqlServices = value; }
        }

        public CSqlDbUtilities SqlUtilities 
        {
            get { return m_SqlUtilities;}
            set { m_SqlUtilities = value; }
        }

        #endregion

        /// <summary>
        /// evaluates HostApplicationName name and creates objects
        /// </summary>
        public GenericClassBase()
        {
            //create Objects
            m_SqlServices = new CSqlDbServices();
            m_SqlUtilities = new CSqlDbUtilities();
            m_AuditManager = new CAuditManager();
            m_MonitoringManager = new CMonitoringManagerBase();
            m_tools = new EVVETIATools();

            //try get application name from config, if not possible use SYMELOR
            string sApp = null;
            try
            {
                // AppSettingsReader throws InvalidOperationException when the key is absent; that
                // case and an empty value both leave the default name in place.
                sApp = (string)new AppSettingsReader().GetValue("hostAppName", typeof(string));
            }
            catch (InvalidOperationException)
            {
                sApp = null;
            }
            if (sApp != null && sApp != string.Empty)
            {
                // This must happen before the logger below is created, because the logger takes
                // the name only once; changing HostApplicationName later does not rename the
                // existing LogMessages.
                m_sHostAppName = sApp;
            }

            //init LogEvent
            m_EventLogger = new LogMessages(m_sHostAppName);
        }
    }
}
