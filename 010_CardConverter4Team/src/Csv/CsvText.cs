using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CardConverter4Team
{
    /// <summary>Encoding detection, separator detection and the CSV tokenizer.</summary>
    internal static class CsvText
    {
        public const int SEP_COMMA = 1, SEP_SEMICOLON = 2, SEP_TAB = 4, SEP_SPACE = 8;
        public const int CP_UTF8 = 65001, CP_UTF16LE = 1200, CP_UTF16BE = 1201, CP_ANSI_DEFAULT = 1252;

        /// <summary>Reads a file; a file another program holds open for writing fails with a sharing violation.</summary>
        public static byte[] ReadFile(string path)
        {
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var data = new byte[fs.Length];
                int n = 0;
                while (n < data.Length)
                {
                    int r = fs.Read(data, n, data.Length - n);
                    if (r <= 0) break;
                    n += r;
                }
                return data;
            }
        }

        /// <summary>Code page given by a byte order mark, 0 without one.</summary>
        public static int BomCodepage(byte[] data, out int bomLength)
        {
            bomLength = 0;
            if (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF) { bomLength = 3; return CP_UTF8; }
            if (data.Length >= 2 && data[0] == 0xFF && data[1] == 0xFE) { bomLength = 2; return CP_UTF16LE; }
            if (data.Length >= 2 && data[0] == 0xFE && data[1] == 0xFF) { bomLength = 2; return CP_UTF16BE; }
            return 0;
        }

        /// <summary>
        /// Code page of a buffer: from its BOM, UTF-16 without BOM by its zero bytes, UTF-8 when it decodes
        /// as UTF-8 and is not plain ASCII. 0 for plain ASCII, -1 for 8-bit text in an unknown ANSI code
        /// page, -2 for binary data.
        /// </summary>
        public static int DetectCodepage(byte[] data)
        {
            int cp = BomCodepage(data, out int bom);
            if (cp != 0) return cp;
            int n = Math.Min(data.Length, 8192), zeroEven = 0, zeroOdd = 0;
            bool nonAscii = false;
            for (int i = 0; i < n; i++)
            {
                if (data[i] == 0) { if ((i & 1) == 0) zeroEven++; else zeroOdd++; }
                else if (data[i] >= 0x80) nonAscii = true;
            }
            if (zeroOdd > n / 4 && zeroEven == 0) return CP_UTF16LE;
            if (zeroEven > n / 4 && zeroOdd == 0) return CP_UTF16BE;
            if (zeroEven + zeroOdd > 0) return -2;
            if (!nonAscii) return 0;
            try
            {
                new UTF8Encoding(false, true).GetString(data);
                return CP_UTF8;
            }
            catch (ArgumentException)
            {
                return -1;
            }
        }

        /// <summary>Decodes a buffer; a BOM wins over <paramref name="codepage"/>, 0 means UTF-8.</summary>
        public static string Decode(byte[] data, int codepage)
        {
            int cp = BomCodepage(data, out int bom);
            if (cp == 0) cp = codepage > 0 ? codepage : CP_UTF8;
            return Encoding.GetEncoding(cp).GetString(data, bom, data.Length - bom);
        }

        /// <summary>True when the text holds control characters no text file has.</summary>
        public static bool LooksBinary(string text)
        {
            int n = Math.Min(text.Length, 8192);
            for (int i = 0; i < n; i++)
            {
                char c = text[i];
                if (c < ' ' && c != '\t' && c != '\r' && c != '\n' && c != '\f') return true;
            }
            return false;
        }

        /// <summary>The separator (flag) that occurs most often outside quotes in the first line, 0 if none.</summary>
        public static int DetectSeparator(string text, char quote = '"')
        {
            int comma = 0, semicolon = 0, tab = 0;
            bool inQuotes = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == quote) inQuotes = !inQuotes;
                else if (!inQuotes)
                {
                    if (c == '\r' || c == '\n') break;
                    if (c == ',') comma++;
                    else if (c == ';') semicolon++;
                    else if (c == '\t') tab++;
                }
            }
            if (comma == 0 && semicolon == 0 && tab == 0) return 0;
            if (tab >= comma && tab >= semicolon) return SEP_TAB;
            return semicolon > comma ? SEP_SEMICOLON : SEP_COMMA;
        }

        public static string SeparatorChars(int flags, string custom)
        {
            var sb = new StringBuilder();
            if ((flags & SEP_COMMA) != 0) sb.Append(',');
            if ((flags & SEP_SEMICOLON) != 0) sb.Append(';');
            if ((flags & SEP_TAB) != 0) sb.Append('\t');
            if ((flags & SEP_SPACE) != 0) sb.Append(' ');
            if (custom != null) sb.Append(custom);
            return sb.ToString();
        }

        /// <summary>
        /// Splits text into rows of cells. A quoted cell may hold separators, line breaks and doubled
        /// quotes; <paramref name="quote"/> '\0' makes quotes ordinary characters; with
        /// <paramref name="firstSeparatorOnly"/> a line has at most two cells.
        /// </summary>
        public static IEnumerable<List<string>> Rows(string text, string separators, char quote, bool trimSpaces, bool firstSeparatorOnly = false)
        {
            var cells = new List<string>();
            var cell = new StringBuilder();
            bool quoted = false, inQuotes = false;
            int i = 0, n = text.Length;
            while (i < n)
            {
                char c = text[i];
                if (inQuotes)
                {
                    if (c == quote)
                    {
                        if (i + 1 < n && text[i + 1] == quote) { cell.Append(quote); i += 2; continue; }
                        inQuotes = false;
                    }
                    else cell.Append(c);
                    i++;
                    continue;
                }
                if (quoted && (c == ' ' || c == '\t') && separators.IndexOf(c) < 0)
                {
                    i++;
                    continue;
                }
                if (c == quote && quote != '\0' && cell.ToString().Trim().Length == 0)
                {
                    cell.Clear();
                    quoted = inQuotes = true;
                    i++;
                    continue;
                }
                if (separators.IndexOf(c) >= 0 && !(firstSeparatorOnly && cells.Count > 0))
                {
                    cells.Add(Finish(cell, quoted, trimSpaces));
                    quoted = false;
                    i++;
                    continue;
                }
                if (c == '\r' || c == '\n')
                {
                    cells.Add(Finish(cell, quoted, trimSpaces));
                    quoted = false;
                    yield return cells;
                    cells = new List<string>();
                    i += (c == '\r' && i + 1 < n && text[i + 1] == '\n') ? 2 : 1;
                    continue;
                }
                cell.Append(c);
                i++;
            }
            if (cell.Length > 0 || cells.Count > 0 || quoted)
            {
                cells.Add(Finish(cell, quoted, trimSpaces));
                yield return cells;
            }
        }

        static string Finish(StringBuilder cell, bool quoted, bool trimSpaces)
        {
            string s = cell.ToString();
            cell.Clear();
            return (trimSpaces && !quoted) ? s.Trim(' ', '\t') : s;
        }
    }
}
