using System;
using System.Collections.Generic;

namespace CardConverter4Team
{
    public partial interface ICardConverter
    {
        ECsvType AutodetectCsv3(string path, out bool notCsv, out object separator, out string error, out int codepage, out string outlookLID, out bool customHeaders);
        CsvContent LoadCsvContent(string path, int codepage);
        CsvContent LoadCsvContentFromMemory(byte[] data, int codepage);
        ECsvType AutodetectCsvHeaders(string[] names, out Array codes, out string outlookLID, out bool customHeaders);
        CsvHeaders GetCsvHeaders2(ECsvType type);
        CsvHeaders GetCsvHeaders2(ECsvHeaders headers);
        CsvOutlookLocale get_CsvOutlookLocalesItem(string lid);
        object GetCsvHeaderKnownTypes(int code);
        bool ParseGooglePlainName(string name, out ECsvHeaderGroup group, out ECsvHeaderGroupProp prop, out string type, out int index);
    }

    public partial class CardConverter
    {
        /// <summary>
        /// Detects the dialect, separator, encoding and Outlook language of a CSV file.
        /// </summary>
        /// <param name="path">file to examine</param>
        /// <param name="notCsv">set when the file is empty, binary or has no separated header row</param>
        /// <param name="separator">separator flags as a boxed int: comma 1, semicolon 2, tab 4</param>
        /// <param name="error">why the file is not CSV, else null</param>
        /// <param name="codepage">code page of the text; 0 when it is plain ASCII</param>
        /// <param name="outlookLID">LID of localised Outlook headers, else null</param>
        /// <param name="customHeaders">set when a header is not in the detected dialect's table</param>
        /// <returns>the dialect, <see cref="ECsvType.Unknown"/> when the headers match none</returns>
        public ECsvType AutodetectCsv3(string path, out bool notCsv, out object separator, out string error, out int codepage, out string outlookLID, out bool customHeaders)
        {
            notCsv = true; separator = CsvText.SEP_COMMA; error = null; codepage = 0; outlookLID = null; customHeaders = false;

            byte[] data = CsvText.ReadFile(path);
            if (data.Length == 0) { error = "The file is empty."; return ECsvType.Unknown; }
            int cp = CsvText.DetectCodepage(data);
            if (cp == -2) { error = "The file holds binary data."; return ECsvType.Unknown; }

            string text = CsvText.Decode(data, cp == -1 ? 28591 : cp);
            if (CsvText.LooksBinary(text)) { error = "The file holds binary data."; return ECsvType.Unknown; }
            int sep = CsvText.DetectSeparator(text);
            if (sep == 0) { error = "The first line has no field separator."; return ECsvType.Unknown; }

            string[] names = FirstRow(text, sep);
            ECsvType type = AutodetectHeaders(names, null, out int[] codes, out outlookLID, out customHeaders);
            if (cp == -1)
            {   // 8-bit text: the code page of the Outlook language whose headers it holds, else Western
                cp = CsvText.CP_ANSI_DEFAULT;
                foreach (var (lid, lcp, headers) in CsvHeaderTables.OutlookLocales)
                {
                    string[] lnames = FirstRow(CsvText.Decode(data, lcp), sep);
                    ECsvType ltype = AutodetectHeaders(lnames, lid, out int[] lcodes, out string l, out bool lcustom);
                    if (l != null && Known(lcodes) > Known(codes))
                    {
                        cp = lcp; type = ltype; outlookLID = l; customHeaders = lcustom; codes = lcodes;
                    }
                }
            }
            notCsv = false;
            separator = sep;
            codepage = cp;
            return type;
        }

        /// <summary>Reads a CSV file in <paramref name="codepage"/> (0: UTF-8); a BOM wins.</summary>
        public CsvContent LoadCsvContent(string path, int codepage)
        {
            return LoadCsvContentFromMemory(CsvText.ReadFile(path), codepage);
        }

        /// <summary>CSV text held in memory, in <paramref name="codepage"/> (0: UTF-8); a BOM wins.</summary>
        public CsvContent LoadCsvContentFromMemory(byte[] data, int codepage)
        {
            return new CsvContent(CsvText.Decode(data ?? new byte[0], codepage));
        }

        /// <summary>Recognises a header row: its dialect, a code per name (int[], 0 for unknown names), the Outlook LID.</summary>
        public ECsvType AutodetectCsvHeaders(string[] names, out Array codes, out string outlookLID, out bool customHeaders)
        {
            ECsvType type = AutodetectHeaders(names ?? new string[0], null, out int[] arr, out outlookLID, out customHeaders);
            codes = arr;
            return type;
        }

        /// <summary>The header table of a dialect.</summary>
        public CsvHeaders GetCsvHeaders2(ECsvType type)
        {
            return new CsvHeaders(CsvHeaderTables.Table(type));
        }

        /// <summary>A named header table.</summary>
        public CsvHeaders GetCsvHeaders2(ECsvHeaders headers)
        {
            if (headers == ECsvHeaders.ECsvHeaders_Outlook2010_RU) return new CsvHeaders(CsvHeaderTables.OutlookLocaleTable("RU10", out int cp));
            return new CsvHeaders(CsvHeaderTables.Table(ECsvType.Outlook2010));
        }

        /// <summary>Desktop Outlook headers in the language of <paramref name="lid"/> (English for none).</summary>
        public CsvOutlookLocale get_CsvOutlookLocalesItem(string lid)
        {
            if (string.IsNullOrEmpty(lid)) return new CsvOutlookLocale(CsvHeaderTables.Table(ECsvType.Outlook));
            var t = CsvHeaderTables.OutlookLocaleTable(lid, out int cp);
            if (t == null) throw new ArgumentException("Unknown Outlook language: " + lid, nameof(lid));
            return new CsvOutlookLocale(t);
        }

        /// <summary>Type labels of a grouped header's group (string[]), null for a simple code.</summary>
        public object GetCsvHeaderKnownTypes(int code)
        {
            return CsvHeaderTables.KnownTypes(code);
        }

        /// <summary>
        /// Parses a grouped header name "&lt;Group&gt; &lt;n&gt; - &lt;Prop&gt;" ("Organization 1 - Type").
        /// <paramref name="type"/> is the property text of a "Type" (or "Label") column, else null;
        /// <paramref name="index"/> is zero-based.
        /// </summary>
        public bool ParseGooglePlainName(string name, out ECsvHeaderGroup group, out ECsvHeaderGroupProp prop, out string type, out int index)
        {
            return CsvHeaderTables.ParseGroupedName(name, out group, out prop, out type, out index);
        }

        static string[] FirstRow(string text, int sep)
        {
            foreach (var r in CsvText.Rows(text, CsvText.SeparatorChars(sep, null), '"', true)) return r.ToArray();
            return new string[0];
        }

        static int Known(int[] codes)
        {
            int n = 0;
            foreach (int c in codes) if (c != 0) n++;
            return n;
        }

        /// <summary>
        /// Matches header names against every dialect's table (the language of <paramref name="preferredLID"/>
        /// first) and takes the one that knows most names. Names it does not know get a code from any other
        /// table and make the headers custom.
        /// </summary>
        internal static ECsvType AutodetectHeaders(string[] names, string preferredLID, out int[] codes, out string outlookLID, out bool customHeaders)
        {
            var candidates = new List<(ECsvType Type, string LID, CsvHeader[] Table)>();
            foreach (var (lid, cp, h) in CsvHeaderTables.OutlookLocales)
                if (string.Equals(lid, preferredLID, StringComparison.OrdinalIgnoreCase))
                    candidates.Add((ECsvType.Outlook, lid, CsvHeaderTables.OutlookLocaleTable(lid, out int c)));
            foreach (var t in new[] { ECsvType.Outlook, ECsvType.Google, ECsvType.Outlook365, ECsvType.Nokia, ECsvType.Yahoo })
                candidates.Add((t, null, CsvHeaderTables.Table(t)));
            foreach (var (lid, cp, h) in CsvHeaderTables.OutlookLocales)
                candidates.Add((ECsvType.Outlook, lid, CsvHeaderTables.OutlookLocaleTable(lid, out int c)));

            int best = -1, bestScore = 0;
            int[][] all = new int[candidates.Count][];
            for (int k = 0; k < candidates.Count; k++)
            {
                all[k] = new int[names.Length];
                for (int i = 0; i < names.Length; i++)
                    all[k][i] = CodeOf(candidates[k].Table, candidates[k].Type, names[i]);
                int score = Known(all[k]);
                if (score > bestScore) { best = k; bestScore = score; }
            }

            int nonEmpty = Array.FindAll(names, s => !string.IsNullOrEmpty(s)).Length;
            codes = best < 0 ? new int[names.Length] : all[best];
            customHeaders = false;
            for (int i = 0; i < names.Length; i++)
            {
                if (string.IsNullOrEmpty(names[i]) || codes[i] != 0) continue;
                customHeaders = true;
                for (int k = 0; k < candidates.Count && codes[i] == 0; k++) codes[i] = all[k][i];
            }
            outlookLID = null;
            if (best < 0 || (bestScore < 2 && bestScore < nonEmpty)) return ECsvType.Unknown;
            outlookLID = candidates[best].LID;
            return candidates[best].Type;
        }

        static int CodeOf(CsvHeader[] table, ECsvType type, string name)
        {
            int code = CsvHeaderTables.Lookup(table, name);
            if (code == 0 && type == ECsvType.Google && CsvHeaderTables.ParseGroupedName(name, out var g, out var p, out string t, out int index))
                code = CsvHeaderTables.BuildCode(g, p, index);
            return code;
        }
    }
}
