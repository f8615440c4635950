using System;

namespace Licensing.Zaltavex
{
    /// <summary>
    /// The signature of the server's answer could not be verified.
    /// </summary>
    public class SignatureVerificationException : Exception
    {
        public SignatureVerificationException(string message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the underlying failure as InnerException, so its type and stack trace are
        /// preserved.
        /// </summary>
        public SignatureVerificationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
