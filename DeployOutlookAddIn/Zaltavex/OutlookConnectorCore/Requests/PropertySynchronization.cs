/*
 * Requests property synchronization for one entry, optionally forced.
 */
using Zaltavex.OutlookConnectorCore.Requests.Base;

namespace Zaltavex.OutlookConnectorCore.Requests
{
    public class PropertySynchronization : RequestBase 
    {
        public string EntryID { get; private set; }

        public bool Force { get; private set; }

        public PropertySynchronization(string entryID)
            : base()
        {
            EntryID = entryID;
            Force = false;
        }

        public PropertySynchronization(string entryID, bool force)
            : base()
        {
            EntryID = entryID;
            Force = force;
        }

        public override string GetHashKey()
        {
            // Force is part of the key, so a forced and an unforced request for entry E
            // ("8_E_True" and "8_E_False") are queued separately.
            return string.Format("8_{0}_{1}", EntryID, Force);
        }
    }
}
