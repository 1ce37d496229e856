/*
 * Writes each event as "[date] severity: message" plus a blank line to an attached debugger's
 * output; the exception is left out.
 */
namespace DORRERIO.Log
{
    public class ObserverLogToConsole : ILog
    {
        public void Log(object sender, LogEventArgs e)
        {
            string msg = "[" + e.Date + "] " + e.SeverityString + ": " + e.Message;

            System.Diagnostics.Debugger.Log(0, null, msg + "\r\n\r\n");
        }
    }
}
