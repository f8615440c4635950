using System;
using System.Text.RegularExpressions;

namespace GarviTra
{
    /// <summary>
    /// Functionality for parsing mail properties
    /// </summary>
    public static class Parser
    {                
        /// <summary>
        /// Captures the first token after "content-disposition:" up to a space or semicolon. For
        /// example, "Content-Disposition: attachment; filename=a.png" gives "attachment".
        /// </summary>
        private static readonly Regex rgxDisProp = new Regex(@"content-disposition:[ ]*([^; ]+)[; ]{0,1}",RegexOptions.IgnoreCase);
        /// <summary>
        /// Find filname property
        /// e.g. =?UTF-8?B?VHlyZS5KUEc=?=;
        /// e.g. = ?UTF-8?Q?Tyre=2EJPG?=;
        /// </summary>
        private static readonly Regex rgxFilename = new Regex(@"[;]{0,1}[\ ]*filename[^=]*=", RegexOptions.IgnoreCase);


        private static readonly Regex rgxBoundary = new Regex(@"boundary=[ ]*([^; ]+)[; ]{0,1}",RegexOptions.IgnoreCase);
        private static readonly Regex rgxCharset = new Regex(@"charset=[ ]*([^; ]+)[; ]{0,1}", RegexOptions.IgnoreCase);
        /// <summary>
        /// The \b stops "filename=" from matching, because there is no word boundary between "file"
        /// and "name". A quoted value may contain spaces and semicolons; an unquoted one ends at
        /// the first space or semicolon.
        /// </summary>
        private static readonly Regex rgxName = new Regex(@"\bname=[ ]*(""[^""]*""|[^; ]+)[; ]{0,1}", RegexOptions.IgnoreCase);
        private static readonly Regex rgxAccessType = new Regex(@"access-type=[ ]*([^; ]+)[; ]{0,1}", RegexOptions.IgnoreCase);
        /// <summary>
        /// Takes the first "type/subtype" pair anywhere in the line, each part ending at a space or
        /// semicolon. For example, "multipart/mixed" gives "multipart" and "mixed".
        /// </summary>
        private static readonly Regex rgxContentType = new Regex(@"([^ ;]+)/([^ ;]+)", RegexOptions.IgnoreCase);

        /// <summary>
        /// Gets the values within different MIME header properties. content is distinguished from filename by trailing ';' 
        /// with possible space characters (ONLY SPACES!).
        /// </summary>
        /// <param name="line">Any line</param>
        /// <returns>Filled FileProperties structure</returns>
        /// <exception cref="ArgumentNullException">Argument null</exception>
        public static Enums.MimeTypes.DispositionProperties GetDispositionProperties(string line)
        {
            if (line == null)
                throw new ArgumentNullException("line");
            Enums.MimeTypes.DispositionProperties retVal = new Enums.MimeTypes.DispositionProperties();
            try
            {//splits propertie attachment eg:attachment; filename="Screenshot-4.png" into attachment and filename="screenscho-4.png" -> now clears commas 
                // If nothing matches, Type keeps the default of a new DispositionProperties.
                Match MatchPropertiesValues = rgxDisProp.Match(line);
                if (MatchPropertiesValues.Success)
                    retVal.Type = MatchPropertiesValues.Groups[1].ToString().Replace("\"", "");
            }
            catch (ArgumentException) //when no atachment    
                {
                retVal.Type = null;
            }
            try
            {// n lines start at '/n' or '?=' and name ends with name="attachment.jpg" but we need name=attachment.jpg so cut " using Replace("
                // IndexOf returns -1 when "filename" is absent. Remove(0, -1) then throws
                // ArgumentOutOfRangeException, which derives from ArgumentException, so the catch
                // below sets FileName to null.
                string tail = line.Remove(0, line.ToLower().IndexOf("filename")); //splits from first occurence
                // Repeatedly strips any "filename...=" prefix, together with a leading ";" and
                // spaces, until none is left. For example, filename="a.png" becomes "a.png" once
                // the quotes are removed.
                while (tail.ToLower().Contains("filename") && rgxFilename.IsMatch(tail)) // if more filename. probobably not.. filename , fileName (any case)
                {
                    tail = rgxFilename.Replace(tail, "");
                }
                retVal.FileName = tail.Replace("\"", "");
            }
            catch (ArgumentException)//if there is no filename in this content/disposition it throws exception
            {
                retVal.FileName = null;
            }            
            return retVal;            
        }
        /// <summary>
        /// Gets the values within different MIME header properties. content-type is distinguished from name by trailing ';' 
        /// with possible space characters (ONLY SPACES!).
        /// </summary>
        /// <param name="line">Any line</param>
        /// <returns>Filled MimeContentType</returns>
        /// <exception cref="ArgumentNullException">Argument null</exception>
        public static Enums.MimeTypes.ContentTypeProperties GetContentTypeProperties(string line)
        {
            if (line == null)
                throw new ArgumentNullException("line");
            Enums.MimeTypes.ContentTypeProperties retVal = new Enums.MimeTypes.ContentTypeProperties();
            string type = String.Empty;
            string subtype = String.Empty;

            // The patterns skip only spaces, so tabs must become spaces first.
            line = line.Replace('\t', ' '); // tabulator to space
            try
            {
                // Boundary, Charset, Name and AccessType are each searched across the whole line,
                // so their order in the header does not matter. A missing parameter keeps its
                // default, and quotes are stripped from found values.
                Match MatchPropertiesValues = rgxBoundary.Match(line);
                if (MatchPropertiesValues.Success)
                    retVal.Boundary = MatchPropertiesValues.Groups[1].ToString().Replace("\"", "");
            }
            catch (ArgumentException) //when no atachment    
            {
                retVal.Boundary = null;
            }

            try
            {
                Match MatchPropertiesValues = rgxCharset.Match(line);
                if (MatchPropertiesValues.Success)
                    retVal.Charset = MatchPropertiesValues.Groups[1].ToString().Replace("\"", "");
            }
            catch (ArgumentException) //when no atachment    
            {
                retVal.Charset = null;
            }

            try
            {
                Match MatchPropertiesValues = rgxName.Match(line);
                if (MatchPropertiesValues.Success)
                    retVal.Name = MatchPropertiesValues.Groups[1].ToString().Replace("\"", "");
            }
            catch (ArgumentException) //when no atachment    
            {
                retVal.Name = null;
            }

            try
            {
                Match MatchPropertiesValues = rgxAccessType.Match(line);
                if (MatchPropertiesValues.Success)
                    retVal.AccessType = MatchPropertiesValues.Groups[1].ToString().Replace("\"", "");
            }
            catch (ArgumentException) //when no atachment    
            {
                retVal.AccessType = null;
            } 

            try
            {
                Match match = rgxContentType.Match(line);
                if (match.Success)
                {
                    type = match.Groups[1].ToString();
                    subtype = match.Groups[2].ToString();
                    // Enum.Parse is case-sensitive here. If either part is not an exact enum name,
                    // it throws ArgumentException and both Type and Subtype become undefined, even
                    // when Type had already parsed.
                    retVal.Type = (Enums.MimeTypes.ContentTypeValue)Enum.Parse(typeof(Enums.MimeTypes.ContentTypeValue), type);
                    retVal.Subtype = (Enums.MimeTypes.ContentSubtypeValue)Enum.Parse(typeof(Enums.MimeTypes.ContentSubtypeValue), subtype);
                }
            }
            catch (ArgumentException) // no message/plain text/html multipart/mixed multi
            {
                retVal.Type = Enums.MimeTypes.ContentTypeValue.undefined;
                retVal.Subtype = Enums.MimeTypes.ContentSubtypeValue.undefined;
                // StringType and StringSubtype are filled only on this fallback path. After a
                // successful parse they keep their defaults.
                retVal.StringType = type; // since some properties can not be fitted into enums, we have to store these as string too
                retVal.StringSubtype = subtype;
            }
            return retVal;            
        }
        #region Lazy MIME Parsing
        /// <summary>
        /// Matches an encoded word followed by anything. For example, "=?UTF-8?Q?Tyre=2EJPG?=;"
        /// gives charset "UTF-8", encoding "Q", text "Tyre=2EJPG" and rest ";". The lazy text group
        /// stops at the first "?=", so any later encoded words stay in Rest.
        /// </summary>
        private static readonly Regex rgxProperties = new Regex(@"[ ]*[=]{1}[?]{1}([^?]+)[?]{1}([Q|q|B|b]{1})[?]{1}(.+?)[?]{1}[=]{1}(.*)");

        /// <summary>
        /// Called only when we are sure about the data within the line. Then properties are filled by parsed values
        /// </summary>
        /// <param name="line">Any line - content/disposition.</param>
        /// <returns>Filled MimeLineProperties structure</returns>
        /// <exception cref="ArgumentNullException">Argument null</exception>
        public static Enums.MimeTypes.LineProperties GetLineProperties(string line)
        {
            if (line == null)
            {
                throw new ArgumentNullException();
            }

            Enums.MimeTypes.LineProperties retVal = new Enums.MimeTypes.LineProperties();

            if (line != null)
            {
                Match match = rgxProperties.Match(line);
                // A successful match always has five groups. With no match, every field keeps its
                // default.
                if (match.Success && match.Groups.Count > 4)
                {
                    retVal.Charset = match.Groups[1].ToString();
                    retVal.Encoding = match.Groups[2].ToString();
                    retVal.EncodedLine = match.Groups[3].ToString();
                    retVal.Rest = match.Groups[4].ToString();
                }
            }
            return retVal;
        }
    }
    #endregion
}
