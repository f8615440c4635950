namespace Zaltavex.OutlookConnectorDefs.Objects
{
    /// <summary>
    /// Represents validation result. Handles information about trust or remember choice.
    /// </summary>
    public class CertificateValidationResult
    {
        #region Properties

        /// <summary>
        /// Indicates whether user trusted certificate or not.
        /// </summary>
        public bool IsTrusted
        {
            // Both flags default to false, so a new result means not trusted and not remembered.
            get;
            set;
        }

        /// <summary>
        /// Indicates whether user want to remember result of dialog for later.
        /// </summary>
        public bool RememberChoice
        {
            get;
            set;
        }

        #endregion Properties
    }
}
