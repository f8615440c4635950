using System;
namespace Zaltavex.OutlookConnectorDefs.Enums
{
    /// <summary>
    /// Access Control List (ACL)
    /// </summary>
    [Flags]
    public enum SessionRights
    {
        /// <summary>
        /// No rights set
        /// </summary>
        iaclNone = 0,
        /// <summary>
        /// Lookup right
        /// </summary>
        iaclLookup = 1,
        /// <summary>
        /// Read right 
        /// </summary>
        iaclRead = 2,
        /// <summary>
        /// Keep right
        /// </summary>
        iaclKeep = 4,
        /// <summary>
        /// Write right
        /// </summary>
        iaclWrite = 8,
        /// <summary>
        /// Insert right
        /// </summary>
        iaclInsert = 16,
        /// <summary>
        /// Post right
        /// </summary>
        iaclPost = 32,
        /// <summary>
        /// Create right
        /// </summary>
        iaclCreate = 64,
        /// <summary>
        /// Delete right
        /// </summary>
        iaclDelete = 128,
        /// <summary>
        /// Expunge right
        /// </summary>
        iaclExpunge = 256,
        /// <summary>
        /// Delete mailbox right
        /// </summary>
        iaclDeleteMailbox = 512,
        /// <summary>
        /// Administer right
        /// </summary>
        iaclAdminister = 1024,
        /// <summary>
        /// VCS create right
        /// </summary>
        iaclvCreate = 2048,
        /// <summary>
        /// VCS delete
        /// </summary>
        iaclvDelete = 4096,

        /// <summary>
        /// Undefined equals iaclNone, which is zero. HasFlag with a zero argument returns true for
        /// any value, so test for no rights by comparing with zero.
        /// </summary>
        Undefined = iaclNone,
        /// <summary>
        /// Short names alias the single-bit iacl values and combine the same way: Lookup | Read |
        /// Write is 1 + 2 + 8 = 11. ToString may print either set of names.
        /// </summary>
        Lookup = iaclLookup,
        Read = iaclRead,
        Keep = iaclKeep,
        Write = iaclWrite,
        Insert = iaclInsert,
        Post = iaclPost,
        Create = iaclCreate,
        Delete = iaclDelete,
        Expunge = iaclExpunge,
        DeleteMailbox = iaclDeleteMailbox,
        Administer = iaclAdminister,
        vCreate = iaclvCreate,
        vDelete = iaclvDelete
    }
}
