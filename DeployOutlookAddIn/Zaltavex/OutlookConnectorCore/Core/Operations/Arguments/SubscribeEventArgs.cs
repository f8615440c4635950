/*
 * Completion data that reports whether every subscription change in a batch succeeded.
 */
namespace Zaltavex.OutlookConnectorCore.Core.Operations.Arguments
{
  public class SubscribeEventArgs : ThreadOperationCompletedEventArgs
  {
    public bool Success
    {
      get;
      set;
    }
  }
}
