using System.Collections.Generic;

using Zaltavex.OutlookConnectorDefs.Objects;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
    /// <summary>
    /// Represents the command for subscribed contacts
    /// </summary>
    public class CmdSubscribedContacts : CmdContacts
    {
        #region Properties

        /// <summary>
        /// Gets all users for autocompletion
        /// </summary>
        public List<UserPermissions> SubscribedContacts
        {
            // Returns the base m_foundUsers list itself rather than a copy, so callers share
            // whatever CmdContacts collected from the server reply.
            get { return m_foundUsers; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public CmdSubscribedContacts()
            : base("CmdSubscribeContacts", "list ~@@SUBSCRIBEDCONTACTS")
        {
        }

        #endregion
    }
}
