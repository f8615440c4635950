/*
 * Holds a recurrence pattern read from an XML node when the object is constructed. Each recognised
 * child element that has a child node sets its nullable field. Fields for elements that are
 * missing or empty stay null. Integer values use Convert.ToInt32 and Until goes through
 * GenericItemManager.DateConvert, just as the event's dates do.
 */
using Zaltavex.GarviTra.Log;
using System;
using System.Xml;

namespace Zaltavex.OutlookConnectorAddIn
{
    public class RecurrenceInfo
    {
        public Nullable<int> RecurrenceType;
        public Nullable<int> DayOfMonth;
        public Nullable<int> DayOfWeekMask;
        public Nullable<int> Interval;
        public Nullable<int> Instance;
        public Nullable<int> MonthOfYear;
        public Nullable<int> Occurrences;
        public Nullable<DateTime> Until;

        /// <summary>
        /// The result of Parse is discarded. A FormatException from non-numeric text escapes the
        /// constructor, so the object is never created.
        /// </summary>
        public RecurrenceInfo(XmlNode node)
        {
            Parse(node);
        }

        public bool Parse(XmlNode node)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                // Elements with no child node, such as an empty <Until/>, are skipped and leave
                // their field null.
                if (child.FirstChild == null) continue;
                switch (child.Name)
                {
                    case "RecurrenceType":
                        RecurrenceType = Convert.ToInt32(child.FirstChild.Value);
                        break;
                    case "DayOfMonth":
                        DayOfMonth = Convert.ToInt32(child.FirstChild.Value);
                        break;
                    case "DayOfWeekMask":
                        DayOfWeekMask = Convert.ToInt32(child.FirstChild.Value);
                        break;
                    case "Interval":
                        Interval = Convert.ToInt32(child.FirstChild.Value);
                        break;
                    case "Instance":
                        Instance = Convert.ToInt32(child.FirstChild.Value);
                        break;
                    case "MonthOfYear":
                        MonthOfYear = Convert.ToInt32(child.FirstChild.Value);
                        break;
                    case "Occurrences":
                        Occurrences = Convert.ToInt32(child.FirstChild.Value);
                        break;
                    case "Until":
                        Until = GenericItemManager.DateConvert(child.FirstChild.Value,
                            true);
                        break;
                }
            }
            // Always returns true once the loop finishes; failures surface only as exceptions.
            return true;
        }
    }
}
