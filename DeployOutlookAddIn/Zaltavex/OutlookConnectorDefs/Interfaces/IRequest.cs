/*
 * Declares a request that yields a string hash key.
 */
namespace Zaltavex.OutlookConnectorDefs.Interfaces
{
    public interface IRequest
    {
        string GetHashKey();
    }
}
