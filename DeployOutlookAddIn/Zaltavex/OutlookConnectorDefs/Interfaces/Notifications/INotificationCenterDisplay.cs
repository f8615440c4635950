/*
 * Declares a display for notification logs and ignore-list contents that also removes a folder's
 * ignore list by entry id and exposes the ClearIgnoreListClicked event.
 */
using Zaltavex.OutlookConnectorDefs.Objects;

namespace Zaltavex.OutlookConnectorDefs.Interfaces.Notifications
{
    public interface INotificationCenterDisplay
    {
        event ClearIgnoreListClickedDelegate ClearIgnoreListClicked;

        void AddNotificationLog(NotificationLog notification);

        void AddIgnoreListContent(FolderIgnoreListContent content);

        void ItemIgnored(FolderIgnoreListContent ignoredItem);

        void IgnoreListDeleted(string folderEntryId);
    }
}
