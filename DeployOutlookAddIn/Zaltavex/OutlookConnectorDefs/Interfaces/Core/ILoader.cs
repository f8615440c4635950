using Zaltavex.OutlookConnectorObjects.Objects;
using OlCategoryColor = Microsoft.Office.Interop.Outlook.OlCategoryColor;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Zaltavex.OutlookConnectorDefs.Interfaces.Core
{
    /// <summary>
    /// Outlook-side user interface the connector calls for dialogs, notifications, ribbon sync
    /// icons, folder groups, categories, connection state and progress.
    /// </summary>
    public interface ILoader
    {
        /// <summary>   
        /// Shows if DialogResult was clicked
        /// </summary>
        DialogResult AskQuestionResult { get; }

        /// <summary>
        /// Displays item previously contained in item or folder
        /// </summary>
        /// <param name="item">Item to display in Outlook</param>
        /// <returns></returns>
        bool DisplayItemInOutlook(Item item);

        /// <summary>
        /// Displays item flags in Outlook
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        bool DisplayItemFlagsInOutlook(Item item);

        /// <summary>
        /// Displays custom properties in Outlook
        /// </summary>
        /// <param name="entryId"></param>
        /// <param name="item"></param>
        void DisplayCustomPropertiesInOutlook(string entryId, Item item);

        /// <summary>
        /// Displays attendees in Outlook
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        bool DisplayItemAttendeesInOutlook(Item item);

        /// <summary>
        /// Changes sync/item sync icon in ribbon bar
        /// </summary>
        /// <param name="active"></param>
        void ChangeItemSyncIcon(bool active);

        /// <summary>
        /// Changes sync/folder sync icon in ribbon bar
        /// </summary>
        /// <param name="active"></param>
        void ChangeFolderSyncIcon(bool active);

        /// <summary>
        /// Shows notification center
        /// </summary>
        void ShowNotificationCenter();
        
        /// <summary>
        /// Creates notification pane with error
        /// </summary>
        /// <param name="text">Error message</param>
        void NotificationError(string text);

        /// <summary>
        /// Creates popup message dialog with exception message and stack trace (when possible connector is aborted)
        /// </summary>
        /// <param name="message">Exception message</param>
        /// <param name="stackTrace">Stack trace</param>
        void DisplayError(string message, string stackTrace);

        /// <summary>
        /// Creates popup message dialog with exception message only (connector can hopefully fix it and continue)
        /// </summary>
        /// <param name="message">Exception message</param>
        void DisplayError(string message);

        /// <summary>
        /// Shows an error and returns the user's choice as a DialogResult. The caller decides from
        /// it how to continue.
        /// </summary>
        DialogResult RespondToError(string message);

        /// <summary>
        /// Displays popup dialog with question and OK/Cancel buttons
        /// </summary>
        /// <param name="caption"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        DialogResult AskQuestion(string caption, string message);

        /// <summary>
        /// Non-blocking form of AskQuestion. The returned IAsyncResult goes to the AskQuestionAsync
        /// overload that completes the question.
        /// </summary>
        IAsyncResult AskQuestionAsync(string caption, string message);

        /// <summary>
        /// Asks about a read-receipt request for the message identified by sender and subject. The
        /// answer comes back as a DialogResult.
        /// </summary>
        DialogResult AskReadReceipts(string from, string subject);

        /// <summary>
        /// Displays message box with simple message and OK button
        /// </summary>
        /// <param name="caption"></param>
        /// <param name="message"></param>
        void ShowMessageBox(string caption, string message);

        /// <summary>
        /// Creates dialog that message box that informs user that server is invalid version
        /// </summary>
        /// <param name="message">Server message right the way from the server</param>
        void WrongServerVersion(string message);

        /// <summary>
        /// Shows dialog that warns user that it was not possible to reach groupware service
        /// </summary>
        /// <param name="message">Exception message</param>
        void UnableToReachGroupwareService(string message);

        /// <summary>
        /// Completes asynchronous question
        /// </summary>
        /// <param name="async"></param>
        void AskQuestionAsync(IAsyncResult @async);

        /// <summary>
        /// Creates folder group where the folder is stored in groups for context menu
        /// </summary>
        /// <param name="folder"></param>
        void AddFolderGroup(Folder folder);

        /// <summary>
        /// Removes folder groups with no folders stored in them from context menu
        /// </summary>
        void DeleteEmptyFolderGroups();

        /// <summary>
        /// Outlook categories keyed by category name, each with its Outlook color.
        /// </summary>
        Dictionary<string, OlCategoryColor> GetCategories();
        bool AddCategory(string categoryName, OlCategoryColor categoryColor);
        /// <summary>
        /// Takes the same name-to-color map shape that GetCategories returns.
        /// </summary>
        bool UpdateCategories(Dictionary<string, OlCategoryColor> outlookCategories);


        string GetOutlookVersion();
        void CannotConnect();

        void ChangePassword();

        void ChangePasswordExpired();

        void PortOccupied();

        void ShowGoingOffline();

        void HideGoingOffline();

        void GoFromOffline();

        void GoToOffline();

        /// <summary>
        /// Reports a count of new messages for the folder named here.
        /// </summary>
        void NewMessage(String folder, int count);

        /// <summary>
        /// Each handle returned here is later passed back to RemoveProgress or HideProgress.
        /// </summary>
        IProgress AddProgress();

        /// <summary>
        /// Same as AddProgress, but with an explicit upper bound for the progress value.
        /// </summary>
        IProgress AddProgress(int maxProgressValue);

        void RemoveProgress(IProgress progress);

        void HideProgress(IProgress progress);

    }
}
