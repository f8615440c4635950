using System.Text.RegularExpressions;
using Zaltavex.OutlookConnectorObjects.Objects;

namespace Zaltavex.OutlookConnectorCommunication.Commands.Base
{
    /// <summary>
    /// Base of the commands that download items: parses the untagged FETCH line that announces the literal
    /// of the requested part, e.g. <c>* 3 FETCH (UID 7692 BODY[] {1967}</c>.
    /// </summary>
    public abstract class CmdFetchBase : ImapCommand
    {
        /// <summary>
        /// Part of the item requested by the FETCH command.
        /// </summary>
        protected enum RequestedPart
        {
            /// <summary>
            /// BODY.PEEK[HEADER], answered as BODY[HEADER] {n}
            /// </summary>
            HEADERS,
            /// <summary>
            /// BODY.PEEK[] or BODY.PEEK[]&lt;offset.length&gt;, answered as BODY[] {n} or BODY[]&lt;offset&gt; {n}
            /// </summary>
            BODY,
            /// <summary>
            /// IWVERSIT=EAS=x, answered as IWVERSIT {n} (or IWVERSIT=EAS=x {n})
            /// </summary>
            IWVERSIT
        }

        protected RequestedPart m_requested;

        /// <summary>
        /// Captures everything after "FETCH (", including the literal announcement at the end.
        /// </summary>
        private static readonly Regex RgxFetchAttributes = new Regex(@"^\* [0-9]+ FETCH \((?<ATTRIBUTES>.*)$", RegexOptions.IgnoreCase);
        /// <summary>
        /// A space, "(" or the line start must precede UID, so IMIPUID is not taken for it.
        /// </summary>
        private static readonly Regex RgxUid = new Regex(@"(^|[ (])UID (?<UID>[0-9]+)", RegexOptions.IgnoreCase);
        /// <summary>
        /// Anchored at the end, so the literal size must be the last token.
        /// </summary>
        private static readonly Regex RgxHeadersSize = new Regex(@"BODY\[HEADER\] \{(?<SIZE>[0-9]+)\}$", RegexOptions.IgnoreCase);
        /// <summary>
        /// The optional &amp;lt;offset&amp;gt; covers partial-fetch answers such as
        /// BODY[]&lt;262144&gt; {1967}.
        /// </summary>
        private static readonly Regex RgxBodySize = new Regex(@"BODY\[\](<[0-9]+>)? \{(?<SIZE>[0-9]+)\}$", RegexOptions.IgnoreCase);
        private static readonly Regex RgxVersitSize = new Regex(@"IWVERSIT(=[^ ]+)? \{(?<SIZE>[0-9]+)\}$", RegexOptions.IgnoreCase);

        protected CmdFetchBase(string name, Folder parentFolder) : base(name, parentFolder)
        {
        }

        /// <summary>
        /// Gets the attributes of an untagged FETCH response line (everything after "FETCH (").
        /// </summary>
        protected bool ParseAttributes(out string attributes, string line)
        {
            attributes = null;
            if (string.IsNullOrEmpty(line))
            {
                return false;
            }

            Match match = RgxFetchAttributes.Match(line);
            if (match.Success)
            {
                attributes = match.Groups["ATTRIBUTES"].Value;
            }

            return match.Success;
        }

        /// <summary>
        /// Gets the UID from the FETCH attributes.
        /// </summary>
        protected bool ParseUid(out long uid, string attributes)
        {
            uid = 0;
            if (string.IsNullOrEmpty(attributes))
            {
                return false;
            }

            Match match = RgxUid.Match(attributes);
            // Fails when the UID does not fit in a long.
            return match.Success && long.TryParse(match.Groups["UID"].Value, out uid);
        }

        /// <summary>
        /// Gets the size of the literal of the requested part, which ends the FETCH attributes.
        /// </summary>
        protected bool ParseSize(out int size, string attributes)
        {
            size = 0;
            if (string.IsNullOrEmpty(attributes))
            {
                return false;
            }

            Regex rgx;
            switch (m_requested)
            {
                case RequestedPart.HEADERS:
                    rgx = RgxHeadersSize;
                    break;
                case RequestedPart.BODY:
                    rgx = RgxBodySize;
                    break;
                // Covers IWVERSIT.
                default:
                    rgx = RgxVersitSize;
                    break;
            }

            // Trailing whitespace is removed so the $ anchor sits on the closing brace.
            Match match = rgx.Match(attributes.TrimEnd());
            return match.Success && int.TryParse(match.Groups["SIZE"].Value, out size);
        }
    }
}
