namespace Enums.MimeTypes
{
    /// <summary>
    /// Parts of an encoded word (=?charset?encoding?text?=) and the rest of the line
    /// </summary>
    public struct LineProperties
    {
        /// <summary>
        /// A default instance leaves all four strings null.
        /// </summary>
        public string Charset;
        public string Encoding;
        public string EncodedLine;
        public string Rest;
    }
}
