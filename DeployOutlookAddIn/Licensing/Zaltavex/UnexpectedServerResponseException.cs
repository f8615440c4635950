using System;

namespace Licensing.Zaltavex
{
    /// <summary>
    /// The licensing server answered with an error.
    /// </summary>
    public class UnexpectedServerResponseException : Exception
    {
        public UnexpectedServerResponseException(string message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the underlying failure as InnerException, so its type and stack trace are
        /// preserved.
        /// </summary>
        public UnexpectedServerResponseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
