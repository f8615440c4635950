/*
 * Declares receiving notification logs, reports of ignored items per folder, and deletion of a
 * folder's ignore list by entry id.
 */
using Zaltavex.OutlookConnectorDefs.Objects;
using Zaltavex.OutlookConnectorObjects.Objects;

namespace Zaltavex.OutlookConnectorDefs.Interfaces.Notifications
{
	public interface INotificationCenter
	{
		void AddNotificationLog(NotificationLog notification);

        void ItemIgnored(Folder folder);

        void IgnoreListDeleted(string folderEntryId);
    }
}
