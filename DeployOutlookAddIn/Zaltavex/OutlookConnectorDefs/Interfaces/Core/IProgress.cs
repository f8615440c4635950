/*
 * Declares how one progress display is driven: bar style and maximum, caption, messages, value,
 * status and immediate removal.
 */
using Zaltavex.OutlookConnectorDefs.Enums;
using System.Windows.Forms;

namespace Zaltavex.OutlookConnectorDefs.Interfaces.Core
{
    public interface IProgress
    {
        void ChangeProgressBar(ProgressBarStyle style, int maxValue);

        void SetCaption(string caption);

        void ReportProgress(string message);

        void UpdateProgressBar(int value);

        void SetStatus(ProgressStatus status);

        void RemoveAndDestroyImmediately();
    }
}
