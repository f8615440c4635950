using System.Linq;
using System.Xml.Linq;

namespace Licensing.Zaltavex
{
    /// <summary>
    /// License returned by the licensing server on activation.
    /// </summary>
    public class ZaltavexLicense
    {
        public string ExpirationDate { get; set; }

        public string CustomerEmail { get; set; }

        public string Secret { get; set; }

        /// <summary>
        /// Parses the license xml of the server's answer.
        /// </summary>
        /// <param name="xml">License xml</param>
        /// <returns>Parsed license</returns>
        public static ZaltavexLicense ParseFromXml(string xml)
        {
            // Text that is not well-formed xml throws an XmlException here, before any field is
            // read.
            var doc = XDocument.Parse(xml);
            return new ZaltavexLicense
            {
                ExpirationDate = GetValue(doc, "expirationdate"),
                CustomerEmail = GetValue(doc, "email"),
                Secret = GetValue(doc, "secret")
            };
        }

        /// <summary>
        /// Returns the first element at any depth, root included, whose local name matches, so
        /// namespaces are ignored. Gives null when no element matches or the document has no root.
        /// </summary>
        private static string GetValue(XDocument doc, string name)
        {
            return doc.Root?.DescendantsAndSelf()
                .Where(c => c.Name.LocalName == name)
                .Select(c => c.Value)
                .FirstOrDefault();
        }
    }
}
