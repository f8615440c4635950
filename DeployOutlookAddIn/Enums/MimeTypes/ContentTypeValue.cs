namespace Enums.MimeTypes
{
    /// <summary>
    /// MIME media types (RFC 2046), spelled as in the header
    /// </summary>
    public enum ContentTypeValue
    {
        /// <summary>
        /// undefined comes first, so a default-initialized field reads as undefined.
        /// </summary>
        undefined,
        text,
        image,
        audio,
        video,
        application,
        multipart,
        message
    }
}
