namespace Zaltavex.OutlookConnectorAddIn
{
    /// <summary>
    /// Handles the expiration of an ignored item (the ItemManager.ItemExpired event).
    /// </summary>
    public delegate void ItemIntegrityCheckHandler(object sender, ItemIntegrityCheckEventArgs e);
}
