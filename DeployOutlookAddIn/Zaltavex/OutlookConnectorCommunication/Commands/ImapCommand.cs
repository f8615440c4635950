/*
 * Base for all IMAP commands. It holds the tag, command text, command state and last response
 * status that the request machinery reads, and it supplies shared helpers. A caller sets the tag
 * with SetTag, gets the text through GetCommandString, may stream body data through GetData, and
 * then passes each server line to SetResponse. Derived classes classify each line with
 * ValidateResponse and turn it into a new CommandState. GetUIDList, CompressUids and
 * ConstructCompressedUidString build the UID sets used by UID-based commands.
 */
using Zaltavex.OutlookConnectorCommunication.Enums;
using Zaltavex.OutlookConnectorCommunication.Interfaces;
using Zaltavex.OutlookConnectorCommunication.Requests.Base;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorObjects.Objects;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using Zaltavex.GarviTra.Log;
using Zaltavex.GarviTra.Other;

namespace Zaltavex.OutlookConnectorCommunication.Commands
{
    /// <summary>
    /// Base class for all commands.
    /// </summary>
    public abstract class ImapCommand : ICommand
    {
        #region Fields

        private readonly object m_handlerLocker = new object();

        protected Logger.Helper m_log = new Logger.Helper(nameof(ImapCommand));

        protected string m_commandString;

        protected Dictionary<string, int> m_untaggedResponses = new Dictionary<string, int>();
        protected string m_serverResponse;

        protected ResponseStatus m_responseStatus;

        /// <summary>
        /// Read by the request code through CurrentCommandState, and advanced by each SetResponse
        /// override.
        /// </summary>
        protected CommandState m_commandState;

        protected bool m_isCompleted;
        protected string m_tag;
        protected string m_lastError;

        protected bool m_isLogged = true;
        protected string m_alternativeLog = string.Empty;

        #endregion Fields

        #region Properties

        protected Folder m_parentFolder;

        public bool IsLogged => m_isLogged;
        public string AlternativeLog => m_alternativeLog;

        public long TotalTimeSendingOnNetwork {get; set; }
        public long TotalTimeReceivingOnNetwork {get; set; }

        public ImapRequest ParentRequest { get; set; }

        public string Name { get; protected set; }

        public Folder ParentFolder => m_parentFolder;

        /// <summary>
        /// True only when the command was built with a parent folder.
        /// </summary>
        public bool FolderDependent { get; private set; }

        public string CommandString => m_commandString;

        public int ExpectedDataSize { get; set; }

        public string Tag => m_tag;
        
        public CommandState CurrentCommandState => m_commandState;

        public ResponseStatus CurrentResponseStatus => m_responseStatus;

        #endregion Properties

        public ImapCommand(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Marks the command as folder-dependent; the folder is stored as given.
        /// </summary>
        public ImapCommand(string name, Folder parentFolder) : this(name)
        {
            m_parentFolder = parentFolder;
            FolderDependent = true;
        }

        protected string TagCommand(string command)
        {
            // SetTag must be called first, because without a tag the text starts with a space.
            return $"{m_tag} {command}"; ;
        }

        /// <summary>
        /// The compiler removes calls to this method unless DEBUG is defined.
        /// </summary>
        [Conditional("DEBUG")]
        protected void DoDebugLog(string message)
        {
			if (m_log == null) return;
        }

        public void InitializeCommandState()
        {
            // Calls the virtual Reset, so overrides such as the one in CmdAppend also rewind their
            // data.
            Reset();
        }

        public string GetLastError()
        {
            return m_lastError;
        }

        public void SetTag(string tag)
        {
            m_tag = tag;
        }

        #region Virtual methods
        /// <summary>
        /// Resets commant state to <see cref="CommandState.Created"/>
        /// </summary>
        public virtual void Reset()
        {
            m_commandState = CommandState.Created;
        }

        /// <summary>
        /// Return command string
        /// <remarks>
        /// Template method pattern.
        /// </remarks> 
        /// </summary>
        public virtual string GetCommandString()
        {
            // Derived commands call this first to move to InProgress and then build their own
            // text, discarding the empty string returned here.
            m_commandState = CommandState.InProgress;

            return string.Empty;
        }

        /// <summary>
        /// Returns data that will be appended to command in 4k block during send.
        /// </summary>
        /// <param name="validBytes">Returns number of valid bytes inside returned array.</param>
        /// <returns>Returns 4k block.</returns>
        public virtual byte[] GetData(out int validBytes)
        {
            // Commands without a body return no data and zero valid bytes.
            validBytes = 0;
            return null;
        }

        /// <summary>
        /// Send data to this command that is then appended to command in 4k block during send.
        /// </summary>
        public virtual void SetData(byte[] data)
        {
            
        }

        /// <summary>
        /// Set response to command generated from server
        /// </summary>
        /// <param name="response">Response to command.</param>
        public virtual void SetResponse(string response)
        {
            m_serverResponse = response;
        }

        /// <summary>
        /// Determine if conenction was closed from server side.
        /// </summary>
        /// <param name="response">Server response to command.</param>
        /// <returns>True if server close connection, false otherwise.</returns>
        public virtual bool ServerTerminatedConnection(string response)
        {
            bool retVal = false;
            if (!string.IsNullOrEmpty(response))
            {
                // The match is case-sensitive on the raw line, so only an uppercase "* BYE" prefix
                // counts; null or empty input gives false.
                if (response.StartsWith("* BYE"))
                {
                    retVal = true;
                }
            }
            return retVal;
        }
        #endregion

        #region Functions

        public ResponseStatus ValidateResponse(string response)
        {
            // Null gives None and an empty string gives Error. Any other line is uppercased and
            // tested in this order: "*", "<tag> OK", "<tag> BAD", "+", "<tag> NO", ")". A line
            // that matches none of these gives None. With tag "A1", "a1 ok done" becomes "A1 OK
            // DONE" and gives Ok.
            ResponseStatus currentResponseStatus = ResponseStatus.None;
            if (response != null)
            {
                if (!string.IsNullOrEmpty(response))
                {
                    response = response.ToUpper();

                    if (response.StartsWith("*"))
                    {
                        currentResponseStatus = ResponseStatus.Untagged;
                    }
                    else if (response.StartsWith($"{m_tag} OK"))
                    {
                        currentResponseStatus = ResponseStatus.Ok;
                    }
                    else if (response.StartsWith($"{m_tag} BAD"))
                    {
                        currentResponseStatus = ResponseStatus.Bad;
                    }
                    else if (response.StartsWith("+"))
                    {
                        currentResponseStatus = ResponseStatus.Continue;
                    }
                    else if (response.StartsWith($"{m_tag} NO"))
                    {
                        currentResponseStatus = ResponseStatus.No;
                    }
                    else if (response.StartsWith(")"))
                    {
                        currentResponseStatus = ResponseStatus.EndOfCommand;
                    }

                }
                else
                {
                    currentResponseStatus = ResponseStatus.Error;
                }
            }
            return currentResponseStatus;
        }

        #endregion Functions

        #region Private Methods
        protected string GetUIDList(List<Item> items)
        {            
            return GetUIDList(items, false);
        }

        /// <summary>
        /// Without compression the UIDs are joined in list order, so 9, 3, 4 gives "9,3,4".
        /// </summary>
        protected string GetUIDList(List<Item> items, bool compressed)
        {   
            string uidList = null;
            if (compressed)
            {
                List<long> uids = new List<long>();
                foreach (Item item in items)
                {
                    uids.Add(item.Uid);
                }
                uidList = ConstructCompressedUidString(CompressUids(uids));
            }
            else
            {
                StringBuilder stringBuilder = new StringBuilder();
                foreach (Item item in items)
                {
                    if (stringBuilder.Length > 0)
                    {
                        stringBuilder.Append($",{item.Uid}");
                    }
                    else
                    {
                        stringBuilder.Append($"{item.Uid}");                      
                    }
                }
                uidList = stringBuilder.ToString();
            }
            return uidList;
        }

        /// <summary>
        /// Turns UIDs into (first, last) runs of consecutive values, with duplicates falling into
        /// the same run. At least one UID is needed, since an empty list makes index -1 throw. The
        /// sorted copy gets one extra trailing entry because each run's end is written only from
        /// the previous element. For [3,4,5,9] the copy is [3,4,5,9,9]; the loop grows (3,3) to
        /// (3,5), opens (9,9) at the gap, and its last step sets that run's end to 9.
        /// </summary>
        protected List<Tuple<long, long>> CompressUids(List<long> uids)
        {
            List<Tuple<long, long>> tuples = new List<Tuple<long, long>>();
            List<long> duplicateUids = new List<long>(uids);
            duplicateUids.Sort();
            duplicateUids.Add(uids[duplicateUids.Count - 1]);
            Tuple<long, long> currentTuple;
            tuples.Add(currentTuple = new Tuple<long, long>(duplicateUids[0], duplicateUids[0]));
            for (int i = 1; i < duplicateUids.Count; i++)
            {
                if (duplicateUids[i - 1] + 1 < duplicateUids[i])
                {
                    currentTuple.Item2 = duplicateUids[i - 1];
                    tuples.Add(currentTuple = new Tuple<long, long>(duplicateUids[i], duplicateUids[i]));
                }
                else
                {
                    currentTuple.Item2 = duplicateUids[i - 1];
                }
            }
            return tuples;
        }

        protected string ConstructCompressedUidString(List<Tuple<long, long>> tuples)
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (Tuple<long, long> tuple in tuples)
            {
                if (stringBuilder.Length > 0)
                {
                    stringBuilder.Append(",");
                }

                // A run of one UID is written alone and longer runs as first:last, so (3,5),(9,9)
                // gives "3:5,9".
                if (tuple.Item1 != tuple.Item2)
                {
                    stringBuilder.Append($"{tuple.Item1}:{tuple.Item2}");
                }
                else
                {
                    stringBuilder.Append($"{tuple.Item1}");
                }
            }
            return stringBuilder.ToString();
        }
        #endregion Private Methods

        #region Static regex
        /// <summary>
        /// For "12 EXISTS" the match gives NUMBER "12" and RESPONSE "EXISTS"; the pattern is not
        /// anchored, so the first digit run followed by a space is used.
        /// </summary>
        protected static Regex RgxUntaggedResponse = new Regex("(?<NUMBER>[0-9]+) (?<RESPONSE>.+)");

        #endregion Static regex
}
}
