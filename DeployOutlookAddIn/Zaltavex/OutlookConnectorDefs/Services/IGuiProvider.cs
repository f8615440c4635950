/*
 * Declares the empty interface IGuiProvider; implementers gain no required members.
 */
namespace Zaltavex.OutlookConnectorDefs.Services
{
    public interface IGuiProvider
    {
    }
}
