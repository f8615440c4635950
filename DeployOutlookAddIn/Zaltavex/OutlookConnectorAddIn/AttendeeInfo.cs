/*
 * Fills email, name, status and attendee type from the child elements of one XML node; empty or
 * unknown children are skipped, so fields absent from the XML stay null.
 */
using System;
using System.Xml;

namespace Zaltavex.OutlookConnectorAddIn
{
    public class AttendeeInfo
    {
        public string Email;
        public string Name;
        public Nullable<int> Status;
        public Nullable<int> AttendeeType;

        public AttendeeInfo(XmlNode node)
        {
            Parse(node);
        }

        public bool Parse(XmlNode node)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.FirstChild == null) continue;
                switch (child.LocalName)
                {
                    case "Email":
                        Email = child.FirstChild.Value;
                        break;
                    case "Name":
                        Name = child.FirstChild.Value;
                        break;
                    case "Status":
                    case "AttendeeStatus":
                        // Status and AttendeeStatus both set Status, with the later element
                        // winning; non-numeric text makes Convert.ToInt32 throw, so Parse then
                        // ends with an exception instead of returning true.
                        Status = Convert.ToInt32(child.FirstChild.Value);
                        break;
                    case "AttendeeType":
                        AttendeeType = Convert.ToInt32(child.FirstChild.Value);
                        break;
                }
            }
            return true;
        }
    }
}
