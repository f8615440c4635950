using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Zaltavex.ExchangeMigratorLib.Eas
{
	/// <summary>
	/// Wrapper class that make working with XML writting a bit easier.
	/// </summary>
	public class XmlWriter
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public XmlWriter()
			: this(false)
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="replaceSpecialChars">Flag if special XML chars should be replaced.</param>
		public XmlWriter(bool replaceSpecialChars)
		{
			// Add standard header.
			m_xmlContent.AppendLine("<?xml version=\"1.0\"?>");
			// The header goes in before any element, so GetText always starts with it, even when
			// nothing else was added.
			m_replaceSpecialChars = replaceSpecialChars;
		}

		private StringBuilder m_xmlContent = new StringBuilder();
		/// <summary>
		/// Stack of open element names. CloseElement pops the last one, so elements close in the
		/// reverse order they were opened.
		/// </summary>
		private List<string> m_openedElements = new List<string>();
		private bool m_replaceSpecialChars = false;

		public class Element
		{
			string m_name;
			public string Name
			{
				get { return m_name; }
			}

			public Element(string name)
			{
				m_name = name;
			}
		}

		/// <summary>
		/// Opens XML element.
		/// </summary>
		/// <param name="element"></param>
		public void OpenElement(string element)
		{
			// Element names go in as given. Only values passed to AddElement are escaped.
			m_xmlContent.Append($"<{element}>");
			m_openedElements.Add(element);
		}

		/// <summary>
		/// Closes last opened element.
		/// </summary>
		public void CloseElement()
		{
			// Last() throws InvalidOperationException when no element is open.
			var last = m_openedElements.Last();
			m_xmlContent.Append($"</{last}>");
			m_openedElements.RemoveAt(m_openedElements.Count - 1);
		}

		/// <summary>
		/// Closes all opened elements
		/// </summary>
		public void Close()
		{
			while (m_openedElements.Count > 0)
			{
				CloseElement();
			}
		}

		/// <summary>
		/// Adds new element with string value.
		/// </summary>
		/// <param name="node"></param>
		/// <param name="nodeValue"></param>
		public void AddElement(string node, string nodeValue)
		{
			if (m_replaceSpecialChars && !string.IsNullOrEmpty(nodeValue))
			{
				// "&" must be replaced first. Otherwise the ampersands added below would be
				// escaped again, and "<" would end up as "&amp;lt;".
				nodeValue = nodeValue.Replace("&", "&amp;");
				nodeValue = nodeValue.Replace("<", "&lt;");
				nodeValue = nodeValue.Replace(">", "&gt;");
				nodeValue = nodeValue.Replace("\"", "&quot;");
				nodeValue = nodeValue.Replace("'", "&apos;");
			}
			// A null or empty value gives "<node></node>".
			m_xmlContent.Append($"<{node}>{nodeValue}</{node}>");
		}

		/// <summary>
		/// Returns full text of XML that has been added so far into writer.
		/// </summary>
		/// <returns></returns>
		public string GetText()
		{
			return m_xmlContent.ToString();
		}

		/// <summary>
		/// Returns full text of XML that has been added so far into writer.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return GetText();
		}
	}
}
