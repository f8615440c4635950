using System.Threading.Tasks;

namespace Zaltavex.OutlookConnectorDefs.Enums
{
    public enum DefaultFolderType
    {
        None = 0,
        Inbox,
        Drafts,
        Trash,
        Sent,
        Event,
        Contact,
        Journal,
        Files,
        Task,
        Note,
        Mail,
        Spam,
        Rss,
        Outbox,
        Conference,
    }
}
