using Zaltavex.OutlookConnectorDefs.Objects;

namespace Zaltavex.OutlookConnectorDefs.Interfaces.Core
{
    /// <summary>
    /// UI side of the update flow. The members below without summaries control the update icon,
    /// invalid updates and closing Outlook.
    /// </summary>
    public interface IUpdateController
    {
        /// <summary>
        /// Shows message to user that update package is avaiable
        /// </summary>
        void ShowUpdateIsAvailable(UpdatePackage updatePackage, string currentVersion);

        /// <summary>
        /// Creates dialog that informs user that update package is ready to install
        /// </summary>
        void ShowUpdateReadyDialog(UpdatePackage updatePackate);

        /// <summary>
        /// Shows message to user that no update package is available
        /// </summary>
        void ShowUpdateIsCurrent();

        /// <summary>
        /// Displays percentage of downloading update
        /// </summary>
        /// <param name="percentage"></param>
        void DisplayPercentage(int percentage);

        void InvalidUpdate();

        /// <summary>
        /// Paired with DestroyUpdateIcon.
        /// </summary>
        void CreateUpdateIcon();

        void DestroyUpdateIcon();

        void QuitOutlook();
    }
}
