/*
 * Online or offline state; UPDATED is an alias with Online's value.
 */
namespace Zaltavex.OutlookConnectorDefs.Enums
{
    public enum ConnectorStatus
    {
        Online = 0,
        Offline = 1,
        UPDATED = Online
    }
}
