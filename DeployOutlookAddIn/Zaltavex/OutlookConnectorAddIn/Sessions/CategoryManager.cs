using System;
using System.Collections.Generic;
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorDefs.Objects;
using Zaltavex.OutlookConnectorDefs.Services;
using Zaltavex.OutlookConnectorStorage;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Zaltavex.OutlookConnectorAddIn.Sessions
{
    /// <summary>
    /// Keeps the Outlook categories, the server tags and the category table of the database in step.
    /// A category met on one side is recorded without server color, so that the color synchronization
    /// takes its color from that side: from the server when the Outlook color is empty, else from Outlook.
    /// </summary>
    public static class CategoryManager
    {
        /// <summary>
        /// Guards both the database reference and the name cache; never held while calling Outlook.
        /// </summary>
        private static readonly object m_locker = new object();
        private static Database m_database;
        /// <summary>
        /// Cache of the database category table keyed by name. It is replaced as a whole by
        /// ResetDBCategories and otherwise only grows through AddToDatabase.
        /// </summary>
        private static Dictionary<string, Category> m_dbCategories = new Dictionary<string, Category>();

        public static void Initialize(Database database)
        {
            lock (m_locker)
            {
                m_database = database;
            }
            // Runs after the lock is released; it takes the lock itself. With a null database the
            // cache becomes empty.
            ResetDBCategories();
        }

        /// <summary>
        /// Reloads the categories of the database.
        /// </summary>
        public static void ResetDBCategories()
        {
            lock (m_locker)
            {
                Dictionary<string, Category> categories = m_database != null ? m_database.GetCategories() : null;
                // A null result still leaves an empty dictionary, so later ContainsKey calls need
                // no null check.
                m_dbCategories = categories ?? new Dictionary<string, Category>();
            }
        }

        /// <summary>
        /// A category of an Outlook item goes to the server as a tag.
        /// </summary>
        public static void AddCategoryFromOutlook(string name)
        {
            // False for a null or empty name, before Initialize has set a database, and for names
            // already known.
            if (!IsNew(name))
            {
                return;
            }

            try
            {
                Outlook.OlCategoryColor color;
                Dictionary<string, Outlook.OlCategoryColor> outlookCategories = ServiceProvider.Instance.GuiProvider.GetCategories();
                // A name Outlook does not know, or no category list at all, is recorded as red.
                if (outlookCategories == null || !outlookCategories.TryGetValue(name, out color))
                {
                    color = Outlook.OlCategoryColor.olCategoryColorRed;
                }

                Category category = new Category();
                category.Name = name;
                category.Color = color;
                AddToDatabase(category);
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException(string.Format("Unable to add category {0} from Outlook", name), ex);
            }
        }

        /// <summary>
        /// A tag of a server item becomes an Outlook category.
        /// </summary>
        public static void AddCategoryFromServer(string name)
        {
            if (!IsNew(name))
            {
                return;
            }

            try
            {
                Dictionary<string, Outlook.OlCategoryColor> outlookCategories = ServiceProvider.Instance.GuiProvider.GetCategories();
                // An existing Outlook category is left as it is, so its color is kept.
                if (outlookCategories == null || !outlookCategories.ContainsKey(name))
                {
                    if (!ServiceProvider.Instance.GuiProvider.AddCategory(name, Outlook.OlCategoryColor.olCategoryColorRed))
                    {
                        Logger.Instance.WriteLog(LogLevel.Warning, string.Format("Unable to add category {0} to Outlook", name));
                    }
                }

                // No color is set here. The row is recorded even when adding to Outlook failed,
                // because that failure is only logged.
                Category category = new Category();
                category.Name = name;
                AddToDatabase(category);
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException(string.Format("Unable to add category {0} from server", name), ex);
            }
        }

        /// <summary>
        /// Only a fast pre-check. Another thread can add the same name before AddToDatabase runs,
        /// so the check is repeated there.
        /// </summary>
        private static bool IsNew(string name)
        {
            lock (m_locker)
            {
                return !string.IsNullOrEmpty(name) && m_database != null && !m_dbCategories.ContainsKey(name);
            }
        }

        private static void AddToDatabase(Category category)
        {
            lock (m_locker)
            {
                // Second check under the same lock as the Add, so a name added meanwhile by
                // another thread does not make Dictionary.Add throw.
                if (m_dbCategories.ContainsKey(category.Name))
                {
                    return;
                }

                if (m_database.AddCategory(category))
                {
                    // Cached only when the database accepted the row, so a failed insert is tried
                    // again the next time the name is met.
                    m_dbCategories.Add(category.Name, category);
                }
                else
                {
                    Logger.Instance.WriteLog(LogLevel.Warning, string.Format("Unable to add category {0} to database", category.Name));
                }
            }
        }
    }
}
