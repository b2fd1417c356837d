using System;
using System.Collections.Generic;
using System.Reflection;

namespace CardConverter4Team
{
    /// <summary>The decoded text of a CSV file, ready to be parsed into cells.</summary>
    public class CsvContent
    {
        internal const ECsvParseFlags DEFAULT_FLAGS = ECsvParseFlags.SkipEmptyRows | ECsvParseFlags.TrimSpaces;

        readonly string m_text;

        internal CsvContent(string text) { m_text = text ?? string.Empty; }

        /// <summary>Length of the text in characters.</summary>
        public int ContentLength { get { return m_text.Length; } }

        /// <summary>Separator flags (comma 1, semicolon 2, tab 4, space 8) as an enum or number; 0 or null detects the separator.</summary>
        public object Separators { get; set; }

        /// <summary>LID of a localised Outlook file; its headers get that language's codes.</summary>
        public string OutlookLID { get; set; }

        /// <summary>Parses at most <paramref name="maxRows"/> rows (-1 for all).</summary>
        public CsvCells Parse(int maxRows)
        {
            return Parse(maxRows, 0, DEFAULT_FLAGS, Missing.Value, Missing.Value);
        }

        /// <summary>
        /// Parses the text into cells. Row 0 of the result is the header row.
        /// </summary>
        /// <param name="maxRows">rows to return, -1 for all</param>
        /// <param name="startRow">rows of the text to skip first</param>
        /// <param name="flags">parse options</param>
        /// <param name="quote">text qualifier (char or string), Missing for '"'</param>
        /// <param name="customSeparators">separator characters besides <see cref="Separators"/>, or Missing</param>
        public CsvCells Parse(int maxRows, int startRow, ECsvParseFlags flags, object quote, object customSeparators)
        {
            int sepFlags = Separators == null ? 0 : Convert.ToInt32(Separators);
            char q = Given(quote) ? (quote is char c ? c : (quote.ToString() + "\0")[0]) : '"';
            string custom = Given(customSeparators) ? customSeparators.ToString() : null;
            if (sepFlags == 0 && string.IsNullOrEmpty(custom))
            {
                sepFlags = CsvText.DetectSeparator(m_text, q);
                if (sepFlags == 0) sepFlags = CsvText.SEP_COMMA;
            }
            string separators = CsvText.SeparatorChars(sepFlags, custom);

            var rows = ReadRows(m_text, separators, q, flags, maxRows, startRow, EPlainCsvFlags.None);
            return new CsvCells(rows, flags, OutlookLID, plain => ReadRows(m_text, separators, q, flags, maxRows, startRow, plain));
        }

        static List<string[]> ReadRows(string text, string separators, char quote, ECsvParseFlags flags, int maxRows, int startRow, EPlainCsvFlags plain)
        {
            var rows = new List<string[]>();
            int skipped = 0;
            foreach (var cells in CsvText.Rows(text, separators, (plain & EPlainCsvFlags.IgnoreEscapeCharacters) != 0 ? '\0' : quote,
                (flags & ECsvParseFlags.TrimSpaces) != 0, (plain & EPlainCsvFlags.TreatOnlyFirstSeparatorAsSeparator) != 0))
            {
                if ((flags & ECsvParseFlags.SkipEmptyRows) != 0 && cells.TrueForAll(string.IsNullOrEmpty)) continue;
                if (skipped++ < startRow) continue;
                if (maxRows >= 0 && rows.Count >= maxRows) break;
                rows.Add(cells.ToArray());
            }
            return rows;
        }

        static bool Given(object o) { return o != null && !(o is Missing); }
    }
}
