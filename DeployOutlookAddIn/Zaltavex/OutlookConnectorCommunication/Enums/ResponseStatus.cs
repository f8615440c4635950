namespace Zaltavex.OutlookConnectorCommunication.Enums
{
    /// <summary>
    /// Kind of a server response line, as <c>ImapCommand.ValidateResponse</c> reads it.
    /// </summary>
    public enum ResponseStatus
    {
        /// <summary>
        /// No line (null).
        /// </summary>
        None,
        /// <summary>
        /// Untagged response (*).
        /// </summary>
        Untagged,
        /// <summary>
        /// Tagged OK.
        /// </summary>
        Ok,
        /// <summary>
        /// Tagged BAD.
        /// </summary>
        Bad,
        /// <summary>
        /// Tagged NO.
        /// </summary>
        No,
        /// <summary>
        /// Continuation request (+).
        /// </summary>
        Continue,
        /// <summary>
        /// Closing parenthesis of a response that carried a literal.
        /// </summary>
        EndOfCommand,
        /// <summary>
        /// Empty line.
        /// </summary>
        Error
    }
}
