using System;
using System.Security.Cryptography;
using System.Text;

namespace Zaltavex.GarviTra.Parsers
{
	/// <summary>
	/// String conversions: IMAP mailbox names (modified UTF-7), URL encoding, MD5 and base64.
	/// </summary>
	public static class Conversions
	{
		/// <summary>
		/// Decodes an IMAP mailbox name (modified UTF-7, RFC 3501 5.1.3) to unicode.
		/// </summary>
		public static string GetMailboxName(string name)
		{
			// The name is copied character by character. Each "&...-" run is replaced by its
			// decoded text.
			var result = new StringBuilder();
			int i = 0;
			while (i < name.Length)
			{
				int end;
				// An '&' with no later '-' is kept as a literal character.
				if (name[i] != '&' || (end = name.IndexOf('-', i + 1)) < 0)
				{
					result.Append(name[i++]);
					continue;
				}

				string encoded = name.Substring(i + 1, end - i - 1);
				// "&-" is the escape for a literal '&'.
				if (encoded.Length == 0)
				{
					result.Append('&');
				}
				else
				{
					// Modified base64 uses ',' where standard base64 uses '/', and it drops the
					// padding.
					encoded = encoded.Replace(',', '/');
					// Pads to a multiple of 4 before decoding. For example, 6 characters get "=="
					// to make 8, and 8 characters get none.
					encoded = encoded.PadRight(encoded.Length + (4 - encoded.Length % 4) % 4, '=');
					// The decoded bytes are UTF-16 big-endian. Malformed base64 throws
					// FormatException.
					result.Append(Encoding.BigEndianUnicode.GetString(Convert.FromBase64String(encoded)));
				}
				i = end + 1;
			}
			return result.ToString();
		}

		/// <summary>
		/// Encodes a unicode mailbox name to IMAP modified UTF-7 (RFC 3501 5.1.3).
		/// </summary>
		public static string EncodeModifiedBase64(string name)
		{
			var result = new StringBuilder();
			int i = 0;
			while (i < name.Length)
			{
				char c = name[i];
				if (c == '&')
				{
					// A literal '&' must be written as "&-", so the decoder does not take it as
					// the start of an encoded run.
					result.Append("&-");
					i++;
				}
				else if (c >= 0x20 && c <= 0x7e)
				{
					result.Append(c);
					i++;
				}
				else
				{
					int start = i;
					// A whole run of characters outside printable ASCII (0x20 to 0x7e) is encoded
					// together as one UTF-16BE block.
					while (i < name.Length && (name[i] < 0x20 || name[i] > 0x7e))
					{
						i++;
					}
					string encoded = Convert.ToBase64String(Encoding.BigEndianUnicode.GetBytes(name.Substring(start, i - start)));
					// Drops the '=' padding and swaps '/' for ',', the reverse of GetMailboxName.
					result.Append('&').Append(encoded.TrimEnd('=').Replace('/', ',')).Append('-');
				}
			}
			return result.ToString();
		}

		public static string URLEncode(string text)
		{
			return Uri.EscapeDataString(text);
		}

		public static string URLDecode(string text)
		{
			return Uri.UnescapeDataString(text);
		}

		/// <summary>
		/// URL encoding that gives an empty string for null or a text that can't be encoded.
		/// </summary>
		public static string SafeURLEncode(string text)
		{
			try
			{
				// Null or empty input gives an empty string, not an exception.
				return string.IsNullOrEmpty(text) ? string.Empty : URLEncode(text);
			}
			catch (Exception)
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// URL decoding that gives the text itself back when it can't be decoded.
		/// </summary>
		public static string SafeURLDecode(string text)
		{
			try
			{
				return string.IsNullOrEmpty(text) ? string.Empty : URLDecode(text);
			}
			catch (Exception)
			{
				// On a decoding failure the input is returned unchanged, not emptied.
				return text;
			}
		}

		/// <summary>
		/// Hex MD5 hash of the UTF-8 text.
		/// </summary>
		public static string EncryptMd5(string text)
		{
			using (var md5 = MD5.Create())
			{
				// Null text hashes as the empty string.
				var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
				var result = new StringBuilder();
				foreach (byte b in hash)
				{
					// "x2" gives two lowercase hex digits per byte, so the 16-byte MD5 becomes 32
					// characters.
					result.Append(b.ToString("x2"));
				}
				return result.ToString();
			}
		}

		public static string ToBase64(string text)
		{
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
		}

		/// <summary>
		/// Gets the part with the given index of a delimited string, or an empty string.
		/// </summary>
		public static string StrIndex(string text, char delimiter, int index)
		{
			if (string.IsNullOrEmpty(text))
			{
				return string.Empty;
			}
			string[] parts = text.Split(delimiter);
			// index must not be negative. An index past the last part gives an empty string.
			return index < parts.Length ? parts[index] : string.Empty;
		}
	}
}
