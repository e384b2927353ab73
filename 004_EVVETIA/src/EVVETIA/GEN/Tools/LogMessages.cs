/*
 * Writes error, warning, information and debug messages to the Windows event log and an optional
 * text file. When the log4netEnabled app setting is true, it also writes them to log4net through
 * LoggingFactory. A constructor first makes sure the event log's registry key exists with a size
 * limit, then binds the instance to an event source. Each log method builds a listing of the
 * caller's stack frames and sends the text to whichever outputs apply. File output stays off until
 * EnableFileLogging or EnableFileLoggingWithPath sets the static file path, which every instance
 * shares, like the upper-case and beep switches.
 */
using System;
using System.Diagnostics;
using System.Security.Permissions;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;
using System.Configuration;

using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Util;
using log4net.Plugin;
using EVVETIA.SYMELOR.Logging;

namespace EVVETIA.GEN.Tools
{
    [Serializable]
    public class LogMessages : System.Diagnostics.EventLog
    {
        #region fields
        /// <summary>
        /// These switches and the file path are static, so setting them through one instance
        /// changes the behaviour of every instance.
        /// </summary>
        private static bool bUpperCase = false;
        private static bool bActivateBeep = false;
        private static string LogFile = string.Empty;
        /// <summary>
        /// String literals are interned, so this lock object is the same instance as any identical
        /// literal in the process, including CFileLog's file lock.
        /// </summary>
        private static object ObjLogFileSyncAccess = "LogFileSyncAccess";
        /// <summary>
        /// Public, so that other code can serialise its own configuration reads with the ones in
        /// LogToFileWithFlag.
        /// </summary>
        public static object ObjConfigFileSyncAccess = "ConfigFileSyncAccess";
        /// <summary>
        /// Set only by the one-argument constructor, and the most recent such construction decides
        /// it for every instance.
        /// </summary>
        private static bool bLog4NetEnabled = false;

        #endregion fields

        /// <summary>
        /// Constructor for messages LOG file in the Windows Evend Reports.
        /// </summary>
        /// <param name="LogSource">Path or Source of the log file. In the Windows
        /// Evend Report is the First column 'Source'</param>
        public LogMessages(string LogSource)
        {

            string logName = string.Empty;

            try
            {
                string log4netVal = "";
                try
                {
                    // A missing key leaves the value null, and any exception while reading is
                    // ignored; both cases leave log4net off.
                    log4netVal = ConfigurationManager.AppSettings["log4netEnabled"];
                }
                catch (Exception)
                {

                }
                // Convert.ToBoolean accepts only "true" or "false", in any case. Any other value
                // throws, and the outer catch then skips the registry and event-source setup
                // below.
                if (!string.IsNullOrEmpty(log4netVal) && Convert.ToBoolean(log4netVal))
                {
                    bLog4NetEnabled = true;
                    LoggingFactory.Initialize();
                }
                else
                {
                    bLog4NetEnabled = false;
                }

                // The one-argument constructor always uses this fixed log name; the two-argument
                // constructor lets the caller choose one.
                logName = "SYMELOR";   //Specifies what log file to use

                //Edit registry key to allow long event log length instead of numbered messages
                RegistryKey rkLogKey = Registry.LocalMachine;

                //First open subkey for reading
                rkLogKey = rkLogKey.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\Eventlog\" + logName);

                //If value for wkLogKey is not null, then there's a key by that name. Close key and do nothing
                if (rkLogKey != null)
                {
                    // An existing key is left unchanged, and the value read here is not used
                    // further.
                    Object o = rkLogKey.GetValue("Retention");
                    rkLogKey.Close();
                }
                else
                {
                    rkLogKey = Registry.LocalMachine;
                    RegistryKey rkLogNew;
                    try
                    {
                        // The parent key is opened writable because CreateSubKey below needs write
                        // access. If opening fails, the log's key is not created, but the
                        // event-source setup still runs.
                        rkLogKey = rkLogKey.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\Eventlog\", true)
                            ?? Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\Eventlog\");  // Mono's registry lacks the key every Windows has
                    }
                    catch (Exception ex)
                    {
                        EVVETIATools.WriteToDebugFile("Constructor1 ==> Opening subkey Eventlog exception: " + ex.Message);
                        rkLogKey = null;
                    }

                    //Now open the subkey for writing and change entry, close key.
                    if (rkLogKey != null)
                    {
                        rkLogNew = rkLogKey.CreateSubKey(logName);
                        // MaxSize is 2,097,152 bytes, that is 2 × 1024 × 1024.
                        rkLogNew.SetValue("Retention", 0);
                        rkLogNew.SetValue("MaxSize", 2097152);
                        rkLogNew.Close();
                        rkLogKey.Close();
                    }
                }

                // If SourceExists or CreateEventSource throws, the catch only traces the failure.
                // Source has already been set by then, so later WriteEntry calls still use this
                // name.
                Source = LogSource;  // Sets name of event source
                if (!EventLog.SourceExists(LogSource))
                    EventLog.CreateEventSource(LogSource, logName);  //Create new source/log pairing if it doesn't already exist

            }
            catch (Exception ex)
            {
                EVVETIATools.WriteTrace("Constructor1 LogSource = " + LogSource + " -- LogName = " + logName + " -- this.ToString() = " + this.ToString());
                EVVETIATools.WriteTrace("Constructor1 ex.Message: " + ex.Message);
            }

        }//end LogMessages

        /// <summary>
        /// Does the same setup as the other constructor but with a caller-chosen log name. It does
        /// not read the log4net setting, so bLog4NetEnabled keeps whatever value it already holds.
        /// </summary>
        public LogMessages(string LogSource, string LogName)
        {

            try
            {
                //Edit registry key to allow long event log length instead of numbered messages
                RegistryKey rkLogKey = Registry.LocalMachine;

                //First open subkey for reading
                rkLogKey = rkLogKey.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\Eventlog\" + LogName);

                //If value for wkLogKey is not null, then there's a key by that name. Close key and do nothing
                if (rkLogKey != null)
                {
                    Object o = rkLogKey.GetValue("Retention");
                    rkLogKey.Close();
                }
                else
                {
                    rkLogKey = Registry.LocalMachine;
                    RegistryKey rkLogNew;
                    try
                    {
                        rkLogKey = rkLogKey.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\Eventlog\", true)
                            ?? Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\Eventlog\");  // Mono's registry lacks the key every Windows has
                    }
                    catch (Exception ex)
                    {
                        EVVETIATools.WriteToDebugFile("Constructor2 ==> Opening subkey Eventlog exception: " + ex.Message);
                        rkLogKey = null;
                    }

                    //Now open the subkey for writing and change entry, close key.
                    if (rkLogKey != null)
                    {
                        rkLogNew = rkLogKey.CreateSubKey(LogName);
                        rkLogNew.SetValue("Retention", 0);
                        rkLogNew.SetValue("MaxSize", 2097152);
                        rkLogNew.Close();
                        rkLogKey.Close();
                    }
                }

                Source = LogSource;  // Sets name of event source
                if (!EventLog.SourceExists(LogSource))
                    EventLog.CreateEventSource(LogSource, LogName);  //Create new source/log pairing if it doesn't already exist

            }
            catch (Exception ex)
            {
                EVVETIATools.WriteTrace("Constructor2 LogSource = " + LogSource + " -- LogName = " + LogName + " -- this.ToString() = " + this.ToString());
                EVVETIATools.WriteTrace("Constructor2 ex.Message: " + ex.Message);
            }
            finally
            {
                //done!
            }
        }//end LogMessages2

        #region CHANGE_LEVEL_INFORMATION

        /// <summary>
        /// A static switch; when it is on, every LogError call beeps before writing.
        /// </summary>
        public void SetActivateBeepOnError(bool Val)
        {
            bActivateBeep = Val;
        }

        /// <summary>
        /// A static switch; when it is on, every message from every instance is converted to upper
        /// case before it is written.
        /// </summary>
        public void SetUpperCase(bool Val)
        {
            bUpperCase = Val;
        }



        #endregion CHANGE_LEVEL_INFORMATION

        #region LOGGING_FUNCTIONS
        /// <summary>
        /// Delegates with an empty message, which the two-argument overload then shows as "None".
        /// </summary>
        public void LogError(Exception ex)
        {
            try
            {
                LogError(string.Empty, ex);
            }
            catch (Exception E)
            {
                EVVETIATools.WriteToDebugFile("LogError: Could not write the message.  ex.Message: " + E.Message);
            }
        }



        /// <summary>
        /// If ex is null, reading ex.Message throws, and the entry then goes only to the debug file
        /// through the catch.
        /// </summary>
        public void LogError(string sMsg, Exception ex)
        {
            try
            {
                if (bActivateBeep)
                {
                    SymelorSound.Beep(50, 200);
                }

                // Only an exact empty string becomes "None"; a null message stays null and adds
                // nothing to the text.
                if (sMsg == string.Empty)
                {
                    sMsg = "None";
                }

                if (bUpperCase)
                {
                    sMsg = sMsg.ToUpper();
                }

                // Captured with file information so that frames can show the source file and line.
                // These appear only when debug symbols are available; otherwise GetFileName is
                // null, GetFileLineNumber is 0, and those parts are left out.
                StackTrace stackTrace = new StackTrace(true);
                string msgStack = string.Empty;
                // Starts at frame 1 to leave out this method itself. Each frame adds "Method:
                // Name" followed by the optional source file and line number lines.
                for (int i = 1; i < stackTrace.FrameCount; i++)
                {
                    string SrcFileName = string.Empty;
                    string tmpSrcFileName = stackTrace.GetFrame(i).GetFileName();
                    if (!string.IsNullOrEmpty(tmpSrcFileName))
                    {
                        SrcFileName = "\r\nSource File: " + Path.GetFileName(tmpSrcFileName) + new string(' ', 5);
                    }

                    string lineNbr = string.Empty;
                    int lineNbrInt = stackTrace.GetFrame(i).GetFileLineNumber();
                    if (lineNbrInt > 0)
                        lineNbr = "\r\nLine Number: " + lineNbrInt.ToString();
                    msgStack += "Method: " + stackTrace.GetFrame(i).GetMethod().Name + new string(' ', 5) + SrcFileName + lineNbr + Environment.NewLine;
                }


                // The full path of the running executable, added after the stack listing.
                string moduleName = Environment.NewLine + " Module: " + Application.ExecutablePath;
                
                // The same text goes to up to three outputs: log4net when enabled, the event log
                // as an Error entry, and the text file with an "ERROR:" prefix. A failure in an
                // earlier output skips the later ones.
                if(bLog4NetEnabled) LoggingFactory.GetLogger().Error("\r\nSYMELOR CUSTOM MESSAGE EXCEPTION:\r\n " + sMsg +
                    "\r\n\r\nERROR DESCRIPTION: " + ex.Message + "\r\n\r\nSTACK TRACE: \r\n" + msgStack + moduleName, null);

                WriteEntry("\r\nSYMELOR CUSTOM MESSAGE EXCEPTION:\r\n " + sMsg +
                    "\r\n\r\nERROR DESCRIPTION: " + ex.Message + "\r\n\r\nSTACK TRACE: \r\n" + msgStack + moduleName,
                    EventLogEntryType.Error);
                // LogToFile does nothing unless a file path has been set.
                LogToFile("ERROR: \r\nSYMELOR CUSTOM MESSAGE EXCEPTION:\r\n " + sMsg +
                    "\r\n\r\nERROR DESCRIPTION: " + ex.Message + "\r\n\r\nSTACK TRACE: \r\n" + msgStack + moduleName);
            }
            catch (Exception E)
            {
                EVVETIATools.WriteToDebugFile("LogError: Could not write the message.  ex.Message: " + E.Message);
            }//end catch
        }//end member function LogError



        /// <summary>
        /// Works like the two-argument overload but without exception details. Here an empty
        /// message is written as it is rather than as "None".
        /// </summary>
        public void LogError(string sMsg)
        {
            try
            {
                if (bActivateBeep)
                {
                    SymelorSound.Beep(50, 200);
                }

                // With bUpperCase on, a null message throws here, and only the debug-file note is
                // written.
                if (bUpperCase)
                {
                    sMsg = sMsg.ToUpper();
                }

                StackTrace stackTrace = new StackTrace(true);
                string msgStack = string.Empty;
                for (int i = 1; i < stackTrace.FrameCount; i++)
                {
                    string SrcFileName = string.Empty;
                    string tmpSrcFileName = stackTrace.GetFrame(i).GetFileName();
                    if (!string.IsNullOrEmpty(tmpSrcFileName))
                    {
                        SrcFileName = "\r\nSource File: " + Path.GetFileName(tmpSrcFileName) + new string(' ', 5);
                    }

                    string lineNbr = string.Empty;
                    int lineNbrInt = stackTrace.GetFrame(i).GetFileLineNumber();
                    if (lineNbrInt > 0)
                        lineNbr = "\r\nLine Number: " + lineNbrInt.ToString();
                    msgStack += "Method: " + stackTrace.GetFrame(i).GetMethod().Name + new string(' ', 5) + SrcFileName + lineNbr + Environment.NewLine;
                }


                string moduleName = Environment.NewLine + " Module: " + Application.ExecutablePath;
                
                if (bLog4NetEnabled) LoggingFactory.GetLogger().Error("ERROR: \r\nSYMELOR CUSTOM ERROR:\r\n " + sMsg + "\r\n" + msgStack + moduleName, null);

                WriteEntry("\r\nSYMELOR CUSTOM ERROR:\r\n " + sMsg + "\r\n" + msgStack + moduleName,
                    EventLogEntryType.Error);
                LogToFile("ERROR: \r\nSYMELOR CUSTOM ERROR:\r\n " + sMsg + "\r\n" + msgStack + moduleName);
            }
            catch (Exception E)
            {
                EVVETIATools.WriteToDebugFile("LogError: Could not write the message.  ex.Message: " + E.Message);
            }//end catch
        }//end member function LogError




        /// <summary>
        /// Writes a Warning entry. Unlike LogError it never beeps, and the file line starts with
        /// "WARNING: ".
        /// </summary>
        public void LogWarning(string sMsg)
        {
            try
            {
                if (bUpperCase)
                {
                    sMsg = sMsg.ToUpper();
                }


                StackTrace stackTrace = new StackTrace(true);
                string msgStack = string.Empty;
                for (int i = 1; i < stackTrace.FrameCount; i++)
                {
                    string SrcFileName = string.Empty;
                    string tmpSrcFileName = stackTrace.GetFrame(i).GetFileName();
                    if (!string.IsNullOrEmpty(tmpSrcFileName))
                    {
                        SrcFileName = "\r\nSource File: " + Path.GetFileName(tmpSrcFileName) + new string(' ', 5);
                    }

                    string lineNbr = string.Empty;
                    int lineNbrInt = stackTrace.GetFrame(i).GetFileLineNumber();
                    if (lineNbrInt > 0)
                        lineNbr = "\r\nLine Number: " + lineNbrInt.ToString();
                    msgStack += "Method: " + stackTrace.GetFrame(i).GetMethod().Name + new string(' ', 5) + SrcFileName + lineNbr + Environment.NewLine;
                }

                // The "\r\n\n" separator leaves a blank line between the message and the stack
                // listing.
                if (bLog4NetEnabled) LoggingFactory.GetLogger().Warn(sMsg + "\r\n\n" + msgStack);
                WriteEntry(sMsg + "\r\n\n" + msgStack, EventLogEntryType.Warning);
                LogToFile("WARNING: " + sMsg + "\r\n\n" + msgStack);
            }
            catch (Exception E)
            {
                EVVETIATools.WriteToDebugFile("LogWarning: Could not write the message.  ex.Message: " + E.Message);
            }
        }//end member function LogWarning



        /// <summary>
        /// Writes only to log4net. With log4net off, the stack listing is built and then discarded,
        /// and nothing is written.
        /// </summary>
        public void LogDebug(string sMsg)
        {
            try
            {
                if (bUpperCase)
                {
                    sMsg = sMsg.ToUpper();
                }


                StackTrace stackTrace = new StackTrace(true);
                string msgStack = string.Empty;
                for (int i = 1; i < stackTrace.FrameCount; i++)
                {
                    string SrcFileName = string.Empty;
                    string tmpSrcFileName = stackTrace.GetFrame(i).GetFileName();
                    if (!string.IsNullOrEmpty(tmpSrcFileName))
                    {
                        SrcFileName = "\r\nSource File: " + Path.GetFileName(tmpSrcFileName) + new string(' ', 5);
                    }

                    string lineNbr = string.Empty;
                    int lineNbrInt = stackTrace.GetFrame(i).GetFileLineNumber();
                    if (lineNbrInt > 0)
                        lineNbr = "\r\nLine Number: " + lineNbrInt.ToString();
                    msgStack += "Method: " + stackTrace.GetFrame(i).GetMethod().Name + new string(' ', 5) + SrcFileName + lineNbr + Environment.NewLine;
                }

                if (bLog4NetEnabled) LoggingFactory.GetLogger().Debug(sMsg + "\r\n\n" + msgStack, (Exception)null);
            }
            catch (Exception E)
            {
                EVVETIATools.WriteToDebugFile("LogDebug: Could not write the message.  ex.Message: " + E.Message);
            }
        }//end member function LogDebug



        /// <summary>
        /// Writes an Information entry to the event log, with log4net and the file as the other
        /// outputs.
        /// </summary>
        public void LogMessage(string sMsg)
        {
            try
            {
                if (bUpperCase)
                {
                    sMsg = sMsg.ToUpper();
                }
                StackTrace stackTrace = new StackTrace(true);
                string msgStack = string.Empty;
                for (int i = 1; i < stackTrace.FrameCount; i++)
                {
                    string SrcFileName = string.Empty;
                    string tmpSrcFileName = stackTrace.GetFrame(i).GetFileName();
                    if (!string.IsNullOrEmpty(tmpSrcFileName))
                    {
                        SrcFileName = "\r\nSource File: " + Path.GetFileName(tmpSrcFileName) + new string(' ', 5);
                    }

                    string lineNbr = string.Empty;
                    int lineNbrInt = stackTrace.GetFrame(i).GetFileLineNumber();
                    if (lineNbrInt > 0)
                        lineNbr = "\r\nLine Number: " + lineNbrInt.ToString();
                    msgStack += "Method: " + stackTrace.GetFrame(i).GetMethod().Name + new string(' ', 5) + SrcFileName + lineNbr + Environment.NewLine;
                }

                if (bLog4NetEnabled) LoggingFactory.GetLogger().Info(sMsg + "\r\n\n" + msgStack);
                WriteEntry(sMsg + "\r\n\n" + msgStack, EventLogEntryType.Information);
                // The file gets only the message, without the stack listing that the event log and
                // log4net receive.
                LogToFile(sMsg + "\r\n\n");
            }
            catch (Exception E)
            {
                EVVETIATools.WriteToDebugFile("LogMessage: Could not write the message.  ex.Message: " + E.Message);
            }
        }//end member function LogMessage


        private void ClearLog()
        {
            if (Log != null && Log != string.Empty)
                Clear();
        }




        #endregion LOGGING_FUNCTIONS

        /// <summary>
        /// Points every instance at a file under the application base directory. LogFileName is
        /// joined to that directory by plain concatenation, so it should be a relative name.
        /// </summary>
        public void EnableFileLogging(string LogFileName, bool bAppend)
        {
            string MyRoot = AppDomain.CurrentDomain.BaseDirectory;
            LogFile = MyRoot + LogFileName;


            // With bAppend false, any existing file is deleted first, so the log starts over. In
            // both cases a file that did not exist is created with a header line.
            if (bAppend == false)
            {
                if (File.Exists(LogFile))
                {
                    File.Delete(LogFile);
                }
            }

            if (File.Exists(LogFile) == false)
            {
                StreamWriter sw = File.CreateText(LogFile);
                sw.Write("FILE CREATED: " + DateTime.Now.ToString() + "\r\n\r\n");
                sw.Close();
            }


        }//end member function EnableFileLogging

        /// <summary>
        /// Works like EnableFileLogging but uses LogFileName as given, so it can be a full path or
        /// a path relative to the current directory.
        /// </summary>
        public void EnableFileLoggingWithPath(string LogFileName, bool bAppend)
        {            
            LogFile = LogFileName;


            if (bAppend == false)
            {
                if (File.Exists(LogFile))
                {
                    File.Delete(LogFile);
                }
            }

            if (File.Exists(LogFile) == false)
            {
                StreamWriter sw = File.CreateText(LogFile);
                sw.Write("FILE CREATED: " + DateTime.Now.ToString() + "\r\n\r\n");
                sw.Close();
            }


        }//end member function EnableFileLoggingWithPath

        /// <summary>
        /// Appends one line made of hour:minute:second.millisecond-month/day/year, then " -&gt; ",
        /// then the message. Any error while writing is swallowed, so the caller never sees a write
        /// failure.
        /// </summary>
        public void LogToFile(string sMessage)
        {
            //calling Monitor.Enter(object) will block the calls to
            System.Threading.Monitor.Enter(ObjLogFileSyncAccess);
            try
            {

                // An empty path means file logging has not been enabled, so nothing is written.
                if (LogFile != string.Empty)
                {
                    StreamWriter swd = File.AppendText(LogFile);

                    String CurrenTime = String.Format("{0:HH}:{0:mm}:{0:ss}.{0:fff}-{0:MM}/{0:dd}/{0:yyyy}", DateTime.Now);
                    swd.Write(CurrenTime + " -> " + sMessage + "\r\n");

                    swd.Close();
                }
            }
            catch
            {
                //nothing.  done
            }
            finally
            {
                // Exit runs in finally, so the lock is released even when the append fails.
                System.Threading.Monitor.Exit(ObjLogFileSyncAccess);
            }
        }//end member function LogToFile
        //writes to the log only when the EnableLogFile application setting is set and not 0
        public void LogToFileWithFlag(string sMessage)
        {
           

            try
            {

                lock (ObjConfigFileSyncAccess)
                {
                    // The configuration object returned here is not used. RefreshSection below
                    // makes the next AppSettings read come from the file on disk, so an edit to
                    // EnableLogFile takes effect without a restart.
                    System.Configuration.ConfigurationManager.OpenExeConfiguration(Application.ExecutablePath); 
                    ConfigurationManager.RefreshSection("appSettings");
                    string sEnableLogFile = ConfigurationManager.AppSettings["EnableLogFile"];

                    // A missing or empty setting, or a value of 0, means nothing is written. A
                    // value that is not an integer throws a FormatException, which the catch
                    // swallows.
                    if (string.IsNullOrEmpty(sEnableLogFile))
                        return;
                    if (Convert.ToInt32(sEnableLogFile) == 0)
                        return;
                    // This lock statement covers the if block that follows it. The configuration
                    // lock is taken first and the file lock second, while LogToFile takes only the
                    // file lock.
                    lock (ObjLogFileSyncAccess)
                

                if (LogFile != string.Empty)
                {
                    StreamWriter swd = File.AppendText(LogFile);

                    String CurrenTime = String.Format("{0:HH}:{0:mm}:{0:ss}.{0:fff}-{0:MM}/{0:dd}/{0:yyyy}", DateTime.Now);
                    swd.Write(CurrenTime + " -> " + sMessage + "\r\n");

                    swd.Close();
                    }
                }
            }
            catch (Exception)
            {
                //nothing.  done
            }
    





        }//end member function LogToFileWithFlag




    }//end class LogMessages

}//end namespace
