/*
 * Signature for handlers of the ClearIgnoreListClicked event.
 */
namespace Zaltavex.OutlookConnectorDefs.Objects
{
    public delegate void ClearIgnoreListClickedDelegate(object sender, ClearIgnoreListEventArgs args);

}
