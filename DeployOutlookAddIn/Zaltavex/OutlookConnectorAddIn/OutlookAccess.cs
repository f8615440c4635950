/*
 * Finds the file path of the PST behind the default store of the shared Redemption session. It
 * returns an empty string when that store is neither an ANSI nor a Unicode PST, or when reading it
 * throws. An optional debug pass first logs each store that casts to a PST store.
 */
using System;
using Zaltavex.OutlookConnectorAddIn.Sessions;
using System.Diagnostics;
using Outlook = Microsoft.Office.Interop.Outlook;
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorDefs.Exceptions;
using System.Net.NetworkInformation;
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.OutlookConnectorDefs.Interfaces.Core;

namespace Zaltavex.OutlookConnectorAddIn
{
    public static class OutlookAccess
    {
        /// <summary>
        /// Same lookup with the per-store debug logging switched off.
        /// </summary>
        public static string GetPSTPath()
        {
            return GetPSTPath(false);
        }

        public static string GetPSTPath(bool log)
        {
            var pstPath = String.Empty;
            // The stores collection is read outside the try block, so a failure to get the session
            // or its stores reaches the caller instead of being logged here.
            var stores = RdoSessionManager.Instance.GetSession().Stores;
            try
            {
                if (log)
                {
                    Logger.Instance.WriteLog(LogLevel.Debug, String.Format("[PST PATH] Store count: {0}", stores.Count));

                    // Store indexes are 1-based, so the loop runs from 1 to Count inclusive.
                    for (var i = 1; i <= stores.Count; i++)
                    {
                        // Stores that are not PST stores give null from the cast and are skipped.
                        var store = stores[i] as Redemption.RDOPstStore;
                        if (store == null) continue;
                        // Each store is logged inside its own try, so one store whose properties
                        // throw does not stop the others from being listed.
                        try
                        {
                            Logger.Instance.WriteLog(LogLevel.Debug, String.Format("[PST PATH] Store is default: {0} (EID: {1}), kind: {2}. This store's PST path : {3}",
                                stores[i].Default, stores[i].EntryID, stores[i].StoreKind.ToString(), store.PstPath));
                        }
                        catch (Exception e)
                        {
                            Logger.Instance.WriteException("Store", e);
                        }
                    }
                }

                var defaultStore = stores.DefaultStore;
                try
                {
                    if (defaultStore.StoreKind == Redemption.TxStoreKind.skPstAnsi || defaultStore.StoreKind == Redemption.TxStoreKind.skPstUnicode)
                    {
                        var store = (Redemption.RDOPstStore)defaultStore;
                        pstPath = store.PstPath;
                    }
                }
                finally
                {
                    // Released in finally, so the reference is dropped even when the kind check or
                    // the cast throws.
                    if (defaultStore != null && System.Runtime.InteropServices.Marshal.IsComObject(defaultStore)) { System.Runtime.InteropServices.Marshal.ReleaseComObject(defaultStore); }
                    defaultStore = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("GetPSTPath", ex);
            }

            return pstPath;
        }
    }
}
