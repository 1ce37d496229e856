/*
 * Writes each event to the Windows event log under a fixed source, choosing the entry type from
 * the severity; a failing write is swallowed and the handle is disposed either way.
 */
using System.Diagnostics;

namespace DORRERIO.Log
{
    public class ObserverLogToEventlog : ILog
    {
        public void Log(object sender, LogEventArgs e)
        {
            string msg = "[" + e.Date + "] " + e.SeverityString + ": " + e.Message;

            var eventLog = new EventLog();
            eventLog.Source = "DORRERIO Terminal Service";

            EventLogEntryType type = EventLogEntryType.Error;

            // Uses LogSeverity's order: below Warning becomes Information, below Error becomes
            // Warning, and the rest stay Error.
            if (e.Severity < LogSeverity.Warning) type = EventLogEntryType.Information;
            else if (e.Severity < LogSeverity.Error) type = EventLogEntryType.Warning;

            try
            {
                eventLog.WriteEntry(msg, type);
            }
            catch
            {
                //do nothing, if there's an error on the eventlog, we can't say anything
            }
            finally
            {
                eventLog.Dispose();
            }
        }
    }
}
