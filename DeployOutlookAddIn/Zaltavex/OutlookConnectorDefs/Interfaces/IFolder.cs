/*
 * Declares the empty interface IFolder; implementers gain no required members.
 */
namespace Zaltavex.OutlookConnectorDefs.Interfaces
{
    public interface IFolder
    {
    }
}
