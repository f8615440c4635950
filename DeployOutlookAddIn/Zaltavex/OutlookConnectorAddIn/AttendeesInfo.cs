/*
 * Builds a list of AttendeeInfo objects, one per element child of the given XML node; the
 * constructor parses at once, and each further Parse call appends to the same list.
 */
using System.Collections.Generic;
using System.Xml;

namespace Zaltavex.OutlookConnectorAddIn
{
    public class AttendeesInfo
    {
        public List<AttendeeInfo> Attendees = new List<AttendeeInfo>();

        public AttendeesInfo(XmlNode node)
        {
            Parse(node);
        }

        public bool Parse(XmlNode node)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType != XmlNodeType.Element) continue;
                Attendees.Add(new AttendeeInfo(child));
            }
            return true;
        }
    }
}
