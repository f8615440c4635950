/*
 * Empty base for completion data, so one event type can carry any operation's result.
 */
using System;

namespace Zaltavex.OutlookConnectorCore.Core.Operations.Arguments
{
  public class ThreadOperationCompletedEventArgs : EventArgs
  {
    public ThreadOperationCompletedEventArgs()
    {
    }
  }
}
