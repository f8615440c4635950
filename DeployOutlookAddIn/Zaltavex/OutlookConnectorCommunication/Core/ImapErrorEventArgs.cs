/*
 * Carries the kind of client error that occurred and, optionally, the request it happened on.
 * IsRelatedToRequest is true only when a request was supplied, since the one-argument constructor
 * passes null.
 */
using Zaltavex.OutlookConnectorCommunication.Enums;
using Zaltavex.OutlookConnectorCommunication.Requests.Base;
using System;

namespace Zaltavex.OutlookConnectorCommunication.Core
{
    public class ImapErrorEventArgs : EventArgs
    {
        public ImapClientErrorType OccuredError { get; private set; }
        public ImapRequest Request { get; private set; }

        public bool IsRelatedToRequest { get { return Request != null; } }

        public ImapErrorEventArgs(ImapClientErrorType errorType)
            : this(errorType, null)
        {            
        }

        public ImapErrorEventArgs(ImapClientErrorType errorType, ImapRequest request)
        {
            OccuredError = errorType;
            Request = request;
        }
    }
}
