/*
 * Sends subscribe and unsubscribe requests for a user's folder to the configured host's webmail
 * request path, authenticated with the account in ConnectorSettings, and parses a header of
 * key="value" attributes into Details. ParseHeader turns the numeric rights mask into two
 * localized, comma-separated lists, one for folder rights and one for item rights. Both static
 * methods log errors and report failure by returning false.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using Zaltavex.GarviTra.Log;
using Zaltavex.GarviTra.Parsers;
using Zaltavex.OutlookConnectorStorage;
using Setup.Core;

namespace Zaltavex.OutlookConnectorCore.Core.Items.Supportive
{
    public class Subscriber
    {
        /// <summary>
        /// Result of ParseHeader. Folder is URL-decoded and User is left as found, while the two
        /// rights fields hold display text rather than the raw mask.
        /// </summary>
        public struct Details
        {
            public string User;
            public string Folder;
            public string ItemsRights;
            public string FolderRights;
            public bool Ssl;
        }

        /// <summary>
        /// Values placed in the method= query parameter by AssignOperationCommand.
        /// </summary>
        private const string c_subscribe = "subscribe";
        private const string c_unsubscribe = "unsubscribe";

        public enum Operation
        {
            Subscribe,
            Unsubscribe
        }

        /// <summary>
        /// Bits tested against the parsed right value; only the folder read, write and delete bits
        /// and the Delete, Modify, Write, FolderLookup and Admin bits appear in the text.
        /// </summary>
        [Flags]
        private enum GWR
        {
            GWR_Owner = 0x0001, // User is the owner of the container
            GWR_Write = 0x0002, // Items may be added or modified
            GWR_Admin = 0x0004, // container administrator rights
            GWR_Delete = 0x0008, // item may be deleted 
            GWR_Modify = 0x0010, // item may be modified
            GWR_FolderLookup = 0x0020, // Folder is visible 
            GWR_FolderRead = 0x0040, // Folder's view data may be read
            GWR_FolderWrite = 0x0080, // Folder's view data may be modified
            GWR_FolderDelete = 0x0100, // Folder may be deleted or renamed
            GWR_KeepMask = 0x0200, // Item may be KEEPed.
            GWR_PostMask = 0x0400, // Item may be POSTed
            GWR_ExpungeMask = 0x0800, // Message may be deleted
        } ;

        /// <summary>
        /// Each pattern captures the text between the quotes after its key. The lazy quantifier
        /// stops at the first closing quote, and only the first match in the header is used.
        /// </summary>
        private static Regex RgxMethod = new Regex("method=\"(?<METHOD>[a-zA-Z]+?)\"");
        private static Regex RgxFolder = new Regex("folder=\"(?<FOLDER>.+?)\"");
        private static Regex RgxUser = new Regex("user=\"(?<USER>.+?)\"");
        private static Regex RgxRight = new Regex("right=\"(?<RIGHT>.+?)\"");
        private static Regex RgxUrl = new Regex("url=\"(?<URL>.+?)\"");

        /// <summary>
        /// Placeholder {4} carries the method, so it appears before user ({2}) and folder ({3}) in
        /// the URL; useSsl only switches the scheme to https.
        /// </summary>
        public static bool PerformSubscribe(string user, string folder, bool useSsl, Operation operation)
        {
            bool retValue = false;

            try
            {
                using (WebClient client = new WebClient())
                {
                    string query = String.Format("http{0}://{1}/webmail/request/?method={4}&user={2}&folder={3}",
                        useSsl ? "s" : "", 
                        ConnectorSettings.Instance.Hostname,
                        Conversions.SafeURLEncode(user),
                        Conversions.SafeURLEncode(folder),
                        AssignOperationCommand(operation));

                    client.Credentials = new NetworkCredential(ConnectorSettings.Instance.Email, ConnectorSettings.Instance.Password);
                    // WebClient throws on an error status or network failure, so reaching the next
                    // line means the request succeeded; the response body is not examined.
                    byte[] response = client.DownloadData(query);
                    retValue = true;
                }
            }
            catch (Exception e)
            {
                Logger.Instance.WriteLog(LogLevel.Error, String.Format("Unable to complete subscription {0}", e.Message));
                retValue = false;
            }
            return retValue;
        }

        /// <summary>
        /// Any value outside the two cases returns null, which String.Format writes as an empty
        /// method value.
        /// </summary>
        private static string AssignOperationCommand(Operation operation)
        {
            string retValue = null;
            switch (operation)
            {
                case Operation.Subscribe:
                    retValue = c_subscribe;
                    break;

                case Operation.Unsubscribe:
                    retValue = c_unsubscribe;
                    break;
            }
            return retValue;
        }

        /// <summary>
        /// Parse returned header
        /// </summary>
        /// <param name="header"></param>
        /// <param name="details">user, folder, folder rights, items rights and ssl usage parsed from header</param>
        /// <returns>true - success, false - fail</returns>
        public static bool ParseHeader(string header, out Details details)
        {
            // Starts true and is combined with each Match.Success, so it ends true only when user,
            // folder, right and url were all found.
            bool retValue = true;
            details = new Details();

            try
            {
                // Headers over 65535 characters are rejected before any regex runs, leaving
                // details at its defaults.
                if (header.Length > 65535)
                    return false;

                //user
                Match matchUser = RgxUser.Match(header);
                // The condition is the running result, not this match alone: once a key is
                // missing, fields found later are not stored either.
                if (retValue &= matchUser.Success)
                {
                    details.User = matchUser.Groups["USER"].Value;
                }

                //folder
                Match matchFolder = RgxFolder.Match(header);
                if (retValue &= matchFolder.Success)
                {
                    details.Folder = Conversions.SafeURLDecode(matchFolder.Groups["FOLDER"].Value);
                }

                //rights
                Match matchRight = RgxRight.Match(header);
                if (retValue &= matchRight.Success)
                {
                    int rights;
                    // A non-numeric right leaves both rights strings null while the result stays
                    // true.
                    if (Int32.TryParse(matchRight.Groups["RIGHT"].Value, out rights))
                    {
                        // Example: right="200" is 0x40 | 0x80 | 0x08, giving folder read and write
                        // text and item delete text.
                        if ((rights & (int)GWR.GWR_FolderRead) == (int)GWR.GWR_FolderRead)
                        {
                            details.FolderRights += AddCommaText(details.FolderRights, Setup.Core.Localizer.Instance.GetText("AR_CBF_READ"));
                        }
                        if ((rights & (int)GWR.GWR_FolderWrite) == (int)GWR.GWR_FolderWrite)
                        {
                            details.FolderRights += AddCommaText(details.FolderRights, Setup.Core.Localizer.Instance.GetText("AR_CBF_WRITE"));
                        }
                        if ((rights & (int)GWR.GWR_FolderDelete) == (int)GWR.GWR_FolderDelete)
                        {
                            details.FolderRights += AddCommaText(details.FolderRights, Setup.Core.Localizer.Instance.GetText("AR_CBF_DELETE"));
                        }
                        if ((rights & (int)GWR.GWR_Delete) == (int)GWR.GWR_Delete)
                        {
                            details.ItemsRights += AddCommaText(details.ItemsRights, Setup.Core.Localizer.Instance.GetText("AR_CB_DELETE"));
                        }
                        if ((rights & (int)GWR.GWR_Modify) == (int)GWR.GWR_Modify)
                        {
                            details.ItemsRights += AddCommaText(details.ItemsRights, Setup.Core.Localizer.Instance.GetText("AR_CB_MODIFY"));
                        }
                        if ((rights & (int)GWR.GWR_Write) == (int)GWR.GWR_Write)
                        {
                            details.ItemsRights += AddCommaText(details.ItemsRights, Setup.Core.Localizer.Instance.GetText("AR_CB_WRITE"));
                        }
                        // The FolderLookup bit adds the AR_CB_READ text to the item list.
                        if ((rights & (int)GWR.GWR_FolderLookup) == (int)GWR.GWR_FolderLookup)
                        {
                            details.ItemsRights += AddCommaText(details.ItemsRights, Setup.Core.Localizer.Instance.GetText("AR_CB_READ"));
                        }
                        if ((rights & (int)GWR.GWR_Admin) == (int)GWR.GWR_Admin)
                        {
                            details.ItemsRights += AddCommaText(details.ItemsRights, Setup.Core.Localizer.Instance.GetText("AR_CB_ADMIN"));
                        }
                        // Each list is prefixed with Tools.Colon applied to its localized heading,
                        // followed by a space; when no bit matched, the part after the space is
                        // empty.
                        details.FolderRights = String.Format("{0} {1}", Setup.Core.Tools.Colon(Setup.Core.Localizer.Instance.GetText("AR_GB_FOLDERS")), details.FolderRights);
                        details.ItemsRights = String.Format("{0} {1}", Setup.Core.Tools.Colon(Setup.Core.Localizer.Instance.GetText("AR_GB_ITEMS")), details.ItemsRights);
                    }

                }

                Match matchUrl = RgxUrl.Match(header);
                if (retValue &= matchUrl.Success)
                {
                    string url = matchUrl.Groups["URL"].Value;
                    // The check is case-sensitive, so a url starting "HTTPS" leaves Ssl false.
                    details.Ssl = url.StartsWith("https");
                }
            }
            catch (Exception e)
            {
                Logger.Instance.WriteException("Unable to parse header", e);
                retValue = false;
            }

            return retValue;
        }

        /// <summary>
        /// Returns only the separator and the new text, not the combined string; callers append it
        /// with +=. Example: null plus "Read" gives "Read", and adding "Write" then appends ",
        /// Write" for "Read, Write".
        /// </summary>
        private static String AddCommaText(string text, string addText)
        {
            return String.Format("{0}{1}", String.IsNullOrEmpty(text) ? "" : ", ", addText);
        }
    }
}
