/*
 * Reads one exception element into nullable fields, and any field whose element is missing stays
 * null. Unlike EventInfo, a value is taken from the element's first child node rather than
 * InnerText, and elements with no child are skipped. Sensitivity is matched here as
 * "Cal:Sensitivity", whereas EventInfo expects a bare "Sensitivity". Dates go through
 * GenericItemManager.DateConvert, just as the event's dates do.
 */
using Zaltavex.GarviTra.Log;
using System;
using System.Xml;

namespace Zaltavex.OutlookConnectorAddIn
{
    public class ExceptionInfo
    {
        public Nullable<DateTime> ExceptionStartTime;
        public Nullable<bool> IsDeleted;
        public Nullable<bool> AllDayEvent;
        public string Body;
        public Nullable<int> BusyStatus;
        public string Categories;
        public Nullable<DateTime> End;
        public string Location;
        public Nullable<int> Reminder;
        public Nullable<int> Sensitivity;
        public Nullable<DateTime> Start;
        public string Subject;

        /// <summary>
        /// Always returns true. Non-numeric text in an integer element makes Convert.ToInt32 throw
        /// out of this method instead of producing false.
        /// </summary>
        public bool Parse(XmlNode exceptionNode)
        {
            foreach (XmlNode child in exceptionNode.ChildNodes)
            {
                // An empty element such as <Cal:Body/> has no FirstChild, so it is skipped and its
                // field keeps any earlier value.
                if (child.FirstChild == null) continue;
                switch (child.Name)
                {
                    case "ExceptionStartTime":
                        ExceptionStartTime = GenericItemManager.DateConvert(child.FirstChild.Value
                            , true);
                        break;
                    case "IsDeleted":
                        // Only "1" sets IsDeleted to true; any other text sets it to false.
                        IsDeleted = child.FirstChild.Value == "1";
                        break;
                    case "Cal:AllDayEvent":
                        AllDayEvent = child.FirstChild.Value == "1";
                        break;
                    case "Cal:Body":
                        Body = child.FirstChild.Value;
                        break;
                    case "Cal:BusyStatus":
                        BusyStatus = Convert.ToInt32(child.FirstChild.Value);
                        break;
                    case "Cal:Categories":
                        Categories = GenericItemManager.CategoriesImport(child);
                        break;
                    case "Cal:End":
                        End = GenericItemManager.DateConvert(child.FirstChild.Value
                            , true);
                        break;
                    case "Cal:Location":
                        Location = child.FirstChild.Value;
                        break;
                    case "Cal:Reminder":
                        Reminder = Convert.ToInt32(child.FirstChild.Value);
                        break;
                    case "Cal:Sensitivity":
                        Sensitivity = Convert.ToInt32(child.FirstChild.Value);
                        break;
                    case "Cal:Start":
                        Start = GenericItemManager.DateConvert(child.FirstChild.Value
                            , true);
                        break;
                    case "Cal:Subject":
                        Subject = child.FirstChild.Value;
                        break;
                }
            }
            return true;
        }
    }
}
