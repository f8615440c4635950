using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;
using System.Drawing;

namespace Zaltavex.OutlookConnectorCore.ColorManagement
{
    /// <summary>
    /// Store outlook color schema
    /// </summary>
    public class OutlookColors
    {
        //------------------------------------------------------------------
        // PUBLIC CORE CODE
        //------------------------------------------------------------------

        /// <summary>
        /// Create singleton instance
        /// </summary>
        private OutlookColors()
        {

        }

        /// <summary>
        /// Get instance of singleton class and create it if not initialized 
        /// </summary>
        public static OutlookColors Instance
        {
            get { return Nested.instance; }
        }

        /// <summary>
        /// Initialize instance of Outlook colors, store color based on added temp category
        /// </summary>
        public static bool Initialize(Application application)
        {
            try
            {
                m_application = application;
                // A fresh map on each call, so calling again never throws on duplicate keys.
                m_colors = new Dictionary<OlCategoryColor, Color>();

                // A temporary category lets Outlook report the shade it draws for each color.
                string addCategoryKey = "ZaltaVex Temp Category";
                Categories categories = m_application.Session.Categories;
                Category addCategory = categories.Add(addCategoryKey);

                foreach (OlCategoryColor color in Enum.GetValues(typeof(OlCategoryColor)))
                {
                    // None is skipped, so the map has no entry for it.
                    if (color == OlCategoryColor.olCategoryColorNone) continue;
                    addCategory.Color = color;

                    int olColor = (int)addCategory.CategoryGradientBottomColor;
                    // OLE colors are packed as 0x00BBGGRR, and FromOle unpacks that order.
                    Color color_drawing = ColorTranslator.FromOle(olColor);
                    m_colors.Add(color, color_drawing);
                }

                // Removes the temporary category so it does not stay in the user's list.
                categories.Remove(addCategoryKey);

                return true;
            }
            catch
            {
                // The caller sees only false; the map may be partly filled.
                return false;
            }
        }


        /// <summary>
        /// Outlook Application
        /// </summary>
        private static Microsoft.Office.Interop.Outlook.Application m_application;

        /// <summary>
        /// Colors defined in outlook accounts pair, outlook color with hex value in graphics
        /// </summary>
        private static Dictionary<OlCategoryColor, Color> m_colors;

        /// <summary>
        /// Map outlook colors
        /// </summary>
        public Dictionary<OlCategoryColor, Color> Colors
        {
            // Null until Initialize runs, and shared by every access.
            get { return m_colors; }
        }

        /// <summary>
        /// Possible clients
        /// </summary>
        private enum Client
        {
            Server,
            Outlook
        }

        /// <summary>
        /// Nested class to save singleton instance
        /// </summary>
        private class Nested
        {
            /// <summary>
            /// The explicit static constructor keeps the instance from being created before
            /// Instance is first read.
            /// </summary>
            static Nested()
            { }

            /// <summary>
            /// Singleton instance
            /// </summary>
            internal static readonly OutlookColors instance = new OutlookColors();
        }
    }
}
