/*
 * Declares an item whose content is a readable and writable string.
 */
namespace Zaltavex.OutlookConnectorDefs.Interfaces
{
    public interface IConnectorItem
    {
        string Content { get; set; }
    }
}
