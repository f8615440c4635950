namespace Enums.MimeTypes
{
    /// <summary>
    /// MIME subtypes of text, multipart and message (RFC 2046, RFC 2387), spelled as in the header
    /// </summary>
    public enum ContentSubtypeValue
    {
        /// <summary>
        /// undefined comes first, so a default-initialized field reads as undefined.
        /// </summary>
        undefined,
        plain,
        html,
        mixed,
        alternative,
        related,
        digest,
        parallel,
        rfc822,
        partial
    }
}
