/*
 * A named module that reports aborting and can be stopped.
 */
namespace Zaltavex.OutlookConnectorDefs.Interfaces
{
    public interface IModule 
    {

        string Name { get; }
        bool IsAborting { get; }

        void Stop();
    }
}
