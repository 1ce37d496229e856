namespace DORRERIO.Log
{
    /// <summary>
    /// Defines the message severity of log messages.
    /// </summary>
    public enum LogSeverity
    {
        /// <summary>
        /// Numbered from 1 in increasing severity, so severities can be compared with the less-than
        /// and greater-than operators.
        /// </summary>
        Debug = 1,
        Info = 2,
        Warning = 3,
        Error = 4,
        Fatal = 5
    }
}
