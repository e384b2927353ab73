using System;
using System.Diagnostics;
using System.Reflection;

namespace lorraNo
{
    class Logging
    {
        const string EventLogName = "renrara HMS Log";
        const string EventSource = "renrara HMS";

        public static void WriteEventLog(string msg, EventLogEntryType type)
        {
            try
            {
                using (EventLog objLog = new EventLog(EventLogName, ".", EventSource))
                {
                    // A source registered under another log doesn't match this log, so it is
                    // deleted and recreated under EventLogName before writing.
                    if (EventLog.SourceExists(EventSource) && EventLog.LogNameFromSourceName(EventSource, ".") != EventLogName)
                    {
                        EventLog.DeleteEventSource(EventSource);
                    }

                    if (!EventLog.SourceExists(EventSource))
                    {
                        EventLog.CreateEventSource(EventSource, EventLogName);
                    }

                    objLog.WriteEntry(string.Format("{0} - Version {1}{2}{2}{3}", Assembly.GetEntryAssembly().GetName().Name, Assembly.GetEntryAssembly().GetName().Version, Environment.NewLine, msg), type);
                }
            }
            catch (Exception ex)
            { Console.WriteLine(ex.ToString()); }
        }
    }
}
