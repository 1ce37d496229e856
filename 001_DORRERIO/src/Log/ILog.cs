namespace DORRERIO.Log
{
    /// <summary>
    /// Receive log events
    /// </summary>
    public interface ILog
    {
        /// <summary>
        /// Pass the event to listeners
        /// </summary>
        /// <param name="sender">Sender of this event</param>
        /// <param name="e">New logged message</param>
        void Log(object sender, LogEventArgs e);
    }
}
