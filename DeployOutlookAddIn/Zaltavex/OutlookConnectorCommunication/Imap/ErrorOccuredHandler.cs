namespace Zaltavex.OutlookConnectorCommunication.Imap
{
    /// <summary>
    /// Handles an error of the IMAP client or of one of its requests.
    /// </summary>
    public delegate void ErrorOccuredHandler(object sender, ImapErrorEventArgs e);
}
