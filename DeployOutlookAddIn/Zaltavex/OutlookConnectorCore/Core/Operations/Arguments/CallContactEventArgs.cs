/*
 * Completion data that reports only whether a contact call succeeded.
 */
namespace Zaltavex.OutlookConnectorCore.Core.Operations.Arguments
{
  public class CallContactEventArgs : ThreadOperationCompletedEventArgs
  {
    public bool Success
    {
      get;
      set;
    }
  }
}
