namespace DeployOutlookAddIn.Enums
{
    /// <summary>
    /// Represents error that can occur while initializing database.
    /// </summary>
    public enum InitializationError
    {
        /// <summary>
        /// OK, no error has occurred.
        /// </summary>
        NoError,

        /// <summary>
        /// General error, unknown.
        /// </summary>
        GeneralError,

        /// <summary>
        /// ADODB error.
        /// </summary>
        AdodbError,

        /// <summary>
        /// Init error - missing or corrupted protocol for example.
        /// </summary>
        DatabaseInitError,

        /// <summary>
        /// Errors during DB file conversion.
        /// </summary>
        DatabaseConvertError
    }
}
