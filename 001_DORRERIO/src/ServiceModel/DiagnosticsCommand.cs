/*
 * Maps each diagnostic command to a two-digit code string through StringValue attributes; within
 * this enum every code is distinct.
 */
namespace DORRERIO.ServiceModel
{
    /// <summary>
    /// Diagnostic commands.
    /// </summary>
    public enum DiagnosticsCommand
    {
        [StringValue("66")]
        SetTamperedMode,
        [StringValue("77")]
        ToggleMaintenance,
        [StringValue("88")]
        DiagnosticPing,
        [StringValue("91")]
        Management,
        [StringValue("92")]
        Login,
        [StringValue("99")]
        Ping
    }
}
