using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace CardConverter4Team
{
	/// <summary>One unfolded content line of a vCard: name, parameters and the raw value (one char per byte).</summary>
	internal sealed class VCardLine
	{
		public string Name;
		public readonly List<string> Types = new List<string>();
		public string Encoding;
		public string Charset;
		public string Value;
		public Encoding CardEncoding;

		public bool HasType(string sType)
		{
			return Types.Contains(sType);
		}

		/// <summary>The value's bytes after QUOTED-PRINTABLE or BASE64 decoding.</summary>
		public byte[] GetBytes()
		{
			if (Encoding == "QUOTED-PRINTABLE")
				return VCardText.DecodeQuotedPrintable(Value);
			if (Encoding == "B" || Encoding == "BASE64")
				return Convert.FromBase64String(VCardText.RemoveWhiteSpace(Value));
			return VCardText.Latin1.GetBytes(Value);
		}

		/// <summary>The decoded value text, escapes still in place; CHARSET wins over the card's own encoding.</summary>
		public string GetRawText()
		{
			Encoding enc = CardEncoding;
			if (!string.IsNullOrEmpty(Charset))
			{
				try { enc = System.Text.Encoding.GetEncoding(Charset); }
				catch (ArgumentException) { }
			}
			return enc.GetString(GetBytes());
		}

		public string GetText()
		{
			return VCardText.Unescape(GetRawText());
		}

		/// <summary>The components of a structured value (N, ADR, ORG), split on unescaped ';'.</summary>
		public string[] GetParts(int cMin)
		{
			List<string> parts = VCardText.SplitEscaped(GetRawText(), ';');
			while (parts.Count < cMin) parts.Add(string.Empty);
			return parts.ToArray();
		}
	}

	/// <summary>Reading of vCard 2.1 / 3.0 text: card splitting, unfolding, parameters and value decoding.</summary>
	internal static class VCardText
	{
		public static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
		static readonly Encoding Utf8Strict = new UTF8Encoding(false, true);

		/// <summary>Card bytes as text with one char per byte; UTF-16 input is turned into UTF-8 first.</summary>
		public static string ToRawText(byte[] data)
		{
			if (data == null || data.Length == 0) return string.Empty;
			bool bUtf16LE = data.Length >= 2 && ((data[0] == 0xFF && data[1] == 0xFE) || (data[0] != 0 && data[1] == 0));
			bool bUtf16BE = data.Length >= 2 && ((data[0] == 0xFE && data[1] == 0xFF) || (data[0] == 0 && data[1] != 0));
			if (bUtf16LE || bUtf16BE)
			{
				string s = (bUtf16LE ? Encoding.Unicode : Encoding.BigEndianUnicode).GetString(data).TrimStart('\uFEFF');
				data = Encoding.UTF8.GetBytes(s);
			}
			int iStart = (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF) ? 3 : 0;
			return Latin1.GetString(data, iStart, data.Length - iStart);
		}

		/// <summary>Logical lines: folded lines joined, QUOTED-PRINTABLE soft breaks joined, blank lines dropped.</summary>
		public static List<string> Unfold(string text)
		{
			List<string> result = new List<string>();
			StringBuilder sb = null;
			bool bQpSoft = false, bBase64 = false;
			foreach (string line in text.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None))
			{
				if (sb != null)
				{
					if (bQpSoft)
					{
						sb.Length--;
						sb.Append(line);
						bQpSoft = line.EndsWith("=");
						continue;
					}
					if (line.Length > 0 && (line[0] == ' ' || line[0] == '\t'))
					{
						sb.Append(line, 1, line.Length - 1);
						continue;
					}
					if (bBase64 && line.Length > 0 && line.IndexOf(':') < 0)
					{
						sb.Append(line);
						continue;
					}
					result.Add(sb.ToString());
					sb = null;
				}
				if (line.Trim().Length == 0) continue;
				sb = new StringBuilder(line);
				string sHead = HeadOf(line).ToUpperInvariant();
				bool bQp = sHead.Contains("QUOTED-PRINTABLE");
				bBase64 = !bQp && (sHead.Contains("BASE64") || sHead.Contains("ENCODING=B"));
				bQpSoft = bQp && line.EndsWith("=");
			}
			if (sb != null) result.Add(sb.ToString());
			return result;
		}

		static string HeadOf(string line)
		{
			int iColon = IndexOfColon(line);
			return iColon < 0 ? line : line.Substring(0, iColon);
		}

		static int IndexOfColon(string line)
		{
			bool bQuoted = false;
			for (int i = 0; i < line.Length; i++)
			{
				if (line[i] == '"') bQuoted = !bQuoted;
				else if (line[i] == ':' && !bQuoted) return i;
			}
			return -1;
		}

		static bool IsTag(string line, string sTag)
		{
			return string.Equals(line.Trim(), sTag, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>Splits a buffer into cards; a card without END:VCARD counts in cBroken.</summary>
		public static List<List<VCardLine>> ReadCards(byte[] data, out int cBroken)
		{
			List<List<VCardLine>> cards = new List<List<VCardLine>>();
			List<string> current = null;
			int iDepth = 0;
			cBroken = 0;
			foreach (string line in Unfold(ToRawText(data)))
			{
				if (IsTag(line, "BEGIN:VCARD"))
				{
					if (++iDepth == 1) current = new List<string>();
				}
				else if (IsTag(line, "END:VCARD"))
				{
					if (iDepth > 0 && --iDepth == 0)
						cards.Add(ParseCard(current));
				}
				else if (iDepth == 1)
					current.Add(line);
			}
			if (iDepth > 0) cBroken++;
			return cards;
		}

		/// <summary>Counts BEGIN:VCARD of the top level, stopping at cMax when cMax > 0.</summary>
		public static int CountCards(byte[] data, int cMax)
		{
			int cCards = 0, iDepth = 0;
			foreach (string line in ToRawText(data).Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None))
			{
				if (IsTag(line, "BEGIN:VCARD") && iDepth++ == 0 && ++cCards == cMax) break;
				else if (IsTag(line, "END:VCARD") && iDepth > 0) iDepth--;
			}
			return cCards;
		}

		static List<VCardLine> ParseCard(List<string> lines)
		{
			Encoding enc;
			try
			{
				Utf8Strict.GetString(Latin1.GetBytes(string.Join("\n", lines.ToArray())));
				enc = Encoding.UTF8;
			}
			catch (DecoderFallbackException)
			{
				enc = AnsiEncoding();
			}
			List<VCardLine> result = new List<VCardLine>();
			foreach (string line in lines)
			{
				VCardLine l = ParseLine(line, enc);
				if (l != null) result.Add(l);
			}
			return result;
		}

		static Encoding AnsiEncoding()
		{
			try { return Encoding.GetEncoding(CsvText.CP_ANSI_DEFAULT); }
			catch (Exception) { return Latin1; }
		}

		static VCardLine ParseLine(string line, Encoding enc)
		{
			int iColon = IndexOfColon(line);
			if (iColon <= 0) return null;
			VCardLine l = new VCardLine { Value = line.Substring(iColon + 1), CardEncoding = enc };
			List<string> head = SplitQuoted(line.Substring(0, iColon), ';');
			string sName = head[0].Trim();
			l.Name = sName.Substring(sName.LastIndexOf('.') + 1).ToUpperInvariant();
			for (int i = 1; i < head.Count; i++)
			{
				string p = head[i].Trim();
				int iEq = p.IndexOf('=');
				string sKey = iEq < 0 ? null : p.Substring(0, iEq).Trim().ToUpperInvariant();
				string sVal = (iEq < 0 ? p : p.Substring(iEq + 1)).Trim().Trim('"');
				string sValUpper = sVal.ToUpperInvariant();
				if (sKey == "ENCODING" || (sKey == null && (sValUpper == "QUOTED-PRINTABLE" || sValUpper == "BASE64" || sValUpper == "8BIT" || sValUpper == "7BIT")))
					l.Encoding = sValUpper;
				else if (sKey == "CHARSET")
					l.Charset = sVal;
				else if (sKey == null || sKey == "TYPE")
				{
					foreach (string t in sValUpper.Split(','))
						if (t.Trim().Length > 0) l.Types.Add(t.Trim());
				}
			}
			return l;
		}

		static List<string> SplitQuoted(string s, char cSep)
		{
			List<string> parts = new List<string>();
			bool bQuoted = false;
			int iStart = 0;
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == '"') bQuoted = !bQuoted;
				else if (s[i] == cSep && !bQuoted)
				{
					parts.Add(s.Substring(iStart, i - iStart));
					iStart = i + 1;
				}
			}
			parts.Add(s.Substring(iStart));
			return parts;
		}

		/// <summary>Splits on separators not escaped by a backslash and unescapes each part.</summary>
		public static List<string> SplitEscaped(string s, char cSep)
		{
			List<string> parts = new List<string>();
			int iStart = 0;
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == '\\') i++;
				else if (s[i] == cSep)
				{
					parts.Add(Unescape(s.Substring(iStart, i - iStart)));
					iStart = i + 1;
				}
			}
			parts.Add(Unescape(s.Substring(iStart)));
			return parts;
		}

		public static string Unescape(string s)
		{
			if (s.IndexOf('\\') < 0) return s;
			StringBuilder sb = new StringBuilder(s.Length);
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length)
				{
					char n = s[++i];
					if (n == 'n' || n == 'N') sb.Append("\r\n");
					else if (n == ',' || n == ';' || n == ':' || n == '\\') sb.Append(n);
					else sb.Append(c).Append(n);
				}
				else
					sb.Append(c);
			}
			return sb.ToString();
		}

		public static byte[] DecodeQuotedPrintable(string s)
		{
			MemoryStream ms = new MemoryStream(s.Length);
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				int iHex;
				if (c == '=' && i + 2 < s.Length && int.TryParse(s.Substring(i + 1, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out iHex))
				{
					ms.WriteByte((byte)iHex);
					i += 2;
				}
				else if (c != '=')
					ms.WriteByte((byte)c);
			}
			return ms.ToArray();
		}

		public static string RemoveWhiteSpace(string s)
		{
			StringBuilder sb = new StringBuilder(s.Length);
			foreach (char c in s)
				if (!char.IsWhiteSpace(c)) sb.Append(c);
			return sb.ToString();
		}

		/// <summary>The year of a date without a year (--MMDD): a leap year, so --0229 is kept too.</summary>
		public const int NoYear = 1604;

		/// <summary>A BDAY style date: --MMDD without a year.</summary>
		public static string FormatDate(DateTime dt)
		{
			return dt.ToString(dt.Year == NoYear ? "--MMdd" : "yyyy-MM-dd", CultureInfo.InvariantCulture);
		}

		/// <summary>Reads BDAY / REV style dates: basic or extended ISO 8601, optional time and 'Z'; --MMDD or --MM-DD without a year.</summary>
		public static DateTime? ParseDate(string s)
		{
			s = s.Trim();
			if (s.StartsWith("--")) s = NoYear + s.Substring(2).Replace("-", "");
			string[] formats = { "yyyy-MM-dd'T'HH:mm:ss'Z'", "yyyyMMdd'T'HHmmss'Z'", "yyyy-MM-dd'T'HH:mm:ss.FFFFFFF'Z'", "yyyy-MM-dd'T'HH:mm:ss", "yyyyMMdd'T'HHmmss",
				"yyyy-MM-dd'T'HH:mm:ss.FFFFFFF", "yyyy-MM-dd", "yyyyMMdd" };
			DateTime dt;
			if (DateTime.TryParseExact(s, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
				return s.EndsWith("Z") ? DateTime.SpecifyKind(dt, DateTimeKind.Utc).ToLocalTime() : dt;
			if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
				return dt;
			return null;
		}
	}
}
