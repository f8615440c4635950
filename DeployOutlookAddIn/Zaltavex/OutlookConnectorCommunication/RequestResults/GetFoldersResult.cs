/*
 * Wraps the root Folder returned by a folder-list request; it is set once in the constructor.
 */
using Zaltavex.OutlookConnectorObjects.Objects;
namespace Zaltavex.OutlookConnectorCommunication.RequestResults
{
    public class GetFoldersResult
    {
        public Folder RootFolder { get; private set; }
        public GetFoldersResult(Folder folder)  { RootFolder = folder; }
    }
}
