/*
 * Exception type with the four usual constructors; the protected one rebuilds it from serialized
 * data, and GetObjectData only defers to the base because no fields are added.
 */
using System;
using System.Runtime.Serialization;
namespace Zaltavex.OutlookConnectorDefs.Exceptions
{
    [Serializable()]
    public class ConnectorException : Exception
    {
        public ConnectorException() : base()
        {
        }

        public ConnectorException(string message) : base(message)
        {
        }

        public ConnectorException(string message, Exception inner) : base(message, inner)
        {
        }

        protected ConnectorException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
