/*
 * Plain-text vCard handling for the reader and writer: splitting a buffer into cards, reading and
 * setting one property, line ends, REV dates and the key that marks two cards as the same contact.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace CardDav4Team
{
	internal static class VCardText
	{
		private static readonly Regex s_card = new Regex(@"BEGIN:VCARD.*?END:VCARD", RegexOptions.Singleline | RegexOptions.IgnoreCase);

		/// <summary>Text of a vCard buffer: UTF-16 by BOM or zero bytes, else UTF-8, else the system code page.</summary>
		internal static string Decode(byte[] data)
		{
			if (data.Length >= 2 && data[0] == 0xFF && data[1] == 0xFE) return Encoding.Unicode.GetString(data, 2, data.Length - 2);
			if (data.Length >= 2 && data[0] == 0xFE && data[1] == 0xFF) return Encoding.BigEndianUnicode.GetString(data, 2, data.Length - 2);
			if (data.Length >= 2 && data[1] == 0) return Encoding.Unicode.GetString(data);
			if (data.Length >= 2 && data[0] == 0) return Encoding.BigEndianUnicode.GetString(data);
			int start = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
			try { return new UTF8Encoding(false, true).GetString(data, start, data.Length - start); }
			catch (ArgumentException) { return Encoding.Default.GetString(data); }
		}

		internal static List<string> Split(string text)
		{
			List<string> cards = new List<string>();
			foreach (Match m in s_card.Matches(text ?? "")) cards.Add(m.Value);
			return cards;
		}

		internal static string EnsureCrLf(string text)
		{
			return Regex.Replace(text, @"\r?\n|\r", "\r\n");
		}

		private static Regex PropLine(string name)
		{
			return new Regex(@"^(?:[\w-]+\.)?" + Regex.Escape(name) + @"[;:].*$(?:\r?\n[ \t].*$)*", RegexOptions.Multiline | RegexOptions.IgnoreCase);
		}

		/// <summary>Value of the first line of a property (folded lines joined), or null.</summary>
		internal static string Get(string card, string name)
		{
			Match m = PropLine(name).Match(card);
			if (!m.Success) return null;
			string line = Regex.Replace(m.Value, @"\r?\n[ \t]", "").TrimEnd('\r');
			int colon = line.IndexOf(':');
			return colon < 0 ? null : line.Substring(colon + 1).Trim();
		}

		/// <summary>The card with the property's first line replaced, or added before END:VCARD.</summary>
		internal static string Set(string card, string name, string line)
		{
			Regex regex = PropLine(name);
			if (regex.IsMatch(card)) return regex.Replace(card, line.Replace("$", "$$"), 1);
			int end = card.LastIndexOf("END:VCARD", StringComparison.OrdinalIgnoreCase);
			return card.Substring(0, end) + line + "\r\n" + card.Substring(end);
		}

		internal static bool IsGroup(string card)
		{
			return string.Equals(Get(card, "X-ADDRESSBOOKSERVER-KIND"), "group", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>Names, display name and organization: equal keys mark the same contact.</summary>
		internal static string Key(string card)
		{
			return string.Join("|", new[] { "N", "FN", "ORG", "TITLE" }.Select(name => (GetText(card, name) ?? "").TrimEnd(';', ' '))).ToLowerInvariant();
		}

		/// <summary>Value of a property with a vCard 2.1 QUOTED-PRINTABLE value decoded in its CHARSET (UTF-8 when none), or null.</summary>
		private static string GetText(string card, string name)
		{
			string value = Get(card, name), head = PropLine(name).Match(card).Value.Split(':')[0];
			if (value == null || !Regex.IsMatch(head, @";(ENCODING=)?QUOTED-PRINTABLE\b", RegexOptions.IgnoreCase)) return value;
			Match charset = Regex.Match(head, @";CHARSET=([^;]+)", RegexOptions.IgnoreCase);
			Encoding encoding;
			try { encoding = Encoding.GetEncoding(charset.Success ? charset.Groups[1].Value : "utf-8"); }
			catch (ArgumentException) { encoding = Encoding.UTF8; }
			return Regex.Replace(value, @"(=[0-9A-F]{2})+", m => encoding.GetString(m.Value.Split('=').Skip(1).Select(hex => Convert.ToByte(hex, 16)).ToArray()), RegexOptions.IgnoreCase);
		}

		internal static DateTime? Rev(string card)
		{
			string rev = Get(card, "REV");
			if (string.IsNullOrEmpty(rev)) return null;
			string[] formats = { "yyyyMMdd'T'HHmmss'Z'", "yyyy-MM-dd'T'HH:mm:ss'Z'", "yyyy-MM-dd'T'HH:mm:ss.fff'Z'", "yyyyMMdd'T'HHmmss", "yyyy-MM-dd'T'HH:mm:ss", "yyyyMMdd", "yyyy-MM-dd" };
			DateTime dt;
			if (DateTime.TryParseExact(rev, formats, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out dt)) return dt;
			if (DateTime.TryParse(rev, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out dt)) return dt;
			return null;
		}

		/// <summary>Applies an EUpdateContactREV choice before a card is sent.</summary>
		internal static string UpdateRev(string card, EUpdateContactREV eUpdateREV)
		{
			bool hasRev = Get(card, "REV") != null;
			bool set = eUpdateREV == EUpdateContactREV.ucrYes || (eUpdateREV == EUpdateContactREV.ucrYesIfNone && !hasRev) || (eUpdateREV == EUpdateContactREV.ucrAuto && hasRev);
			return set ? Set(card, "REV", "REV:" + DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture)) : card;
		}

		/// <summary>The card's UID, added as a new one when it has none.</summary>
		internal static string EnsureUid(ref string card)
		{
			string uid = Get(card, "UID");
			if (string.IsNullOrEmpty(uid))
			{
				uid = Guid.NewGuid().ToString();
				card = Set(card, "UID", "UID:" + uid);
			}
			return uid;
		}

		/// <summary>A resource name made from a UID or file name.</summary>
		internal static string ResourceName(string name)
		{
			string safe = Regex.Replace(name ?? "", @"[^\w.@-]", "_");
			if (safe.EndsWith(".vcf", StringComparison.OrdinalIgnoreCase)) safe = safe.Substring(0, safe.Length - 4);
			return (safe.Length == 0 ? Guid.NewGuid().ToString() : safe) + ".vcf";
		}

		/// <summary>A content line folded at 75 characters.</summary>
		internal static string Fold(string line)
		{
			StringBuilder sb = new StringBuilder();
			for (int pos = 0, n; pos < line.Length; pos += n)
			{
				n = Math.Min(pos == 0 ? 75 : 74, line.Length - pos);
				sb.Append(pos == 0 ? "" : "\r\n ").Append(line, pos, n);
			}
			return sb.ToString();
		}
	}
}
