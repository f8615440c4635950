/*
 * Progress severities 0 to 2 plus Completed = 3; OK and Complete are aliases of it.
 */
namespace Zaltavex.OutlookConnectorDefs.Enums
{
    public enum ProgressStatus
    {
        Info = 0,
        Warning = 1,
        Error = 2,
        Completed = 3,

        OK = Completed,
        Complete = Completed
    }
}
