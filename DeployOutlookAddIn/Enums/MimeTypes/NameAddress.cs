namespace Enums.MimeTypes
{
    /// <summary>
    /// Basic item definition
    /// </summary>
    public class NameAddress
    {
        /// <summary>
        /// Both fields start as empty strings, not null.
        /// </summary>
        public string Name = "";
        public string Address = "";
    }
}
