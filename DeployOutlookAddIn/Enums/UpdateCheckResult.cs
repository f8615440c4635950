/*
 * Two outcomes of checking whether a newer update is available.
 */
#region Using directives

using System;

#endregion

namespace DeployOutlookAddIn.Enums
{
  public enum UpdateCheckResult
  {
    #region Version

    NothingAvailable,
    NewAvailable

    #endregion
  }
}
