/*
 * Stores a category as a name plus two color strings, and Color converts OutlookColor to and from
 * the Outlook interop enum.
 */
using Microsoft.Office.Interop.Outlook;

namespace Zaltavex.OutlookConnectorDefs.Objects
{
    /// <summary>
    /// Represents an Category object based in the http://msdn.microsoft.com/en-us/library/microsoft.office.interop.outlook.category.aspx
    /// </summary>
    public class Category
    {
        public string Name
        {
            get;
            set;
        }

        public string ServerColor
        {
            get;
            set;
        }

        public string OutlookColor
        {
            get;
            set;
        }

        /// <summary>
        /// The getter parses OutlookColor as a byte and casts it to the enum. Null, non-numeric or
        /// out-of-range text such as "300" falls back to olCategoryColorRed. The setter stores the
        /// enum's numeric value as decimal text and never touches ServerColor.
        /// </summary>
        public OlCategoryColor Color
        {
            get
            {
                byte result;
                return byte.TryParse(OutlookColor, out result) ? (OlCategoryColor)result : OlCategoryColor.olCategoryColorRed;
            }
            set
            {
                OutlookColor = ((byte)value).ToString();
            }
        }
    }
}
