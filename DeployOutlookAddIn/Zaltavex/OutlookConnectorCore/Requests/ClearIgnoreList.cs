/*
 * Carries a folder for an ignore-list clear, keyed by its OutlookId so only one request per folder
 * is pending.
 */
using Zaltavex.OutlookConnectorCore.Requests.Base;
using Zaltavex.OutlookConnectorObjects.Objects;

namespace Zaltavex.OutlookConnectorCore.Requests
{
    public class ClearIgnoreList : RequestBase
    {
        public Folder PopupFolder { get; private set; }

        public ClearIgnoreList(Folder folder)
            : base()
        {
            PopupFolder = folder;
        }

        public override string GetHashKey()
        {
            // PopupFolder must not be null here, or reading OutlookId throws.
            return string.Format("200_{0}", PopupFolder.OutlookId);
        }
    }
}
