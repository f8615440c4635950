using System;

namespace Licensing.Zaltavex
{
    /// <summary>
    /// A licensing client operation failed.
    /// </summary>
    public class ZaltavexLicensingException : Exception
    {
        public ZaltavexLicensingException(string message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the underlying failure as InnerException, so its type and stack trace are
        /// preserved.
        /// </summary>
        public ZaltavexLicensingException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
