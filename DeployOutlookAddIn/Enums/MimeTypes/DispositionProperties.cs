namespace Enums.MimeTypes
{
    /// <summary>
    /// Values of a Content-Disposition header line
    /// </summary>
    public struct DispositionProperties
    {
        /// <summary>
        /// A default instance holds null in both fields.
        /// </summary>
        public string Type;
        public string FileName;
    }
}
