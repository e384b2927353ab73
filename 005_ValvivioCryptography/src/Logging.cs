/*
 * Writes library warnings to the Windows event log under the source "Application Error", opening
 * and disposing an EventLog for every message.
 */
using System.Diagnostics;

namespace Valvivio.Cryptography
{
    internal static class Logging
    {
        internal static void WriteWarning(string message)
        {
            WriteEntry(message, EventLogEntryType.Warning);
        }

        private static void WriteEntry(string message, EventLogEntryType type)
        {
            using(EventLog eventLog = new EventLog())
            {
                eventLog.Source = "Application Error";
                eventLog.WriteEntry(message, EventLogEntryType.Warning);
            }
        }
    }
}
