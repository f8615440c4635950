/*
 * Completion data that reports only whether the password change succeeded.
 */
namespace Zaltavex.OutlookConnectorCore.Core.Operations.Arguments
{
  public class ChangePasswordArgs : ThreadOperationCompletedEventArgs
  {
    public bool Success
    {
      get;
      set;
    }
  }
}
