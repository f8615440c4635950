/*
 * Reconciles category colors between the IMAP server's tag colors, Outlook's category list and the
 * local database, using the database rows as the last agreed state. Start loads all three into
 * name-keyed dictionaries, runs InitialSync when the database holds no categories and Sync
 * otherwise, and each pass writes the chosen colors to the database while queuing pending changes
 * in m_serverUpdates and m_outlookUpdates. Update then pushes those queues, server first and
 * Outlook second. Server colors are "#RRGGBB" strings and Outlook colors are OlCategoryColor
 * values, converted through the OutlookColors table, with red on the Outlook side and an empty
 * string on the server side both meaning no color.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorAddIn.Sessions;
using Zaltavex.OutlookConnectorCommunication.Imap;
using Zaltavex.OutlookConnectorCore.ColorManagement;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorDefs.Objects;
using Zaltavex.OutlookConnectorDefs.Services;
using Zaltavex.OutlookConnectorStorage;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Zaltavex.OutlookConnectorCore.Core.Colors
{
    public class ColorSync
    {
        /// <summary>
        /// Database snapshot keyed by category name, loaded once per Start; an empty snapshot
        /// selects InitialSync, and PrepareUpdate uses it to choose between updating and adding a
        /// row.
        /// </summary>
        private Dictionary<string, Category> m_dbCategories;
        private Database m_database;
        private Dictionary<string, Outlook.OlCategoryColor> m_outlookCategories;
        /// <summary>
        /// Outlook changes queued by a sync pass and applied by Update; rebuilt at the start of
        /// each pass.
        /// </summary>
        private Dictionary<string, Outlook.OlCategoryColor> m_outlookUpdates;
        /// <summary>
        /// Built by GetServerState; PrepareUpdateServer changes these TagColor objects in place
        /// before queuing them, so m_serverUpdates holds the same instances.
        /// </summary>
        private Dictionary<string, TagColor> m_serverCategories;
        private List<TagColor> m_serverUpdates;

        private ImapClient m_imap;
        /// <summary>
        /// Settles the case where both sides carry a color that differs: true copies the server
        /// color to Outlook, false copies Outlook's color to the server.
        /// </summary>
        private bool m_serverWins;

        /// <summary>
        /// Names the side that receives the change: Server means Outlook's color is pushed to the
        /// server, Outlook means the server color is pulled into Outlook.
        /// </summary>
        private enum Client
        {
            Server = 0,
            Outlook = 1
        }

        public ColorSync(ImapClient imap, Database database, bool serverWins)
        {
            m_imap = imap;
            m_database = database;
            m_serverWins = serverWins;
        }

        /// <summary>
        /// Returns false if any state load, sync pass or update fails; any exception, including one
        /// from parsing a malformed server color, is logged and also gives false.
        /// </summary>
        public bool Start()
        {
            try
            {
                if (!GetServerState())
                {
                    return false;
                }
                if (!GetOutlookState())
                {
                    return false;
                }
                if (!GetDBState())
                {
                    return false;
                }

                bool serverState;
                if (m_dbCategories.Count == 0)
                {
                    serverState = InitialSync();
                }
                else
                {
                    serverState = Sync();
                }

                // Runs after either pass, even one that returned false, but is skipped when an
                // exception is thrown.
                CategoryManager.ResetDBCategories();

                if (!serverState)
                {
                    return false;
                }
                // Server and Outlook are only changed once every database write in the pass has
                // succeeded.
                return Update();
            }
            catch (Exception e)
            {
                Logger.Instance.WriteLog("EXCEPTION: Color sync: " + e.Message + e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// A single empty or duplicate server name aborts the whole color sync, since categories
        /// are matched by name.
        /// </summary>
        private bool GetServerState()
        {
            var serverCategories = new List<TagColor>();
            if (m_imap.GetTagColors(ref serverCategories) != CallResult.Success)
            {
                Logger.Instance.WriteLog("ERROR: Category sync: Unable to get server state!");
                return false;
            }

            m_serverCategories = new Dictionary<string, TagColor>();
            foreach (TagColor sc in serverCategories)
            {
                if (String.IsNullOrEmpty(sc.Name))
                {
                    Logger.Instance.WriteLog("ERROR: Category sync: Server category with empty name!");
                    return false;
                }
                if (m_serverCategories.ContainsKey(sc.Name))
                {
                    Logger.Instance.WriteLog(String.Format("ERROR: Category sync: Server category name ({0}) duplicity detected!", sc.Name));
                    return false;
                }
                m_serverCategories.Add(sc.Name, sc);
            }
            
            return true;
        }

        private bool GetOutlookState()
        {
            m_outlookCategories = ServiceProvider.Instance.GuiProvider.GetCategories();

            return m_outlookCategories != null;
        }

        private bool GetDBState()
        {
            m_dbCategories = m_database.GetCategories();

            return m_dbCategories != null;
        }

        /// <summary>
        /// Picks the Outlook preset nearest in Euclidean RGB distance to a "#RRGGBB" server color;
        /// a null or empty color maps to red.
        /// </summary>
        private Outlook.OlCategoryColor GetOutlookColor(string serverCategoryColor)
        {
            if (String.IsNullOrEmpty(serverCategoryColor))
            {
                return Outlook.OlCategoryColor.olCategoryColorRed;
            }

            var serverColor = ColorTranslator.FromHtml(serverCategoryColor);
            var retValue = Outlook.OlCategoryColor.olCategoryColorRed;
            // Larger than the greatest possible RGB distance, sqrt(3 × 255²) ≈ 441.7, so the first
            // preset always replaces it.
            double diff = 200000d;
            foreach (KeyValuePair<Outlook.OlCategoryColor, Color> color in OutlookColors.Instance.Colors)
            {
                // Example: a server color (10, 20, 30) against a preset (13, 24, 30) gives sqrt(9
                // + 16 + 0) = 5.
                double currentDiff = Math.Sqrt(Math.Pow(Convert.ToDouble(color.Value.R - serverColor.R), 2) + Math.Pow(Convert.ToDouble(color.Value.G - serverColor.G), 2) + Math.Pow(Convert.ToDouble(color.Value.B - serverColor.B), 2));
                if (currentDiff == 0)
                {
                    return color.Key;
                }
                // The strict comparison keeps the earlier preset when two are equally near.
                if (currentDiff < diff)
                {
                    diff = currentDiff; 
                    retValue = color.Key;
                }
            }
            return retValue;
        }

        /// <summary>
        /// Inverse of GetOutlookColor: red becomes an empty string, and any other preset becomes
        /// uppercase "#RRGGBB", e.g. (255, 128, 0) gives "#FF8000". A color missing from the table
        /// throws KeyNotFoundException.
        /// </summary>
        private string GetServerColor(Outlook.OlCategoryColor outlookCategoryColor)
        {
            if (outlookCategoryColor == Outlook.OlCategoryColor.olCategoryColorRed)
            {
                return String.Empty;
            }

            var outlookColor = OutlookColors.Instance.Colors[outlookCategoryColor];
            return "#" + outlookColor.R.ToString("X2") + outlookColor.G.ToString("X2") + outlookColor.B.ToString("X2");
        }

        /// <summary>
        /// Makes Outlook the source. The name must exist in both m_outlookCategories and
        /// m_serverCategories, or the indexers throw.
        /// </summary>
        private void PrepareUpdateServer(ref Category category)
        {
            category.Color = m_outlookCategories[category.Name];
            category.ServerColor = GetServerColor(category.Color);
            // The string comparison is ordinal, so "#ff8000" against "#FF8000" counts as a change
            // and is queued.
            if (m_serverCategories[category.Name].Color != category.ServerColor)
            {
                m_serverCategories[category.Name].Color = category.ServerColor;
                m_serverUpdates.Add(m_serverCategories[category.Name]);
            }
        }

        /// <summary>
        /// Makes the server the source, rounding its color to the nearest Outlook preset; Outlook
        /// is queued only when that preset differs from its current color.
        /// </summary>
        private void PrepareUpdateOutlook(ref Category category)
        {
            category.ServerColor = m_serverCategories[category.Name].Color;
            category.Color = GetOutlookColor(category.ServerColor);
            if (m_outlookCategories[category.Name] != category.Color)
            {
                // Add throws on a duplicate name; each name reaches this at most once per pass
                // because the loop keys are unique.
                m_outlookUpdates.Add(category.Name, category.Color);
            }
        }

        /// <summary>
        /// Sets both colors on the category for the given direction, then stores it, so the
        /// database row records the state both sides will hold after Update.
        /// </summary>
        private bool PrepareUpdate(ref Category category, Client client)
        {
            if (client == Client.Server)
            {
                PrepareUpdateServer(ref category);
            }
            else
            {
                PrepareUpdateOutlook(ref category);
            }

            // Checks the snapshot taken at load time; during InitialSync it is empty, so each
            // category is added.
            if (m_dbCategories.ContainsKey(category.Name))
            {
                if (!m_database.UpdateCategory(category))
                {
                    Logger.Instance.WriteLog("ERROR: Category sync: Problem with update category in DB!");
                    return false;
                }
            }
            else
            {
                if (!m_database.AddCategory(category))
                {
                    Logger.Instance.WriteLog("ERROR: Category sync: Problem with add category to DB!");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// If the server update fails, the Outlook changes are not applied. Empty queues cause no
        /// call.
        /// </summary>
        private bool Update()
        {    
            if (m_serverUpdates.Count > 0)
            {
                if (m_imap.SetTagColors(m_serverUpdates) != CallResult.Success)
                {
                    Logger.Instance.WriteLog("ERROR: Category sync: Unable to set server state!");
                    return false;
                }
            }
            if (m_outlookUpdates.Count > 0)
            {
                if (!ServiceProvider.Instance.GuiProvider.UpdateCategories(m_outlookUpdates))
                {
                    Logger.Instance.WriteLog("ERROR: Category sync: Unable to set Outlook state!");
                    return false;
                }   
            }
            return true;
        }

        /// <summary>
        /// First run with no database history: only names present on both sides are reconciled, and
        /// those found on one side only are ignored.
        /// </summary>
        private bool InitialSync()
        {
            m_serverUpdates = new List<TagColor>();
            m_outlookUpdates = new Dictionary<string, Outlook.OlCategoryColor>();
            TagColor serverCategory;
            foreach (KeyValuePair<string, Outlook.OlCategoryColor> outlookCategory in m_outlookCategories)
            {
                if (m_serverCategories.TryGetValue(outlookCategory.Key, out serverCategory))
                {
                    var category = new Category();
                    category.Name = outlookCategory.Key;
                    // Placeholder values that PrepareUpdate overwrites from the source side.
                    category.Color = Outlook.OlCategoryColor.olCategoryColorRed;
                    category.ServerColor = string.Empty;

                    // Server has no color, so Outlook's color is pushed.
                    if (String.IsNullOrEmpty(serverCategory.Color))
                    {
                        if (!PrepareUpdate(ref category, Client.Server))
                        {
                            return false;
                        }
                    }
                    else if (outlookCategory.Value == Outlook.OlCategoryColor.olCategoryColorRed)
                    {
                        // Outlook shows red, which counts as no color, while the server has one,
                        // so the server color is pulled.
                        if (!PrepareUpdate(ref category, Client.Outlook))
                        {
                            return false;
                        }
                    }
                    else if (m_serverWins)
                    {
                        // Both sides are colored, so m_serverWins picks the winner.
                        if (!PrepareUpdate(ref category, Client.Outlook))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (!PrepareUpdate(ref category, Client.Server))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Compares each database row with both sides to find which side changed since the last
        /// sync. Categories unknown to the database are not looked at here.
        /// </summary>
        private bool Sync()
        {
            m_serverUpdates = new List<TagColor>();
            m_outlookUpdates = new Dictionary<string, Outlook.OlCategoryColor>();
            Category category;
            foreach (KeyValuePair<string, Category> dbCategory in m_dbCategories)
            {
                category = dbCategory.Value;

                if (!m_serverCategories.ContainsKey(category.Name) || !m_outlookCategories.ContainsKey(category.Name))
                {
                    // A row is deleted only when the name is gone from both sides; if it is
                    // missing from one side only, the row is kept and nothing is changed.
                    if (!m_serverCategories.ContainsKey(category.Name) && !m_outlookCategories.ContainsKey(category.Name))
                    {
                        if (!m_database.DeleteCategory(category))
                        {
                            Logger.Instance.WriteLog("ERROR: Category sync: Problem with delete category from DB!");
                            return false;
                        }
                    }
                }
                else if (category.ServerColor == null)
                {
                    // The row has no server color recorded, so the direction depends on whether an
                    // Outlook color is recorded.
                    if (String.IsNullOrEmpty(category.OutlookColor))
                    {
                        if (!PrepareUpdate(ref category, Client.Outlook))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (!PrepareUpdate(ref category, Client.Server))
                        {
                            return false;
                        }
                    }
                }
                else if (String.IsNullOrEmpty(category.OutlookColor))
                {
                    // A recorded server color without an Outlook color is treated as inconsistent
                    // and aborts the pass.
                    Logger.Instance.WriteLog("ERROR: Category sync: Category has set server color but not Outlook color in DB!");
                    return false;
                }
                else if (category.ServerColor != m_serverCategories[category.Name].Color && category.Color != m_outlookCategories[category.Name])
                {
                    // Both sides differ from the row, so m_serverWins decides.
                    if (m_serverWins)
                    {
                        if (!PrepareUpdate(ref category, Client.Outlook))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (!PrepareUpdate(ref category, Client.Server))
                        {
                            return false;
                        }
                    }
                }
                else if (category.Color != m_outlookCategories[category.Name])
                {
                    // Only Outlook changed since the row was written, so its color goes to the
                    // server.
                    if (!PrepareUpdate(ref category, Client.Server))
                    {
                        return false;
                    }
                }
                else if (category.ServerColor != m_serverCategories[category.Name].Color)
                {
                    // Only the server changed, so its color goes to Outlook.
                    if (!PrepareUpdate(ref category, Client.Outlook))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
