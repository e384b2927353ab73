/*
 * Serves as a remotable base that bundles a SQL service object, audit and monitoring managers, a
 * tools helper and an event logger behind settable properties. Both constructors read the
 * "hostAppName" setting, fall back to "ORBIS", and only then create the logger with that name. The
 * parameterless constructor creates every collaborator. The int overload creates only the tools
 * helper and logger, so the other three stay null until their properties are set.
 */
using System;
using System.Configuration;
using System.Data;

namespace EVVETIA.GEN.Server.Tools
{
	public class CMarshalByRefObjectBase:MarshalByRefObject
	{
		string m_sHostAppName = "ORBIS";
		string m_sSQL = string.Empty;
		/// <summary>
		/// Stays -1 until a caller assigns iSQLRet; nothing in this class updates it.
		/// </summary>
		int m_iSQLRet = -1; 
		CSqlDbServices  m_SqlServices;
		CAuditManager m_AuditManager;
		CMonitoringManagerBase m_MonitoringManager; 
		EVVETIA.GEN.Tools.LogMessages m_EventLogger;
		EVVETIA.GEN.Tools.EVVETIATools m_tools; 
		string val = string.Empty;

		public CMarshalByRefObjectBase()
		{
			m_SqlServices = new CSqlDbServices();
			m_AuditManager = new CAuditManager(); 
			m_MonitoringManager = new CMonitoringManagerBase();
			m_tools = new EVVETIA.GEN.Tools.EVVETIATools(); 

			AppSettingsReader GetValue = new AppSettingsReader(); 
			// The value is read only when the key exists; an empty configured value also keeps
			// "ORBIS" because of the check below.
			val = m_tools.IsAppSettingsKeyExists("hostAppName") ? (string)GetValue.GetValue("hostAppName", typeof(string)) : string.Empty;
			if (val != string.Empty)
			{
				m_sHostAppName = val; 
			}

			// The logger gets the name resolved above; changing HostApplicationName later does not
			// rebuild it.
			m_EventLogger = new EVVETIA.GEN.Tools.LogMessages(m_sHostAppName); 

		}

		/// <summary>
		/// Val is never read.
		/// </summary>
		public CMarshalByRefObjectBase(int Val)
		{
			m_tools = new EVVETIA.GEN.Tools.EVVETIATools(); 

			AppSettingsReader GetValue = new AppSettingsReader(); 
			val = m_tools.IsAppSettingsKeyExists("hostAppName") ? (string)GetValue.GetValue("hostAppName", typeof(string)) : string.Empty;
			if (val != string.Empty)
			{
				m_sHostAppName = val; 
			}

			m_EventLogger = new EVVETIA.GEN.Tools.LogMessages(m_sHostAppName); 

		}

		public CAuditManager AuditManager
		{
			get { return m_AuditManager; }
			set { m_AuditManager = value; }
		}

		public string HostApplicationName
		{
			get	    { return m_sHostAppName;}
			set		{m_sHostAppName = value;}
		}

		public int iSQLRet
		{
			get	    { return m_iSQLRet;}
			set		{m_iSQLRet = value;}
		}

		public EVVETIA.GEN.Tools.EVVETIATools EvvetiaTools
		{
			get	{ return m_tools;}
			set	{ m_tools = value; }
		}

		public EVVETIA.GEN.Tools.LogMessages LogEvent
		{
			get		{ return m_EventLogger ;}
			set		{ m_EventLogger = value; }
		}

		public string LogName
		{
			// Derived on each read, e.g. "ORBIS" gives "ORBIS Log", so it follows later
			// HostApplicationName changes.
			get			{ return m_sHostAppName + " Log"; }
		}

		public CMonitoringManagerBase MonitoringManager
		{
			get { return m_MonitoringManager; }
			set { m_MonitoringManager = value; }
		}

		public string SQL
		{
			get	    { return m_sSQL;}
			set		{m_sSQL = value;}
		}

		public CSqlDbServices SqlServices
		{
			get	    { return m_SqlServices;}
			set		{m_SqlServices = value;}
		}

	}
}
