/*
 * Result codes of connector calls, with IMAP failures numbered 3 to 12.
 */
namespace Zaltavex.OutlookConnectorDefs.Enums
{
    public enum CallResult
    {
        Ok = 0,
        GenericError = 1,
        NetworkError = 2,
        ImapConnectFailed = 3,
        ImapSendFailed = 4,
        ImapReceiveFailed = 5,
        ImapExecutionCommand = 6,
        ImapCreateFolder = 7,
        ImapGetMetadata = 8,
        ImapDeleteFolder = 9,
        ImapFolderSelect = 10,
        ImapSetTagColors = 11,
        ImapGetTagColors = 12,

        /// <summary>
        /// Aliases compare equal to the member they name; ToString on a shared value may return any
        /// name that has it.
        /// </summary>
        OK = Ok,
        Success = Ok,
        Succeeded = Ok,
        Failed = GenericError,
        CannotCreateFolder = ImapCreateFolder,
        CannotGetFolderMetadata = ImapGetMetadata,
        CannotDeleteFolder = ImapDeleteFolder,
        CannotSetTagColors = ImapSetTagColors,
        CannotGetTagColors = ImapGetTagColors
    }
}
