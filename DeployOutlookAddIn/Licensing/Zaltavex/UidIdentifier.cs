namespace Licensing.Zaltavex
{
    /// <summary>
    /// Base for unique system identifiers
    /// </summary>
    public abstract class UidIdentifier
    {
        protected UidIdentifier(string value)
        {
            Value = value;
        }

        /// <summary>
        /// Sent to the server as the uidtype value next to Value, so each subclass must return the
        /// exact tag the server expects.
        /// </summary>
        public abstract string Type { get; }
        public string Value { get; }
    }

    /// <summary>
    /// Hardware GUID identifier
    /// </summary>
    public class HwGuidIdentifier : UidIdentifier
    {
        public HwGuidIdentifier(string value) : base(value) {}
        public override string Type => "hwguid";
    }

    /// <summary>
    /// Reference key identifier
    /// </summary>
    public class ReferenceKeyIdentifier : UidIdentifier
    {
        public ReferenceKeyIdentifier(string value) : base(value) {}
        public override string Type => "referencekey";
    }
}
