/*
 * Implements IProgress with methods that all return at once, so callers needing a progress sink
 * can run without showing or recording progress.
 */
#region Using directives

using System.Windows.Forms;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorDefs.Interfaces.Core;

#endregion

namespace DeployOutlookAddIn.Controls
{
  public class EmptySynchronizationEvent : IProgress
  {
    #region Implementation of IProgress

    public void ChangeProgressBar(ProgressBarStyle style, int maxValue)
    {
    }

    public void SetCaption(string caption)
    {
    }

    public void ReportProgress(string message)
    {
    }

    public void UpdateProgressBar(int value)
    {
    }

    public void SetStatus(ProgressStatus status)
    {
    }

    /// <summary>
    /// No progress surface exists here, so removal and destruction have nothing to act on.
    /// </summary>
    public void RemoveAndDestroyImmediately()
    {
    }

    #endregion
  }
}
