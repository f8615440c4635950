using System;

namespace Zaltavex.OutlookConnectorCommunication.SmtpServer
{
    /// <summary>
    /// Raised when a client connects to the local SMTP proxy: a synchronization is requested.
    /// </summary>
    public delegate void SmtpRequestOccured(object sender, EventArgs e);
}
