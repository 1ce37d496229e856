/*
 * Immutable log event data (severity, message, optional exception, timestamp) handed to each ILog
 * observer, which formats these properties into its own output line.
 */
using System;

namespace DORRERIO.Log
{
    public class LogEventArgs : EventArgs
    {
        public LogEventArgs(LogSeverity severity, string message, Exception exception, DateTime date)
        {
            Severity = severity;
            Message = message;
            Exception = exception;
            Date = date;
        }

        public LogSeverity Severity { get; private set; }

        public string Message { get; private set; }

        public Exception Exception { get; private set; }

        public DateTime Date { get; private set; }

        public string SeverityString
        {
            // "G" yields the enum member's name, or the number when no member matches.
            get { return Severity.ToString("G"); }
        }

        public override string ToString()
        {
            return Date + " - " + SeverityString + " - " + Message + " - " + Exception;
        }
    }
}
