/*
 * Collects shared helpers used across the suite: turning server references into computer names,
 * checking processes and Windows services, editing appSettings entries in XML config files,
 * converting database values that may be DBNull, validating DataTables and DataSets, and a
 * mutex-guarded debug log. Debug logging depends on a static flag that only the EVVETIATools
 * constructor sets from the WriteDebugInfoFile setting, so WriteToDebugFile writes nothing until
 * an instance has been constructed. WinOSUtils turns Environment.OSVersion into a readable Windows
 * name and, as a side effect of getOSInfo, records the version and bitness in its public fields.
 * CWSEHeaderInfoUtil starts from fixed defaults and overwrites its outbound header fields from
 * appSettings when LoadFromConfigFile is called. The nested enums define status and return codes
 * whose numeric values are shared between clients and services.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Xml;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Net;
using System.Net.NetworkInformation;
using System.Diagnostics;

//For Drawing
using System.Drawing;

//For Mutex
using System.Threading;


namespace EVVETIA.GEN.Tools
{

    /// <summary>
    /// Instance methods depend on the process configuration and on the host they run on, while the
    /// static members share one debug flag and one mutex across every instance and thread in the
    /// process.
    /// </summary>
    public class EVVETIATools
    {
        #region Common Constructors

        /// <summary>
        /// Every construction rereads WriteDebugInfoFile and overwrites the shared static flag, so
        /// the most recently built instance decides debug logging for the whole process, and any
        /// failure while reading configuration turns logging off.
        /// </summary>
        public EVVETIATools()
        {
            try
            {
                // A missing key reads as null, so the null test comes first; any value other than
                // exactly "1", such as "true" or " 1", leaves logging off.
                if (System.Configuration.ConfigurationManager.AppSettings["WriteDebugInfoFile"]!= null &&
                    System.Configuration.ConfigurationManager.AppSettings["WriteDebugInfoFile"] == "1")
                {
                    bWriteDebugInfo = true;
                }
                else
                    bWriteDebugInfo = false;
            }
            catch (Exception e)
            {
                bWriteDebugInfo = false;
            }
        }
        #endregion

        #region WSE Serialization data structures

        //WSE
        [Serializable()]
        public enum eSymelorProductLine
        {
            /// <summary>
            /// Members take implicit values from 0 in declaration order, so None is 0 and inserting
            /// a member anywhere but the end shifts the numeric value of every later member.
            /// </summary>
            None,
            Atlas,
            Saflok,
            Eplex,
            Oracode,
            MultiHousing,
            eDATA
        }

        //WSE
        [Serializable()]
        public enum eClientType
        {
            /// <summary>
            /// Here none comes last at value 6, unlike the product line enum where None is 0, so an
            /// unset eClientType field holds WindowsClient rather than none; the same holds for the
            /// status, object type and return code enums below.
            /// </summary>
            WindowsClient,
            MUClient,
            WebClient,
            MonitoringClient,
            PMSClient,
            EncoderClient,
            none,
            AdminClient,
            PICClient
        }

        [Serializable()]
        public enum eClientStatus
        {
            LoggedIn,
            LoggedOut,
            WaitingServiceResponse,
            NotAvailable,
            none,
            ServerNotAvailable,
            Problem
        }

        [Serializable()]
        public enum eObjectType
        {
            PMSObject,
            EncoderObject,
            WebClientObject,
            WinClientObject,
            none
        }

        [Serializable()]
        public enum eTransStatus
        {
            /// <summary>
            /// Values are explicit and not in declaration order: success is 0, pending 1 and
            /// created 2, so comparisons and stored codes must use these numbers rather than member
            /// position.
            /// </summary>
            TransCreated = 2,
            TransPending = 1,
            TransCompletedSuccess = 0,
            TransCompletedError = 3,
            TransCanceled = 4,
            TransAccessDenied = 5,
            none = 6,
            TransPendingRemoveCard = 7,
            TransPendingCardReadEncStarted = 8,
            TransCompletedError_InvalidCardType_Mini = 9,
            TransCompletedError_InvalidCardType_1K = 10,
            TransCompletedError_InvalidCardTypeClassicSecurity = 11,
            TransCompletedError_InvalidCardTypeHighSecurity = 12,
            /// <summary>
            /// 13 is the highest code and 6 is taken by none, so a new status needs a number above
            /// 13.
            /// </summary>
            TransTimeout = 13
        }

        [Serializable()]
        public enum eObjStatus
        {
            Ready,
            LoggedIn,
            LoggedOut,
            ProcReq,
            TimedOut,
            Reseting,
            Faulty,
            Busy,
            none,
            /// <summary>
            /// Implicit numbering puts none at 8, Starting at 9 and the two ProcReq substates at 10
            /// and 11, so states added after none did not shift the earlier values.
            /// </summary>
            Starting,
            ProcReqRemoveCard,
            ProcReqCardReadEncStarted
        }

        [Serializable()]
        public enum eMonRetCodes
        {
            Success,
            Failed,
            Registered,
            NotRegistered,
            Denied,
            ResourceIsProcessingRequest,
            NotReady,
            NoRequestMade,
            EncoderNotRegistered,
            ClientNotRegistered,
            TransNotRegistered,
            AdminNotRegistered,
            PMSNotRegistered,
            none,
            /// <summary>
            /// none is 13, and SessionTicketExpired and DeniedMaxLogins follow it at 14 and 15.
            /// </summary>
            SessionTicketExpired,
            DeniedMaxLogins,
            InvalidSessionTicket,
            UnmanagedError,
            ObjectExistButLoggedOut,
            ClientStatusNotAvailable,
            Invalid
        }

        [Serializable()]
        public enum eWinAppType
        {
            SystemSettings,
            MonitoringManager,
            AccessOrganizer,
            UserPasswords,
            HotelConfigurator,
            none,
            DBManagement,
            NetworkHardwareSetup,
            /// <summary>
            /// WinSuite is pinned at 18 while the members before it run implicitly from
            /// SystemSettings at 0 to NetworkHardwareSetup at 7, leaving 8 to 17 unnamed.
            /// </summary>
            WinSuite = 18
        }

        [Serializable()]
        public enum SQLServerType
        {
            /// <summary>
            /// IsSqlServerRunning maps both versions to the same process name, while
            /// IsSqlAgentRunning maps them to different agent process names; none matches no case
            /// in either method.
            /// </summary>
            SQLServer2000,
            SQLServer2005,
            none
        }

        #region eRFIDEncodingTypes Enum
        /// <summary>
        /// Codes are fixed explicitly from 0 to 3, so stored encoding types keep their meaning even
        /// if members are reordered.
        /// </summary>
        [Serializable()]
        public enum eRFIDEncodingTypes
        {
            /// <summary>
            /// Does not support RF access. (mag stripe only)
            /// </summary>
            None = 0,
            /// <summary>
            /// 32 bit random key, known as Legacy Encoding on the DD, though known as Type1 or EVVETIA32 Encoding on PMS's (Type1 is new description)
            /// </summary>
            Legacy = 1,
            /// <summary>
            /// 32 bit random with 32 bit fingerprint used for verification., known as Type1 or EVVETIA64 Encoding on PMS's.
            /// </summary>
            Type1 = 2,
            /// <summary>
            /// Touch Plus encoding, 32 bit random with 32 bit fingerprint used for verification, plus Time Zone check, and Emergency Door check. known as Type2 or Touch Plus Encoding on PMS's.
            /// </summary>
            Type2 = 3
        }
        #endregion

        #endregion

        #region Common attributes

        /// <summary>
        /// Shared by all instances and threads; it starts false, changes only in the constructor,
        /// and WriteToDebugFile reads it without holding the mutex.
        /// </summary>
        private static bool bWriteDebugInfo = false;

        //Create the Mutex variable.
        private static Mutex mutexLogObj = new Mutex();
        #endregion

        #region Common Functions
        /// <summary>
        /// Gets the computer name from the provided IP Address
        /// </summary>
        /// <param name="val">string: IP Address</param>
        /// <returns>string: Computer Name</returns>
        public string GetComputerName(string val)
        {
            // Turns a server reference into an upper-case host name: an instance suffix after a
            // backslash is cut off, local aliases become this machine's name, and a dotted name or
            // IP address is resolved through DNS and shortened to its first label; a name with no
            // dot is returned as given, without changing its case.
            string CompName = string.Empty;
            IPHostEntry ipHostInfo;
            try
            {
                CompName = val;
                // Strip the instance name, the format is COMPUTERNAME\INSTANCE1
                if (CompName.Contains("\\"))
                {
                    char[] endChar = "\\".ToCharArray();
                    // Everything from the first backslash onward is removed, e.g.
                    // "SRV01\INSTANCE1" becomes "SRV01".
                    CompName = val.Remove(val.IndexOfAny(endChar, 0));
                }
                // Both sides are upper-cased, so alias matching ignores case; "." has no case and
                // is compared as it is.
                if (CompName.ToUpper() == "127.0.0.1".ToUpper() || CompName.ToUpper() == "local".ToUpper() ||
                    CompName.ToUpper() == "(local)".ToUpper() || CompName.ToUpper() == ".")
                    CompName = SystemInformation.ComputerName.ToUpper();
                else
                    if (CompName.Contains("."))
                    {
                        // Any dotted value, whether an IPv4 address or a fully qualified name,
                        // triggers a DNS lookup, so an unknown host or an unreachable DNS server
                        // raises an exception that the catch passes back to the caller.
                        ipHostInfo = Dns.GetHostEntry(CompName);
                        char[] periodChar = ".".ToCharArray();
                        string dummyString = (string)ipHostInfo.HostName;
                        string[] computerName = null;
                        // After the loop computerName holds the split with a count of 10, and
                        // element 0 is the text before the first period, e.g. host name
                        // "srv01.hotel.local" yields "SRV01".
                        for (int i = 1; i <= 10; i++)
                            computerName = dummyString.Split(periodChar, i);
                        CompName = computerName[0].ToUpper();
                    }
            }
            catch (Exception e)
            {
                throw e;
            }
            return CompName;
        }
        /// <summary>
        /// Gets the computer name from the provided IP Address
        /// </summary>
        /// <param name="val">string: IP Address</param>
        /// <returns>string: Computer Name</returns>
        public  string GetSqlServerName(string val)
        {
            // Replaces local aliases inside a full server reference with this machine's name in
            // upper case and keeps any instance part; matching is case-sensitive, and each test
            // and each Replace works on the unchanged val, so when several tests match the last
            // one decides the result, e.g. for "(local)\INSTANCE1" both "local" and "(local)"
            // match and the "(local)" replacement gives "MACHINE\INSTANCE1", where MACHINE is this
            // computer's name.
            string serverName = string.Empty;
            string search = string.Empty;
            try
            {
                serverName = val;

                search = "127.0.0.1";
                if (val.Contains(search))
                    serverName = val.Replace(search, SystemInformation.ComputerName.ToUpper());

                search = "local";
                if (val.Contains(search))
                    serverName = val.Replace(search, SystemInformation.ComputerName.ToUpper());

                search = "(local)";
                if (val.Contains(search))
                    serverName = val.Replace(search, SystemInformation.ComputerName.ToUpper());

                search = ".";
                if (val == search || val.StartsWith(search + "\\"))
                    serverName = SystemInformation.ComputerName.ToUpper() + val.Substring(search.Length);
            }
            catch (Exception e)
            {
                throw e;
            }
            return serverName;
        }
        /// <summary>
        /// Verifies if connection to sql server is possible
        /// </summary>
        /// <param name="val">string: hostname or ip</param>
        /// <returns>bool</returns>
        public bool VerifyNetworkConnection(string val)
        {
            // Returns true at once for the local aliases; otherwise it sends one ICMP echo with
            // Ping's default timeout and returns true only for an IPStatus.Success reply, so a
            // timeout or an unreachable status gives false.
            bool retCode = false;
            try
            {
                if (val.ToUpper() == "127.0.0.1".ToUpper() || val.ToUpper() == "local".ToUpper() ||
                    val.ToUpper() == "(local)".ToUpper() || val.ToUpper() == ".")
                    return true;

                using (Ping ping = new Ping())
                {
                    PingReply reply = ping.Send(val);
                    if (reply.Status == IPStatus.Success)
                        retCode = true;
                }
            }
            catch (Exception e)
            {
                // Any exception, including one from a null val, an unresolvable host name or a
                // PingException, is replaced by ConfigFileException carrying the original
                // exception text, so callers must catch that type rather than the network
                // exceptions.
                String errMsg = "Verify that ACSNetEplex.exe.config -- RemoteHostUri\n contains the E-Plex Server IP Address and port number\n" + e.ToString();
                throw new ConfigFileException(errMsg);
            }
            return retCode;
        }
        /// <summary>
        /// Checks if SQLServerInstance SQL Server service is running
        /// </summary>
        /// <param name="SqlServerName">string: Name of the instance</param>
        /// <param name="SqlServerType">eSQLServerType: 2000 or 2005 </param>
        /// <returns>bool</returns>
        public bool IsSqlServerRunning(string SqlServerName, SQLServerType SqlServerType)
        {
            // Lists processes by name on the machine named by SqlServerName, which is used as a
            // machine name and not as an instance name, and reports true only when exactly one
            // matches; no match, two running instances, an unreachable machine or any exception
            // all give false.
            Process[] proc;
            bool isRunning = false;
            string processName = string.Empty;

            try
            {
                switch (SqlServerType)
                {
                    case SQLServerType.SQLServer2000:
                        // Both versions map to the same process name, so the type argument does
                        // not change the result; with none, processName stays empty.
                        processName = "sqlservr";
                        break;
                    case SQLServerType.SQLServer2005:
                        processName = "sqlservr";
                        break;
                }

                proc = Process.GetProcessesByName(processName, SqlServerName);
                if (proc.Length == 1)
                    isRunning = true;
            }
            catch { }

            return isRunning;
        }

        /// <summary>
        /// Checks if SQLServer SQL Server Agent is running
        /// </summary>
        /// <param name="SqlServerName">string: Name of the instance</param>
        /// <param name="SqlServerType">eSQLServerType: 2000 or 2005 </param>
        /// <returns>bool</returns>
        public bool IsSqlAgentRunning(string SqlServerName, SQLServerType SqlServerType)
        {
            // Uses the same exactly-one rule and silent failure as IsSqlServerRunning, but the
            // process name depends on the type: sqlagent for 2000 and sqlagent90 for 2005.
            Process[] proc;
            bool isRunning = false;
            string processName = string.Empty;
            try
            {
                switch (SqlServerType)
                {
                    case SQLServerType.SQLServer2000:
                        processName = "sqlagent";
                        break;
                    case SQLServerType.SQLServer2005:
                        processName = "sqlagent90";
                        break;
                }

                proc = Process.GetProcessesByName(processName, SqlServerName);
                if (proc.Length == 1)
                    isRunning = true;
            }
            catch { }

            return isRunning;
        }
        /// <summary>
        /// IsServiceRunning
        /// </summary>
        /// <param name="serviceName">The service name to check</param>
        /// <returns>true is found, false otherwise</returns>       
        public bool IsServiceRunning(string serviceName)
        {
            // Works in two passes: the services installed on the local machine are searched for an
            // exact, case-sensitive ServiceName match, then a new ServiceController for that name
            // reads the current status; only Running gives true, so stopped, paused and pending
            // services return false, as does any exception.
            bool found = false;
            ServiceController srv = null;
            try
            {
                ServiceController[] services = ServiceController.GetServices(".");

                // Get all services installed
                foreach (ServiceController service in services)
                {
                    if (service.ServiceName == serviceName)
                    {
                        found = true;
                        break;
                    }
                }
                if (found)
                {
                    // Check status
                    srv = new ServiceController();
                    srv.ServiceName = serviceName;
                    // Refresh makes the controller read the service status now, before Status is
                    // compared by its enum name text.
                    srv.Refresh();
                    if (srv.Status.ToString() != "Running")
                        found = false;
                }
            }
            catch
            {
                found = false;
            }
            return found;
        }
        /// <summary>
        /// Determines if there's only one instance running
        /// </summary>
        /// <returns>bool: true if there's only one instance</returns>
        public bool OnlyOneInstance()
        {
            // The process list includes the current process, so a count of 1 means no other
            // process shares its name; any process with the same name counts, wherever its
            // executable is located.
            Process currentProcess;
            Process[] thisProcess;
            bool onlyOneInstance = true;

            currentProcess = Process.GetCurrentProcess();
            thisProcess = Process.GetProcessesByName(currentProcess.ProcessName);

            if (thisProcess.Length > 1)
                onlyOneInstance = false;

            return onlyOneInstance;
        }

        /// <summary>
        /// Returns an assembly's file version.
        /// </summary>
        /// <returns>The file version of this winclient executable</returns>
        public string GetFileVersion()
        {
            // Reads the version resource of the entry executable through
            // Application.ExecutablePath, not of the assembly holding this class, so the result
            // depends on which application loaded the library.
            string path = string.Empty;
            FileVersionInfo _fileVerInfo = null;

            //retrieve the path name to the executable app file
            path = Application.ExecutablePath;

            //retrieve the FileVersionInfo object for the executable
            _fileVerInfo = FileVersionInfo.GetVersionInfo(path);

            return _fileVerInfo.FileVersion;

        }

        /// <summary>
        /// Returns an assembly's product version
        /// </summary>
        /// <returns>The product version of this assembly</returns>
        public string GetProductVersion()
        {
            // Uses the same source as GetFileVersion, returning the product version text instead.
            string path = string.Empty;
            FileVersionInfo _fileVerInfo = null;

            //retrieve the path name to the executable app file
            path = Application.ExecutablePath;

            //retrieve the FileVersionInfo object for the executable
            _fileVerInfo = FileVersionInfo.GetVersionInfo(path);

            return _fileVerInfo.ProductVersion;
        }

        /// <summary>
        /// Returns an assembly's major and minor product version
        /// </summary>
        /// <returns>The major and minor product version of this assembly</returns>
        public string GetTopVersion()
        {
            string path = string.Empty;
            FileVersionInfo _fileVerInfo = null;

            //retrieve the path name to the executable app file
            path = Application.ExecutablePath;

            //retrieve the FileVersionInfo object for the executable
            _fileVerInfo = FileVersionInfo.GetVersionInfo(path);

            return _fileVerInfo.ProductMajorPart.ToString() + "." + _fileVerInfo.ProductMinorPart.ToString();
        }

        /// <summary>
        /// Loads the parameters from the SQLCommand
        /// </summary>
        /// <param name="sqlCmd">SqlCommand: Sql Command</param>
        /// <returns>SqlParameter[]: Sql Parameters within SqlCommand</returns>
        public  SqlParameter[] LoadSqlParameters(SqlCommand sqlCmd)
        {
            // Copies the command's parameter references into an array in collection order, so a
            // command with no parameters gives an empty array; the objects are the same ones held
            // by sqlCmd's collection, so adding them to another command requires removing them
            // from this one first.
            int nbParams = sqlCmd.Parameters.Count;
            SqlParameter[] allParams = new SqlParameter[nbParams];

            for (int i = 0; i < nbParams; i++)
                allParams[i] = sqlCmd.Parameters[i];

            return allParams;
        }
        /// <summary>
        /// Validates that a given string exist in a datatable column
        /// </summary>
        /// <param name="val">string: value to find</param>
        /// <param name="dt">Datatable: table that must contains val</param>
        /// <param name="col">string: Column in which dat must find val</param>
        /// <returns>bool: true if exist</returns>
        public bool ValidateText(string val, DataTable dt, string col)
        {
            // Linear scan that stops at the first row whose col value, converted with ToString,
            // equals val exactly with an ordinal, case-sensitive comparison; a column name that
            // does not exist throws from the row indexer, and an empty table returns false.
            bool validate = false;

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (val == dt.Rows[i][col].ToString())
                {
                    validate = true;
                    break;
                }
            }

            return validate;
        }
        /// <summary>
        /// Validates that a given string exist in an ArrayList
        /// </summary>
        /// <param name="val">string: value to validate that it exist in arrayVal</param>
        /// <param name="arrayVal">ArrayList: array that contains the values</param>
        /// <returns>bool: true if val exist in the array</returns>
        public bool ValidateText(string val, ArrayList arrayVal)
        {
            // Uses the same exact comparison over the list; a null element throws from ToString
            // before any later element is checked, and an empty list returns false.
            bool validate = false;
            for (int i = 0; i < arrayVal.Count; i++)
            {
                if (val == arrayVal[i].ToString())
                {
                    validate = true;
                    break;
                }
            }
            return validate;
        }

        /// <summary>
        /// Clean a string to make it in correct format when passed to sql command.
        /// Changes all single quotes for double single quotes
        /// </summary>
        /// <param name="strToFormat">string: The string to format</param>
        /// <returns>string</returns>
        public  string FormatStringForSQL(string strToFormat)
        {
            // Doubles each single quote so the text can sit inside a quoted SQL literal, e.g.
            // O'Neil becomes O''Neil; a null input throws.
            return strToFormat.Replace("'", "''");
        }

        /// <summary>
        /// This function add App Settings into an app config file
        /// If the key already exists in the config file it will be replaced.
        /// </summary>
        /// <param name="configFile">string: path and config file name</param>
        /// <param name="key">string: Key name</param>
        /// <param name="value">string: Key value</param>
        /// <returns>bool: true if write the setting was successful or false if failed</returns>
        public  bool WriteAppSettingsInConfigFile(string configFile, string key, string value)
        {
            // Loads the file at BaseDirectory + configFile, updates the value attribute of the add
            // element for the key or appends a new add element under appSettings, then saves the
            // whole document; any failure, such as a missing file, no appSettings node or a
            // read-only file, is swallowed and reported as false.
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver set, external resources referenced by the file are not fetched
            // during Load.
            xmlDoc.XmlResolver = null;
            bool isWritten = false;

            try
            {
                // The path is joined by plain concatenation, so configFile is taken relative to
                // the application folder.
                string appConfigFilePath = AppDomain.CurrentDomain.BaseDirectory + configFile;

                xmlDoc.Load(appConfigFilePath);
                XmlNode myNode = xmlDoc.SelectSingleNode("//appSettings");
                // The key is placed into the XPath text between single quotes, so a key containing
                // a single quote makes an invalid expression, which the catch turns into false.
                XmlElement childElem = (XmlElement)myNode.SelectSingleNode(string.Format("add[@key='{0}']", key));

                if (childElem != null)
                {
                    // if key exist change it
                    childElem.SetAttribute("value", value);
                }
                else
                {
                    // if key does not exist add new setting to config file
                    childElem = xmlDoc.CreateElement("add");
                    childElem.SetAttribute("key", key);
                    childElem.SetAttribute("value", value);
                    myNode.AppendChild(childElem);
                }
                // Save rewrites the file in place; if configFile is this process's own config,
                // ConfigurationManager.AppSettings keeps its cached values, so
                // IsAppSettingsKeyExists can still return the old values.
                xmlDoc.Save(appConfigFilePath);
                isWritten = true;
            }
            catch { }

            return isWritten;
        }

        /// <summary>
        /// This function deletes an App Setting from an app config file.
        /// If the key exists in the config file it will be removed.
        /// </summary>
        /// <param name="configFile">string: path and config file name</param>
        /// <param name="key">string: Key name</param>
        /// <returns>bool: true if deletion of the setting was successful or false if failed</returns>
        public  bool DeleteAppSettingsInConfigFile(string configFile, string key)
        {
            // Follows the same load, lookup and save steps as WriteAppSettingsInConfigFile; the
            // file is saved and true is returned even when the key was not there, so true means
            // the file was rewritten, not that a setting was removed.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            bool isWritten = false;

            try
            {
                // Get config file full path and name
                string appConfigFilePath = AppDomain.CurrentDomain.BaseDirectory + configFile;
                // Open config file
                xmlDoc.Load(appConfigFilePath);
                // Search for the appSettings node
                XmlNode myNode = xmlDoc.SelectSingleNode("//appSettings");
                // Locate the element that needs to be deleted
                XmlElement childElem = (XmlElement)myNode.SelectSingleNode(string.Format("add[@key='{0}']", key));
                // Check if there is one with the same name, if so delete it
                if (childElem != null)
                {
                    myNode.RemoveChild(childElem);
                }
                // Save config file
                xmlDoc.Save(appConfigFilePath);
                isWritten = true;
            }
            catch { }

            return isWritten;
        }
        /// <summary>
        /// This function retrieves the value of a key located in a route config file.
        /// </summary>
        /// <param name="configFile">string: path and config file name</param>
        /// <param name="key">string: Key name</param>
        /// <returns>string: value of the key</returns>
        public  string GetKeyValueFromConfigFile(string configFile, string key)
        {
            // The value is read from the appSettings of the given config file; a missing key, an
            // empty value or any failure returns string.Empty.
            string keyValue = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(key))
                    return keyValue;

                //If no absolute path is in file
                configFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, configFile);
                ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
                fileMap.ExeConfigFilename = configFile;
                Configuration config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
                KeyValueConfigurationElement objValue = config.AppSettings.Settings[key];
                if (objValue != null && objValue.Value != null)
                    keyValue = objValue.Value;
            }
            catch
            {
                keyValue = string.Empty;
            }
            return keyValue;
        }
        /// <summary>
        /// This function determines if the key is in config file
        /// </summary>
        /// <param name="strKey">string: key name</param>
        /// <returns>bool: true if key is in the config file</returns>
        public  bool IsAppSettingsKeyExists(string strKey)
        {
            // A key that is present but has an empty value counts as missing, because the test is
            // on the value and not on whether the key exists.
            System.Collections.Specialized.NameValueCollection objConfigSet = ConfigurationManager.AppSettings;
            return !(string.IsNullOrEmpty(objConfigSet[strKey]));
        }
        #endregion


        #region Common Static Function
        /// <summary>
        /// This function checks for an empty string
        /// </summary>
        /// <param name="stringToCheck">string: string to validate</param>
        /// <returns>returns true if the string is empty</returns>
        public static Boolean IsStringNullOrEmpty(string stringToCheck)
        {
            // Gives the same result as string.IsNullOrEmpty: true for null or zero length, while a
            // string of only spaces returns false.
            Boolean bReturnValue = true;

            if (stringToCheck != null && stringToCheck.Length > 0)
            {
                bReturnValue = false;
            }
            return bReturnValue;
        }
        /// <summary>
        /// This function calculates end Value from inputs
        /// </summary>
        /// <param name="start">int: start value</param>
        /// <param name="inc">int: increment value</param>
        /// <param name="nbDoors">int: number of object value</param>
        /// <returns>returns calculated end Value</returns>
        public static int GetEndOfRange(int start, int inc, int nbDoors)
        {
            // Value of the last of nbDoors evenly spaced numbers, e.g. start 101, inc 2 and
            // nbDoors 5 give 101 + 4 * 2 = 109; nbDoors 1 gives start, nbDoors 0 gives start -
            // inc, and the code makes no overflow check.
            return start + (nbDoors - 1) * inc;
        }


        /// <summary>
        /// Removes every occurrence of the nine characters that Windows reserves in file names and
        /// keeps everything else, e.g. "Room 12/A:B?" becomes "Room 12AB"; control characters,
        /// reserved device names and trailing dots or spaces are left in place, and a null name
        /// throws.
        /// </summary>
        public static string ClearStringForFileSystem(string fileName)
        {

            //Windows reserved characters

            if (fileName.IndexOf(@"\") != -1) fileName = fileName.Replace(@"\", "");
            if (fileName.IndexOf(@"/") != -1) fileName = fileName.Replace(@"/", "");
            if (fileName.IndexOf(@":") != -1) fileName = fileName.Replace(@":", "");
            if (fileName.IndexOf(@"*") != -1) fileName = fileName.Replace(@"*", "");
            if (fileName.IndexOf(@"?") != -1) fileName = fileName.Replace(@"?", "");
            if (fileName.IndexOf("\"") != -1) fileName = fileName.Replace("\"", "");
            if (fileName.IndexOf(@"<") != -1) fileName = fileName.Replace(@"<", "");
            if (fileName.IndexOf(@">") != -1) fileName = fileName.Replace(@">", "");
            if (fileName.IndexOf(@"|") != -1) fileName = fileName.Replace(@"|", "");

            return fileName;
        }


        /// <summary>
        /// This function finds the highest value contained in dataTable's column
        /// </summary>
        /// <param name="currentTable">DataTable: the DataTable</param>
        /// <param name="columnName">String: the column in which we want to find the highest value</param>
        /// <returns></returns>
        public static int GetMaxFromTableColumn(DataTable currentTable, String columnName)
        {
            // Starts from 0, so negative values never win, and a null table, an empty table or an
            // empty column name returns 0.
            int returnValue = 0;

            if (currentTable != null && !IsStringNullOrEmpty(columnName))
            {
                int currentvalue;

                foreach (DataRow currentRow in currentTable.Rows)
                {
                    try
                    {
                        // DBNull values are skipped; the first value that Convert.ToInt32
                        // rejects, such as non-numeric text, or a column that does not exist,
                        // ends the scan and keeps the maximum found so far, e.g. rows 3, 7, "x", 9 give 7.
                        if (currentRow[columnName] == DBNull.Value) continue;
                        currentvalue = Convert.ToInt32(currentRow[columnName]);
                        if (currentvalue > returnValue) returnValue = currentvalue;
                    }
                    catch
                    {
                        break/*If a conversion error appears, I stop the loop*/;
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Writes trace of date+time & a message.
        /// </summary>
        /// <param name="sIN">string: trace message</param>
        public static void WriteTrace(string sIN)
        {
        }
        /// <summary>
        /// Writes debug info to a file
        /// </summary>
        /// <param name="sMessage">string: the debug info</param>
        public static void WriteToDebugFile(string sMessage)
        {
            // Does nothing unless the static flag was set by a EVVETIATools constructor;
            // otherwise each call holds the mutex while it opens DebugInfo.txt, writes a timestamp
            // line and then the message followed by a blank line, and closes the file, so entries
            // written through this method by different threads do not interleave.
            if (bWriteDebugInfo)
            {
                // An unnamed Mutex is local to this process, so other processes writing the same
                // file are not serialised by it, and ReleaseMutex in finally must run on the same
                // thread that waited.
                mutexLogObj.WaitOne();

                try
                {
                    CLogTextFile debugFile = null;
                    debugFile = new CLogTextFile();

                    OperatingSystem osInfo = System.Environment.OSVersion;
                    System.Version osVersion = osInfo.Version;
                    if (osInfo.Platform == PlatformID.Win32NT)
                    {
                        // Major version 6 selects the common application data folder and 3 to 5
                        // select the application folder; any other major version, or a platform
                        // that is not NT, leaves FileDirectory at whatever value CLogTextFile
                        // starts with.
                        switch (osVersion.Major)
                        {
                            case 6:
                                debugFile.FileDirectory = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                                break;
                            case 5:
                            case 4:
                            case 3:
                                debugFile.FileDirectory = AppDomain.CurrentDomain.BaseDirectory;
                                break;
                        }
                    }

                    debugFile.FileName = "DebugInfo.txt";
                    debugFile.AccessMode = CLogTextFile.eOpenMode.Write;
                    debugFile.Open();

                    string dayFormat = "d-M-yyyy H:mm:s.fff";
                    debugFile.WriteLine("Current Date/Time: " + DateTime.Now.ToString(dayFormat));


                    debugFile.WriteLine(sMessage + "\r\n");
                    debugFile.Close();
                }
                catch (UnauthorizedAccessException)
                {
                    //Do nothing.
                }
                catch (Exception ex)
                {
                    // Permission failures are ignored, while any other failure is wrapped and
                    // passed to the caller after finally has released the mutex.
                    throw new Exception("WriteToDebugFile Exception: ", ex);
                }
                finally
                {
                    mutexLogObj.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Builds the log file directory based on the OS version (no file extension here)
        /// </summary>
        /// <param name="directory">string by reference</param>
        public static void GetLogFileDirByOSVersion(ref string directory)
        {
            // Applies the same major-version rule as WriteToDebugFile; for other versions or
            // platforms that are not NT, directory keeps the value the caller passed in, so
            // callers should set a fallback before the call.
            OperatingSystem osInfo = System.Environment.OSVersion;
            System.Version osVersion = osInfo.Version;
            if (osInfo.Platform == PlatformID.Win32NT)
            {
                switch (osVersion.Major)
                {
                    case 6:
                        directory = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                        break;
                    case 5:
                    case 4:
                    case 3:
                        directory = AppDomain.CurrentDomain.BaseDirectory;
                        break;
                }
            }
        }

        /// <summary>
        /// Gets the text size from inputs
        /// </summary>
        /// <param name="graphics">Graphics: object required to make the measurement</param>
        /// <param name="text">string: string we want to measure</param>
        /// <param name="font">Font: font used</param>
        /// <param name="size">Size: size of the box used to be measured</param>
        /// <returns>size of text in size struct</returns>
        public static Size GetTextSize(Graphics graphics, string text, Font font, Size size)
        {
            // Measures text wrapped to size.Width only, since size.Height is not used, and
            // truncates the float result toward zero, e.g. 120.7 by 15.9 becomes 120 by 15; any
            // exception, such as one from a null font or a disposed Graphics, yields 0 by 0.
            try
            {
                StringFormat stringFormat = new StringFormat();
                SizeF sizeF = graphics.MeasureString(text, font, size.Width, stringFormat);

                return new Size((int)sizeF.Width, (int)sizeF.Height);
            }
            catch
            {
                return new Size(0, 0);
            }
        }
        /// <summary>
        /// Validate that none of the parameters is null. If it is return false with the parameter number that caused it
        /// </summary>
        /// <param name="inParams">ArrayList: list of parameters to verify</param>
        /// <param name="idxFound">int: Index in ArrayList of the null parameter</param>
        /// <returns>bool: true if a null parameter was found</returns>
        public static Boolean Verify4NullParams(ArrayList inParams, ref int idxFound)
        {
            // Scans from index 0 and stops at the first null, storing its index in idxFound, e.g.
            // [a, null, null] gives true and 1; when no element is null, idxFound keeps its
            // incoming value and the result is false, and a null list throws.
            int counter = 0;
            Boolean foundNull = false;
            while (counter < inParams.Count && !foundNull)
            {
                if (inParams[counter] == null)
                {
                    foundNull = true;
                    idxFound = counter;
                }
                else
                    counter++;
            }

            return foundNull;

        }

        /// <summary>
        /// Builds the name in last-comma-first order, e.g. "Smith" and "Anna" give "Smith, Anna"; a
        /// null part is joined as empty text.
        /// </summary>
        public static string MakeFullName(string lastName, string firstName)
        {
            string fullName = string.Empty;
            fullName = lastName;
            fullName = fullName + ", " + firstName;

            return fullName;
        }
        /// <summary>
        /// Puts the middle name after the first name, e.g. "Smith", "Lee", "Anna" give "Smith, Anna
        /// Lee"; only an empty midName is skipped, so a null midName still adds a trailing space.
        /// </summary>
        public static string MakeFullName(string lastName, string midName, string firstName)
        {
            string fullName = string.Empty;
            fullName = lastName;
            fullName = fullName + ", " + firstName;

            if (midName != string.Empty)
                fullName = fullName + " " + midName;

            return fullName;
        }

        /// <summary>
        /// True only when every character is a decimal digit, so signs, separators and spaces fail,
        /// e.g. "0042" is true and "-5" is false; Char.IsDigit also accepts non-ASCII decimal
        /// digits, and the length is not limited, so true does not mean the text fits in an int.
        /// </summary>
        public static Boolean IsNumeric(string s)
        {
            if (string.IsNullOrEmpty(s)) return false;
            int i = 0;
            while (i < s.Length && Char.IsDigit(s, i)) { i++; }
            return (i == s.Length) ? true : false;
        }

        #region "Data Types conversions util functions"

        /// <summary>
        /// Only DBNull.Value maps to the default; any other object, including a null reference,
        /// goes to ToString, and a null reference throws.
        /// </summary>
        public static string IsStringDBNull(object obj)
        {
            if (obj != System.DBNull.Value)
                return obj.ToString();
            else
                return string.Empty;
        }
        /// <summary>
        /// Conversion goes through Convert.ToInt32, so values outside the Int32 range throw
        /// OverflowException; numeric strings are parsed, and a null reference converts to 0.
        /// </summary>
        public static int IsIntDBNull(object obj)
        {
            if (obj != System.DBNull.Value)
                return Convert.ToInt32(obj);
            else
                return 0;
        }

        /// <summary>
        /// The UInt16 conversion accepts 0 to 65535 before the result is widened to uint; negative
        /// or larger values throw OverflowException.
        /// </summary>
        public static uint IsUInt16DBNull(object obj)
        {
            if (obj != System.DBNull.Value)
                return Convert.ToUInt16(obj);
            else
                return 0;
        }

        /// <summary>
        /// Accepts the full UInt32 range; negative values throw OverflowException.
        /// </summary>
        public static uint IsUInt32DBNull(object obj)
        {
            if (obj != System.DBNull.Value)
                return Convert.ToUInt32(obj);
            else
                return 0;
        }

        /// <summary>
        /// Convert.ToBoolean accepts numbers, where non-zero is true, and the strings "True" or
        /// "False" in any case; other text throws FormatException.
        /// </summary>
        public static Boolean IsBitDBNull(object obj)
        {
            if (obj != System.DBNull.Value)
                return Convert.ToBoolean(obj);
            else
                return false;
        }

        /// <summary>
        /// DBNull maps to the fixed DateTime built in the else branch rather than to
        /// DateTime.MinValue, so callers that test for a missing date must compare against that
        /// value; a null reference gives DateTime.MinValue.
        /// </summary>
        public static DateTime IsDateTimeDBNull(object obj)
        {
            if (obj != System.DBNull.Value)
                return Convert.ToDateTime(obj);
            else
                return new DateTime(2000, 1, 1);
        }

        #endregion "Data Types conversions util functions"

        #region DataSet released functions

        public static bool ValidateDataTable(DataTable inSet)
        {
            // True only for a non-null table that has at least one row.
            return ((inSet != null) && (inSet.Rows.Count > 0));
        }

        public static bool ValidateDataSet(DataSet inSet)
        {
            // Only the first table is checked, so later tables may be empty and the set still
            // passes.
            return ((inSet != null) && (inSet.Tables.Count > 0) && (inSet.Tables[0].Rows.Count > 0));
        }
        public static bool ValidateDataSetOnly(DataSet inSet)
        {
            // Accepts a DataSet whose tables are all empty, as long as it has at least one table.
            return ((inSet != null) && (inSet.Tables.Count > 0));
        }

        public static bool ValidateComplexDataSet(DataSet inSet)
        {
            // True only when there is at least one table and every table has at least one row; the
            // do-while stops at the first empty table, e.g. row counts 3, 0, 5 give false after
            // two tables are checked, and a null or table-less set gives false.
            bool retValue = false;
            bool isFound = false;
            int tableIndex = 0;

            if (inSet != null)
            {
                if (inSet.Tables.Count > 0)
                {
                    do
                    {
                        if( inSet.Tables[tableIndex].Rows.Count <= 0)
                        {
                            isFound = true;
                        }
                        tableIndex++;
                    }

                    while ((tableIndex < inSet.Tables.Count) && !isFound);

                    retValue = (isFound) ? false : true;
                }
            }
            return retValue;
        }
        #endregion DataSet released functions
        #endregion
    }

    #region DebugTrace
    public static class DebugTrace
    {
        public static void Append(string sMessage)
        {
        }

        public static void Append(byte[] sMessage)
        {
        }

        public static void Clear()
        {
        }
    }
    #endregion DebugTrace

    #region WinOSUtils
    /// <summary>
    /// WindowsVersion and ProcessorArchitecture stay None until getOSInfo runs and fills them as a
    /// side effect; later calls overwrite them, and a version getOSInfo does not recognise leaves
    /// the previous WindowsVersion value in place.
    /// </summary>
    public class WinOSUtils
    {
        public enum eWindowsVersion
        {
            None,
            Win95,
            Win98SE,
            Win98,
            WinME,
            WinNT31,
            WinNT4,
            Win2000,
            WinXP,
            WinVista,
            Win7,
        }

        public eWindowsVersion WindowsVersion = eWindowsVersion.None;

        public enum eProcessorArchitecture
        {
            None,
            W32Bit,
            W64Bit,
        }

        /// <summary>
        /// Set only by getOSArchitecture, which getOSInfo calls only after it has recognised the
        /// Windows version.
        /// </summary>
        public eProcessorArchitecture ProcessorArchitecture = eProcessorArchitecture.None;

        #region Class Constructors

        public WinOSUtils()
        {
        }

        #endregion Class Constructors

        public string getOSInfo()
        {
            // Maps Environment.OSVersion to a display name from the platform and the major and
            // minor numbers, e.g. NT 6.1 with an empty service pack in a 64-bit process gives
            // "Windows 7 64-bit"; unknown combinations, including NT major versions above 6,
            // return an empty string.
            string sMessage = string.Empty;
            string operatingSystem = "";

            System.OperatingSystem osInfo = System.Environment.OSVersion;
            System.Version osVersion = osInfo.Version;

            sMessage = "********************\r\n";
            sMessage += "From Library\r\n";
            sMessage += "os.Platform: " + osInfo.Platform + "\r\n";
            sMessage += "vs.Major: " + osVersion.Major + "\r\n";
            sMessage += "vs.Minor: " + osVersion.Minor + "\r\n";
            sMessage += "********************\r\n";

            if (osInfo.Platform == PlatformID.Win32Windows)
            {
                // If OS is Windows 95/98/ME.
                switch (osVersion.Minor)
                {
                    // Windows 9x versions are told apart by the minor number alone, 0, 10 or 90;
                    // any other minor leaves the name empty.
                    case 0:
                        operatingSystem = "95";
                        WindowsVersion = eWindowsVersion.Win95;
                        break;
                    case 10:
                        if (osVersion.Build == 2222)
                        {
                            operatingSystem = "98SE";
                            WindowsVersion = eWindowsVersion.Win98SE;
                        }
                        else
                        {
                            operatingSystem = "98";
                            WindowsVersion = eWindowsVersion.Win98;
                        }
                        break;
                    case 90:
                        operatingSystem = "Me";
                        WindowsVersion = eWindowsVersion.WinME;
                        break;
                }
            }
            else if (osInfo.Platform == PlatformID.Win32NT)
            {
                // If OS is Windows NT.
                switch (osVersion.Major)
                {
                    case 3:
                        operatingSystem = "NT 3.51";
                        WindowsVersion = eWindowsVersion.WinNT31;
                        break;
                    case 4:
                        operatingSystem = "NT 4.0";
                        WindowsVersion = eWindowsVersion.WinNT4;
                        break;
                    case 5:
                        // 5.0 is reported as 2000 and every other 5.x, including 5.2, as XP.
                        if (osVersion.Minor == 0)
                        {
                            operatingSystem = "2000";
                            WindowsVersion = eWindowsVersion.Win2000;
                        }
                        else
                        {
                            operatingSystem = "XP";
                            WindowsVersion = eWindowsVersion.WinXP;
                        }
                        break;
                    case 6:
                        // 6.0 is reported as Vista and every other 6.x as 7, so a system that
                        // reports 6.2 or 6.3 to this process also gets "7".
                        if (osVersion.Minor == 0)
                        {
                            operatingSystem = "Vista";
                            WindowsVersion = eWindowsVersion.WinVista;
                        }
                        else
                        {
                            operatingSystem = "7";
                            WindowsVersion = eWindowsVersion.Win7;
                        }
                        break;
                }
            }

            if (operatingSystem != "")
            {
                operatingSystem = "Windows " + operatingSystem;
                // The service pack text is added as Environment.OSVersion supplies it, before the
                // bitness suffix.
                if (osInfo.ServicePack != "")
                {
                    // Append Service Pack version.
                    operatingSystem = operatingSystem + " " + osInfo.ServicePack;
                }
                // The bitness suffix comes from getOSArchitecture, which also sets
                // ProcessorArchitecture.
                operatingSystem = operatingSystem + " " + getOSArchitecture().ToString() + "-bit";

            }


            return operatingSystem;
        }

        private int getOSArchitecture()
        {
            //Assuming 32-bit
            int result = 0;
            // PROCESSOR_ARCHITECTURE describes the running process, so a 32-bit process on 64-bit
            // Windows sees x86 and reports 32.
            string architectureValue = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
            // Gives 32 when the variable is missing or empty or when its first three characters
            // equal "x86" ignoring case, and 64 otherwise, e.g. "AMD64" or "ARM64" give 64.
            result = !(!string.IsNullOrEmpty(architectureValue) && string.Compare(architectureValue, 0, "x86", 0, 3, true) != 0) ? 32 : 64;

            switch (result)
            {
                case 32:
                    ProcessorArchitecture = eProcessorArchitecture.W32Bit;
                    break;
                case 64:
                    ProcessorArchitecture = eProcessorArchitecture.W64Bit;
                    break;
                default:
                    ProcessorArchitecture = eProcessorArchitecture.W32Bit;
                break;
            }

            return result;
        }

        private void WriteTraceMesg(string mesg)
        {
            // Checks WriteDebugInfoFile itself, but the message is still written only if the
            // static flag in WriteToDebugFile was set by a EVVETIATools constructor, so both
            // checks must pass.
            if (System.Configuration.ConfigurationManager.AppSettings["WriteDebugInfoFile"] != null &&
                System.Configuration.ConfigurationManager.AppSettings["WriteDebugInfoFile"].ToString() != string.Empty)
            {
                if (System.Configuration.ConfigurationManager.AppSettings["WriteDebugInfoFile"].ToString() == "1")
                {
                    EVVETIATools.WriteToDebugFile(mesg);
                }
            }
        }

        private void TraceEnvironmentVariables()
        {
            // Writes a header and then all variables in one second call; the two calls take the
            // mutex separately, so another thread's entry can fall between the header and the
            // list.
            System.Collections.IDictionary theList = null;
            string envVariables = string.Empty;
 
            if (System.Configuration.ConfigurationManager.AppSettings["WriteDebugInfoFile"] != null &&
                System.Configuration.ConfigurationManager.AppSettings["WriteDebugInfoFile"].ToString() != string.Empty)
            {
                if (System.Configuration.ConfigurationManager.AppSettings["WriteDebugInfoFile"].ToString() == "1")
                {
                    theList = Environment.GetEnvironmentVariables();
                    envVariables = string.Empty;
                    EVVETIATools.WriteToDebugFile("\r\nEnvironment Variables\r\n");
                    foreach (System.Collections.DictionaryEntry item in theList)
                    {
                        // Each variable becomes a "[name]: value" line, in the dictionary's
                        // enumeration order, which is not sorted.
                        envVariables += string.Format("[{0}]: {1}", item.Key, item.Value) + "\r\n";
                    }
                    EVVETIATools.WriteToDebugFile(envVariables);
                }
            }
        }
    }
    #endregion WinOSUtils


    #region WSEHeaders

    /// <summary>
    /// WSE2.0 Security Header Info
    /// </summary>
    [Serializable()]
    public class CWSEHeaderInfoUtil
    {
        //Global Outbound data members
        private string m_WSEOutboundFrom;
        private string m_WSEOutboundReplyTo;
        private string m_WSEOutboundEndpointRefDest;
        private int m_WSEOutboundSecurityExpiry;

        //Global Inbound data members
        private string m_WSEInboundFrom;
        private string m_WSEInboundReplyTo;
        private string m_WSEInboundEndpointRefDest;
        private int m_WSEInboundSecurityExpiry;
    
        #region Class Properties
        /// <summary>
        /// All properties are read-only, and their backing fields change only through Init and
        /// LoadFromConfigFile.
        /// </summary>
        public string WSEOutboundFrom
        {
            get { return m_WSEOutboundFrom; }
        }

        public string WSEOutboundReplyTo
        {
            get { return m_WSEOutboundReplyTo; }
        }

        public string WSEOutboundEndpointRefDest
        {
            get { return m_WSEOutboundEndpointRefDest; }
        }

        public int WSEOutboundSecurityExpiry
        {
            get { return m_WSEOutboundSecurityExpiry; }
        }

        public string WSEInboundFrom
        {
            get { return m_WSEInboundFrom; }
        }

        public string WSEInboundReplyTo
        {
            get { return m_WSEInboundReplyTo; }
        }

        public string WSEInboundEndpointRefDest
        {
            get { return m_WSEInboundEndpointRefDest; }
        }

        public int WSEInboundSecurityExpiry
        {
            get { return m_WSEInboundSecurityExpiry; }
        }

        #endregion Class Properties

        #region Class Constructors

        public CWSEHeaderInfoUtil()
        {
            // Init runs here so that every property has a defined value, empty text or an expiry
            // of 5, before any configuration is loaded.
            Init();
        }

        #endregion Class Constructors

        #region Class Methods

        /// <summary>
        /// Calling Init again discards anything loaded from configuration and restores these
        /// defaults.
        /// </summary>
        public void Init()
        {
            m_WSEOutboundFrom = string.Empty;
            m_WSEOutboundReplyTo = string.Empty;
            m_WSEOutboundEndpointRefDest = string.Empty;
            m_WSEOutboundSecurityExpiry = 5;

            m_WSEInboundFrom = string.Empty;
            m_WSEInboundReplyTo = string.Empty;
            m_WSEInboundEndpointRefDest = string.Empty;
            m_WSEInboundSecurityExpiry = 5; 
       }

        public bool LoadFromConfigFile()
        {
            bool retCode = false;
            // The assignment sits inside the condition, so the inbound step runs only when the
            // outbound step returned true; since LoadInboundInfo always returns true, the overall
            // result equals the outbound result.
            if (retCode = LoadOutboundInfo())
                retCode = LoadInboundInfo();

            return retCode;
        }

        private bool LoadOutboundInfo()
        {
            // Reads the four outbound keys in a fixed order, each only if the one before was
            // present and non-empty; fields are assigned as they are read, so a missing later key
            // returns false but leaves the earlier fields updated, e.g. with From and ReplyTo set
            // and EndpointRefDest missing, both new values are kept along with the default expiry.
            bool retCode = false;

            try
            {
                #region Outbound Header Info
                if (System.Configuration.ConfigurationManager.AppSettings["WSEOutboundFrom"] != null)
                {
                    if (!System.Configuration.ConfigurationManager.AppSettings["WSEOutboundFrom"].ToString().Equals(string.Empty))
                    {
                        m_WSEOutboundFrom = System.Configuration.ConfigurationManager.AppSettings["WSEOutboundFrom"].ToString();

                        if (System.Configuration.ConfigurationManager.AppSettings["WSEOutboundReplyTo"] != null)
                        {
                            if (!System.Configuration.ConfigurationManager.AppSettings["WSEOutboundReplyTo"].ToString().Equals(string.Empty))
                            {
                                m_WSEOutboundReplyTo = System.Configuration.ConfigurationManager.AppSettings["WSEOutboundReplyTo"].ToString();

                                if (System.Configuration.ConfigurationManager.AppSettings["WSEOutboundEndpointRefDest"] != null)
                                {
                                    if (!System.Configuration.ConfigurationManager.AppSettings["WSEOutboundEndpointRefDest"].ToString().Equals(string.Empty))
                                    {
                                        m_WSEOutboundEndpointRefDest = System.Configuration.ConfigurationManager.AppSettings["WSEOutboundEndpointRefDest"].ToString();

                                        if (System.Configuration.ConfigurationManager.AppSettings["WSEOutboundSecurityExpiry"] != null)
                                        {
                                            if (!System.Configuration.ConfigurationManager.AppSettings["WSEOutboundSecurityExpiry"].ToString().Equals(string.Empty))
                                            {
                                                // The expiry is parsed as a 16-bit integer, so
                                                // non-numeric text raises FormatException and values
                                                // beyond 32767 raise OverflowException, and both
                                                // reach the caller through the rethrow.
                                                m_WSEOutboundSecurityExpiry = Convert.ToInt16(System.Configuration.ConfigurationManager.AppSettings["WSEOutboundSecurityExpiry"].ToString());
                                                retCode = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
            }
            return (retCode);
        }

        private bool LoadInboundInfo()
        {
            bool retCode = false;

            try
            {
                #region Inbound Header Info
                retCode = true;
                #endregion
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
            }
            return (retCode);
        }

        #endregion
    }
    #endregion WSEHeaders
}
