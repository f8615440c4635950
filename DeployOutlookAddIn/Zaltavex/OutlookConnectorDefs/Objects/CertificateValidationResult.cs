namespace Zaltavex.OutlookConnectorDefs.Objects
{
    /// <summary>
    /// Object representing the end user certificate policy
    /// </summary>
    public class CertificateValidationResult
    {
        /// <summary>
        /// Result of asking the user about a certificate; both flags start false.
        /// </summary>
        public bool IsTrusted // <-- true or false
        {
            get;
            set;
        }

        public bool RememberChoice
        {
            get;
            set;
        }
    }
}
