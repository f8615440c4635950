/*
 * A notification entry holding message text, a type and a list of detail lines, all fixed at
 * construction.
 */
using System.Collections.Generic;

namespace Zaltavex.OutlookConnectorDefs.Objects
{
    public class NotificationLog
    {
        /// <summary>
        /// The upper-case names are aliases with the same underlying values, so ERROR equals Error,
        /// SUCCESS equals ItemSync and NOSTATUS equals FolderSync. A switch cannot have case labels
        /// for both names of a pair.
        /// </summary>
        public enum NotificationTypes
        {
            Error,
            Information,
            ItemSync,
            FolderSync,
            System,

            ERROR = Error,
            INFORMATION = Information,
            SUCCESS = ItemSync,
            NOSTATUS = FolderSync,
            CRITICAL = System
        }

        private readonly List<string> m_details = new List<string>();

        private NotificationTypes m_notificationType;

        #region Properties
        public string Text
        {
            get;
            private set;
        }

        public NotificationTypes NotificationType
        {
            get
            {
                return m_notificationType;
            }
        }

        public List<string> Details
        {
            get
            {
                return m_details;
            }
        }
        #endregion

        /// <summary>
        /// Details returns the very list passed in here, which replaces the empty initial list.
        /// Later changes the caller makes to that list show through, and a null argument makes
        /// Details null.
        /// </summary>
        public NotificationLog(string text, List<string> details, NotificationTypes notificationType)
        {
            m_details = details;
            m_notificationType = notificationType;
            Text = text;
        }
    }
}
