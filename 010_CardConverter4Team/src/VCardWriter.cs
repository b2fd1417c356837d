using System;
using System.Collections.Generic;
using System.Text;

namespace CardConverter4Team
{
	/// <summary>Writes one vCard 2.1 or 3.0 in the asked code page (2.1: QUOTED-PRINTABLE + CHARSET for non-ASCII text).</summary>
	internal sealed class VCardWriter
	{
		readonly bool m_bV21;
		readonly Encoding m_enc;
		readonly string m_sCharset;
		readonly StringBuilder m_sb = new StringBuilder();

		public VCardWriter(double version, int codepage, object isoName)
		{
			m_bV21 = version < 3.0;
			m_enc = GetEncoding(codepage);
			m_sCharset = isoName as string;
			if (string.IsNullOrEmpty(m_sCharset)) m_sCharset = m_enc.WebName;
			m_sb.Append("BEGIN:VCARD\r\n").Append(m_bV21 ? "VERSION:2.1\r\n" : "VERSION:3.0\r\n");
		}

		public static Encoding GetEncoding(int codepage)
		{
			return (codepage <= 0 || codepage == CsvText.CP_UTF8) ? new UTF8Encoding(false) : Encoding.GetEncoding(codepage);
		}

		/// <summary>Type parameters: ";WORK;VOICE" in 2.1, ";TYPE=WORK,VOICE" in 3.0.</summary>
		public string Types(params string[] types)
		{
			List<string> list = new List<string>();
			foreach (string t in types)
				if (!string.IsNullOrEmpty(t)) list.Add(t);
			if (list.Count == 0) return string.Empty;
			return m_bV21 ? ";" + string.Join(";", list.ToArray()) : ";TYPE=" + string.Join(",", list.ToArray());
		}

		public void Text(string sName, string sParams, string sValue)
		{
			if (!string.IsNullOrEmpty(sValue))
				Line(sName, sParams, Escape(sValue));
		}

		/// <summary>A structured value (N, ADR, ORG); written when bAlways or when a part is not empty.</summary>
		public void Parts(string sName, string sParams, bool bAlways, params string[] parts)
		{
			string[] escaped = new string[parts.Length];
			bool bEmpty = true;
			for (int i = 0; i < parts.Length; i++)
			{
				escaped[i] = Escape(parts[i] ?? string.Empty);
				bEmpty &= escaped[i].Length == 0;
			}
			if (!bEmpty || bAlways)
				Line(sName, sParams, string.Join(";", escaped));
		}

		public void List(string sName, IEnumerable<string> items)
		{
			List<string> escaped = new List<string>();
			foreach (string s in items)
				if (!string.IsNullOrEmpty(s.Trim())) escaped.Add(Escape(s.Trim()).Replace(",", "\\,"));
			if (escaped.Count > 0)
				Line(sName, string.Empty, string.Join(",", escaped.ToArray()));
		}

		public void Binary(string sName, string sType, byte[] data)
		{
			string sHead = sName + (m_bV21 ? ";TYPE=" + sType + ";ENCODING=BASE64:" : ";ENCODING=b;TYPE=" + sType + ":");
			Fold(sHead + Convert.ToBase64String(data));
			if (m_bV21) m_sb.Append("\r\n");
		}

		string Escape(string s)
		{
			if (m_bV21) return s.Replace(";", "\\;");
			return s.Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");
		}

		void Line(string sName, string sParams, string sValue)
		{
			bool bQp = false;
			if (m_bV21)
				foreach (char c in sValue)
					bQp |= c < 32 || c > 126;
			if (!bQp)
			{
				Fold(sName + sParams + ":" + sValue);
				return;
			}
			int iStart = m_sb.Length;
			m_sb.Append(sName).Append(sParams).Append(";CHARSET=").Append(m_sCharset).Append(";ENCODING=QUOTED-PRINTABLE:");
			int iCol = m_sb.Length - iStart;
			foreach (byte b in m_enc.GetBytes(sValue))
			{
				string sToken = (b >= 32 && b <= 126 && b != '=') ? ((char)b).ToString() : "=" + b.ToString("X2");
				if (iCol + sToken.Length > 73)
				{
					m_sb.Append("=\r\n");
					iCol = 0;
				}
				if (iCol == 0 && sToken == " ") sToken = "=20";	// a leading space would read as folding
				m_sb.Append(sToken);
				iCol += sToken.Length;
			}
			m_sb.Append("\r\n");
		}

		/// <summary>Folds a content line at 75 characters; continuation lines start with a space.</summary>
		void Fold(string line)
		{
			for (int i = 0; i < line.Length;)
			{
				int n = Math.Min(i == 0 ? 75 : 74, line.Length - i);
				if (i + n < line.Length && char.IsHighSurrogate(line[i + n - 1])) n--;
				if (i > 0) m_sb.Append(' ');
				m_sb.Append(line, i, n).Append("\r\n");
				i += n;
			}
		}

		public byte[] GetBytes()
		{
			return m_enc.GetBytes(m_sb.ToString() + "END:VCARD\r\n");
		}
	}
}
