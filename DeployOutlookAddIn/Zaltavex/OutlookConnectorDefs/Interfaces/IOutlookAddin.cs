/*
 * Declares item save, delete, move and update, folder create, delete, rename and move, each
 * returning a bool, plus opening and closing a session.
 */
using Zaltavex.OutlookConnectorDefs.Objects;

namespace Zaltavex.OutlookConnectorDefs.Interfaces
{
    public interface IOutlookAddin
    {
        bool Save(IConnectorItem item);

        bool Delete(IConnectorItem item);

        bool Move(IConnectorItem item, IFolder folder);

        bool Update(IConnectorItem item);

        bool CreateFolder(IFolder folder);

        bool DeleteFolder(IFolder folder);

        bool RenameFolder(IFolder folder);

        bool MoveFolder(IFolder folder, string location);

        IRedemptionSession EstablishSession(object login);

        void CloseSession();
    }
}
