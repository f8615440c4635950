/*
 * Requests the suggested-contacts list through the shared contacts command and exposes the base
 * class's found-user list as SuggestedContacts.
 */
using System.Collections.Generic;

using Zaltavex.OutlookConnectorDefs.Objects;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
    public class CmdSuggestedContacts : CmdContacts
    {
        #region Properties
        public List<UserPermissions> SuggestedContacts { get { return m_foundUsers; } }
        #endregion

        public CmdSuggestedContacts()
            : base("CmdSuggestedContacts", "list ~@@SUGGESTEDCONTACTS")
        { }       
    }
}
