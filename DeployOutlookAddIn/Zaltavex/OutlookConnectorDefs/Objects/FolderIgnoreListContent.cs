/*
 * An immutable summary of a folder's ignore list: the folder's name, an entry count and the Folder
 * object itself. All three are set once by the constructor and can only be read afterward.
 */
using Zaltavex.OutlookConnectorObjects.Objects;

namespace Zaltavex.OutlookConnectorDefs.Objects
{
    public class FolderIgnoreListContent
    {
        public string FolderName
        {
            get;
            private set;
        }

        public int Count
        {
            get;
            private set;
        }

        public Folder FolderObject
        {
            get;
            private set;
        }

        public FolderIgnoreListContent(string folderName, int count, Folder folderObject)
        {
            FolderName = folderName;
            Count = count;
            FolderObject = folderObject;
        }
    }
}
