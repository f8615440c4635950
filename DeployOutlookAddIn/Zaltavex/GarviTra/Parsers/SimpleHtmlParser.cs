using System.Collections;
using System.IO;
using System.Text.RegularExpressions;

namespace Zaltavex.GarviTra.Parsers
{
	/// <summary>
	/// Lazy&fast parser of HTML code ;) returs string one line by one. Simply removes tags from lines and nbsp;
	/// </summary>
	public class SimpleHtmlParser
	{
		/// <summary>
		/// Only tags at the start and end of a line are stripped. A tag in the middle of the text
		/// stays in the TEXT group.
		/// </summary>
		static Regex m_lineParser = new Regex("^((<.*?>)*)(?<TEXT>.*?)((<.*?>)*)$", RegexOptions.IgnoreCase | RegexOptions.Multiline);

		public IEnumerable GetText(string html)
		{
			StringReader reader = new StringReader(html);
			string line;
			while((line = reader.ReadLine())!=null)
			{
				// m_inBody is instance state, so it carries over between calls and between
				// enumerations. The lines holding "<body>" and "</body>" are never yielded. Both
				// markers are matched exactly and case-sensitively, so "<body class=...>" does not
				// open the body.
				if (m_inBody)
				{
					if (line.Contains("</body>"))
					{
						m_inBody = false;
					}
					else
						yield return ParseLine(line);
				}
				else if (line.Contains("<body>"))
				{
					m_inBody = true;
				}
			}
		}

		bool m_inBody;

		string ParseLine(string line)
		{
			// simple cleanup
			string retVal = string.Empty;
			var match = m_lineParser.Match(line);
			if (match.Success)
			{
				retVal = match.Groups["TEXT"].Value;
			}

			return retVal.Replace("&nbsp;", " ");
		}
	}
}
