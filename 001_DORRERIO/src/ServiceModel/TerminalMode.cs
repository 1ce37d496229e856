/*
 * Names the two terminal modes, attended and unattended.
 */
namespace DORRERIO.ServiceModel
{
    public enum TerminalMode
    {
        Attended,
        UnAttended
    }
}
