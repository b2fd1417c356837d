using System;
using System.Collections.Generic;

namespace CardConverter4Team
{
    /// <summary>Parsed CSV cells. Row 0 is the header row.</summary>
    public class CsvCells
    {
        readonly ECsvParseFlags m_flags;
        readonly string m_lid;
        readonly Func<EPlainCsvFlags, List<string[]>> m_plainRows;
        List<string[]> m_rows;
        int[] m_codes;
        int m_cols;
        bool m_hasHeaderRow;

        internal CsvCells(List<string[]> rows, ECsvParseFlags flags, string outlookLID, Func<EPlainCsvFlags, List<string[]>> plainRows)
        {
            m_flags = flags;
            m_lid = outlookLID;
            m_plainRows = plainRows;
            SetRows(rows);
        }

        void SetRows(List<string[]> rows)
        {
            m_rows = rows;
            int header = rows.Count > 0 ? rows[0].Length : 0;
            if ((m_flags & ECsvParseFlags.TrimByHeaderRow) != 0)
                for (int i = 1; i < rows.Count; i++)
                    if (rows[i].Length > header)
                    {
                        var r = rows[i];
                        Array.Resize(ref r, header);
                        rows[i] = r;
                    }
            m_cols = header;
            if ((m_flags & ECsvParseFlags.ColCountByHeaderRow) == 0)
                foreach (var r in rows) m_cols = Math.Max(m_cols, r.Length);

            string[] names = rows.Count > 0 ? rows[0] : new string[0];
            CardConverter.AutodetectHeaders(names, m_lid, out m_codes, out string lid, out bool custom);
            m_hasHeaderRow = Array.Exists(m_codes, c => c != 0) || LooksLikeHeaderRow(names);
        }

        static bool LooksLikeHeaderRow(string[] names)
        {
            if (names.Length == 0) return false;
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var s in names)
            {
                if (string.IsNullOrEmpty(s) || !seen.Add(s) || s.IndexOf('@') >= 0) return false;
                bool digits = true;
                foreach (char c in s) if (!char.IsDigit(c) && c != '+' && c != '-' && c != ' ' && c != '(' && c != ')' && c != '.') digits = false;
                if (digits) return false;
            }
            return true;
        }

        public int RowCount { get { return m_rows.Count; } }
        public int ColCount { get { return m_cols; } }

        /// <summary>Cells of a row (string[]); a row may be shorter than <see cref="ColCount"/>.</summary>
        public object get_row(int i) { return (string[])m_rows[i].Clone(); }

        /// <summary>The rows, indexable: <c>(string[])cells.row[i]</c>.</summary>
        public IReadOnlyList<string[]> row { get { return m_rows; } }

        /// <summary>Cell text, empty beyond the end of its row.</summary>
        public string get_Cell(int row, int col)
        {
            var r = m_rows[row];
            return col < r.Length ? r[col] : string.Empty;
        }

        /// <summary>Header code of a column of row 0, 0 when unknown.</summary>
        public int get_HeaderCode(int col) { return col < m_codes.Length ? m_codes[col] : 0; }

        /// <summary>True when row 0 holds column names rather than data.</summary>
        public bool HasHeaderRow { get { return m_hasHeaderRow; } }

        /// <summary>Reparses the same rows as a plain file (see <see cref="EPlainCsvFlags"/>).</summary>
        public void PlainCsvEx(EPlainCsvFlags flags)
        {
            if (flags == EPlainCsvFlags.None) return;
            SetRows(m_plainRows(flags));
        }
    }
}
