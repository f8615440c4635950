using System;
using Zaltavex.OutlookConnectorDefs.Interfaces.Core;

/// <summary>
///
///  Event args for sync started.
///   
///  Description: 
///      This class represents event args for sync event. It wrap progress object of 
///  the running sync.
/// </summary>
public class ProgressEventArgs : EventArgs
{
    /// <summary>
    /// Progress of the running sync; null until the sender assigns it.
    /// </summary>
    public IProgress Progress { get; set; }
}
