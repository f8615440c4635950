namespace Enums.MimeTypes
{
    /// <summary>
    /// Values of a Content-Type header line
    /// </summary>
    public struct ContentTypeProperties
    {
        /// <summary>
        /// A default instance has every string null and Type and Subtype at undefined; fields not
        /// found in the header stay that way.
        /// </summary>
        public string Boundary;
        public string Charset;
        public string Name;
        public string AccessType;
        public ContentTypeValue Type;
        public ContentSubtypeValue Subtype;
        /// <summary>
        /// Type as written, when it is none of <see cref="ContentTypeValue"/>
        /// </summary>
        public string StringType;
        /// <summary>
        /// Subtype as written, when it is none of <see cref="ContentSubtypeValue"/>
        /// </summary>
        public string StringSubtype;
    }
}
