using System.Collections.Generic;

namespace CardConverter4Team
{
    /// <summary>One header of a dialect's table.</summary>
    public class CsvHeader
    {
        readonly string[] m_knownTypes;

        internal CsvHeader(int code, string name, string nameAlt, string[] knownTypes)
        {
            Code = code;
            Name = name;
            NameAlt = nameAlt;
            m_knownTypes = knownTypes;
        }

        /// <summary>Header code (simple, or grouped with index 0).</summary>
        public int Code { get; }
        public string Name { get; }
        /// <summary>Other spelling of the same column, null when there is none.</summary>
        public string NameAlt { get; }
        public bool IsGroupped { get { return CsvHeaderTables.IsGrouped(Code); } }
        /// <summary>Type labels of a grouped header (string[]), null for a simple one.</summary>
        public object GroupKnownTypes { get { return m_knownTypes == null ? null : (string[])m_knownTypes.Clone(); } }
    }

    /// <summary>Header table of a dialect.</summary>
    public class CsvHeaders
    {
        readonly IList<CsvHeader> m_lst;

        internal CsvHeaders(IList<CsvHeader> lst) { m_lst = lst; }

        public int Count { get { return m_lst.Count; } }
        public CsvHeader this[int i] { get { return m_lst[i]; } }
    }

    /// <summary>Desktop Outlook headers in one language.</summary>
    public class CsvOutlookLocale
    {
        readonly CsvHeader[] m_headers;

        internal CsvOutlookLocale(CsvHeader[] headers) { m_headers = headers; }

        public int HeaderCount { get { return m_headers.Length; } }
        public string HeaderName(int i) { return m_headers[i].Name; }
        /// <summary>Code of header <paramref name="i"/>; <paramref name="index"/> is the group index for grouped codes.</summary>
        public int HeaderCode(int i, int index)
        {
            int code = m_headers[i].Code;
            return CsvHeaderTables.IsGrouped(code) ? CsvHeaderTables.BuildCode(CsvHeaderTables.GroupOf(code), CsvHeaderTables.PropOf(code), index) : code;
        }
    }
}
