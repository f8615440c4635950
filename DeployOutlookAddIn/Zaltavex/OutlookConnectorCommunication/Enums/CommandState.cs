namespace Zaltavex.OutlookConnectorCommunication.Enums
{
    /// <summary>
    /// State of an IMAP command; <c>ImapClient.ExecuteCommand</c> decides by it what to do next.
    /// </summary>
    public enum CommandState
    {
        /// <summary>
        /// The command was created or reset; its command line is to be sent.
        /// </summary>
        Created,
        /// <summary>
        /// The command line was sent; the next response line is to be read.
        /// </summary>
        InProgress,
        /// <summary>
        /// The server asked for a continuation (+); the next command line is to be sent.
        /// </summary>
        Continue,
        /// <summary>
        /// The next block of the command's data (literal) is to be sent.
        /// </summary>
        DataReady,
        /// <summary>
        /// A literal of <c>ExpectedDataSize</c> bytes is to be read.
        /// </summary>
        DataExpected,
        /// <summary>
        /// The whole literal was read; the next response line is to be read.
        /// </summary>
        DataDone,
        /// <summary>
        /// All data was sent; the closing CRLF is to be sent.
        /// </summary>
        DataDepleted,
        /// <summary>
        /// The server completed the command (tagged OK).
        /// </summary>
        Completed,
        /// <summary>
        /// The server closed the connection (* BYE).
        /// </summary>
        Disconnected,
        /// <summary>
        /// The server refused the command (tagged BAD).
        /// </summary>
        BadCommand,
        /// <summary>
        /// The server failed the command (tagged NO).
        /// </summary>
        NoCommand,
        /// <summary>
        /// The response could not be understood.
        /// </summary>
        Error
    }
}
