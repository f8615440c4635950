/*
 * Collects ExceptionInfo objects, one per element child of an XML node, each filled by its own
 * Parse; text, comment and whitespace children are skipped, and Parse always returns true.
 */
using System.Collections.Generic;
using System.Xml;

namespace Zaltavex.OutlookConnectorAddIn
{
    public class ExceptionsInfo
    {
        public List<ExceptionInfo> Exceptions = new List<ExceptionInfo>();

        public ExceptionsInfo(XmlNode node)
        {
            Parse(node);
        }

        public bool Parse(XmlNode node)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType != XmlNodeType.Element) continue;
                var exception = new ExceptionInfo();
                exception.Parse(child);
                Exceptions.Add(exception);
            }
            return true;
        }
    }
}
