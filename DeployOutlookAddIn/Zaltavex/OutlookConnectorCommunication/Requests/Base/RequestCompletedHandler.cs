namespace Zaltavex.OutlookConnectorCommunication.Requests.Base
{
    /// <summary>
    /// Handles the completion of a whole request.
    /// </summary>
    public delegate void RequestCompletedHandler(object sender, RequestCompletedEventArgs e);
}
