/*
 * Declares the empty interface IRedemptionSession; implementers gain no required members.
 */
namespace Zaltavex.OutlookConnectorDefs.Interfaces
{
    public interface IRedemptionSession
    {
    }
}
