/*
 * Event arguments that carry one folder's ignore-list summary to event handlers. The content is
 * fixed when the object is constructed.
 */
using System;

namespace Zaltavex.OutlookConnectorDefs.Objects
{
    public class ClearIgnoreListEventArgs : EventArgs
    {
        public FolderIgnoreListContent IgnoreListContent
        {
            get;
            private set;
        }

        public ClearIgnoreListEventArgs(FolderIgnoreListContent ignoreListContent)
        {
            IgnoreListContent = ignoreListContent;
        }
    }
}
