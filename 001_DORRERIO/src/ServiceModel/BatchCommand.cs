namespace DORRERIO.ServiceModel
{
    /// <summary>
    /// Batch Related commands
    /// </summary>
    public enum BatchCommand
    {
        /// <summary>
        /// "92" is also used by DiagnosticsCommand.Login; the enum type tells them apart.
        /// </summary>
        [StringValue("00")]
        CurrentTotals,
        [StringValue("92")]
        CloseBatch
    }
}
