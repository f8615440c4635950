/*
 * Selects installation scope: no sync, machine-wide, per-user, or prerequisites.
 */
namespace Setup.Enums
{
    public enum InstallationType
    {
        NoSync,
        LocalMachine,
        CurrentUser,
        Prerequisites
    }
}
