using System;
using System.Collections.Generic;

namespace DORRERIO.Log
{
    /// <summary>
    /// The one log subject of the process. Messages below Severity are dropped; every other one is
    /// handed to each attached ILog.
    /// </summary>
    public sealed class Logger
    {
        private static readonly Logger instance = new Logger();

        private readonly List<ILog> observers = new List<ILog>();

        public static Logger Instance
        {
            get { return instance; }
        }

        public LogSeverity Severity { get; set; }

        public void Attach(ILog observer)
        {
            lock (observers) observers.Add(observer);
        }

        public void Debug(string message) { Notify(LogSeverity.Debug, message); }

        public void Info(string message) { Notify(LogSeverity.Info, message); }

        public void Warning(string message) { Notify(LogSeverity.Warning, message); }

        public void Error(string message) { Notify(LogSeverity.Error, message); }

        public void Fatal(string message) { Notify(LogSeverity.Fatal, message); }

        private void Notify(LogSeverity severity, string message)
        {
            if (severity < Severity) return;

            var e = new LogEventArgs(severity, message, null, DateTime.Now);

            // Calls come from WCF and socket threads; one entry is written at a time.
            lock (observers)
            {
                foreach (ILog observer in observers) observer.Log(this, e);
            }
        }
    }
}
