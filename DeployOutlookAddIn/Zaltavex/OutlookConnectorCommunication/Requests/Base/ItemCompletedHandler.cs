namespace Zaltavex.OutlookConnectorCommunication.Requests.Base
{
    /// <summary>
    /// Handles the completion of one item batch of a request.
    /// </summary>
    public delegate void ItemCompletedHandler(object sender, ItemCompletedEventArgs e);
}
