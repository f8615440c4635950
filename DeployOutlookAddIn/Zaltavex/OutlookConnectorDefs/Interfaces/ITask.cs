/*
 * Declares a task that starts, aborts, and reports completed, pending or failed state.
 */
namespace Zaltavex.OutlookConnectorDefs.Interfaces
{
    public interface ITask
    {
        bool IsCompleted { get; }

        bool IsPending { get; }

        bool IsFailed { get; }

        void Start();

        void Abort();
    }
}
