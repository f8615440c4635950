using System;

namespace Zaltavex.OutlookConnectorCommunication.PopServer
{
    /// <summary>
    /// Raised when a client connects to the local POP3 server: a synchronization is requested.
    /// </summary>
    public delegate void SyncRequestOccured(object sender, EventArgs e);
}
