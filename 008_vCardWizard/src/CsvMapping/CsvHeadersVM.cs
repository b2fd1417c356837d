using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using CardConverter4Team;

namespace vCardWizard.CsvMapping
{
    /// <summary>Collection view model for list of CSV headers</summary>
    class CsvHeadersVM : ObservableCollection<CsvHeaderVM>
    {
        private const string MODULENAME = "CsvHeadersVM";

        /// <summary>CsvHeaders object is backing for this view model</summary>
        public CsvHeaders items { get; private set; }

        /// <summary>Constructor</summary>
        public CsvHeadersVM()
        {
            items = new CsvHeaders();
        }

        /// <summary>Constructor</summary>
        /// <param name="csvHeaders">initial headers</param>
        /// <param name="bDst">output attached CSV type</param>
        /// <param name="csvType">type of output CSV</param>
        public CsvHeadersVM(CsvHeaders csvHeaders, bool bDst, ECsvType csvType)
        {
            // resolve ambiguous
            string sAppendToNotesDesc = null;
            Dictionary<string, List<int>> dict = new Dictionary<string, List<int>>(StringComparer.OrdinalIgnoreCase);
            // pairs to resolve ambiguous
            List<List<int>> lstab = new List<List<int>>();

            // special: append to Notes
            if (bDst && (csvHeaders.NotesHeader != null))
            {   // note in the name
                sAppendToNotesDesc = Globals.Lang.GetFormText("CsvMapping2Wnd", "LID_HEADER_APPEND_TO_NOTES", csvHeaders.NotesHeader.Name);
                dict.Add(sAppendToNotesDesc, new List<int> { ~csvHeaders.NotesHeaderIndex });
            }

            // usual flow
            for (int i = 0; i < csvHeaders.Count; i++)
            {   // process single header
                CsvHeader ch = csvHeaders[i];
                List<int> lstnames = null;
                if (ch.IsHidden)
                {   // verify that source headers are never hidden
                    Globals.Log.Assert(ch.GroupPropCode == default(ECsvHeaderGroupProp),
                        MODULENAME + ".CsvHeadersVM", "144");
                }
                else if (!dict.TryGetValue(ch.Name, out lstnames))
                {   // add simple unique name
                    dict.Add(ch.Name, new List<int> { i });
                }
                else
                {   // handle ambiguous names
                    lstnames.Add(i);
                    if (lstnames.Count == 2) lstab.Add(lstnames);
                }
            }
            // resolve ambiguous
            if (lstab.Count > 0)
            {
                for (int i = 0; i < lstab.Count; i++)
                {
                    List<int> l = lstab[i];
                    bool dNote = (l[0] < 0);
                    int j = dNote ? (~l[0]) : l[0];
                    CsvHeader b = csvHeaders[j];
                    string bn = dNote ? sAppendToNotesDesc : b.Name;
                    if ((l[0] >= 0) && (l.Count == 2) &&
                        (b.Code == CsvTools.CSV_TITLE) &&
                        (csvHeaders[l[1]].Code == CsvTools.CSV_JOB_TITLE))
                    {   // special algorithm
                        AddUnique(dict, Globals.Lang.GetFormText("CsvMapping2Wnd", "LID_HEADER_TITLE_FR", bn), l[0]);
                        AddUnique(dict, Globals.Lang.GetFormText("CsvMapping2Wnd", "LID_HEADER_JOB_TITLE_FR", bn), l[1]);
                        l.Clear();
                    }
                    else
                    {   // general algorithm
                        for (int j1 = 1; j1 < l.Count; j1++) AddUnique(dict, bn, l[j1]);
                        l.RemoveRange(1, l.Count - 1);
                    }
                }
                lstab.Clear();
            }

            // build DisplayName indexes
            items = csvHeaders;
            // build with attached UIMode (groupped headers)
            foreach (KeyValuePair<string, List<int>> kvp in dict)
                if (kvp.Value.Count > 0)
                {
                    // calculate mode
                    bool bIsMode = kvp.Value[0] < 0;
                    int i = bIsMode ? (~kvp.Value[0]) : kvp.Value[0];
                    EMappingMode eMM = bIsMode ? EMappingMode.Append_NameValue_byCrLf : EMappingMode.Set;
                    // add
                    CsvHeader ch = csvHeaders[i];
                    Add(new CsvHeaderVM(ch, i, kvp.Key, eMM));
                }

            // sort by ColumnIndex
            QSortCollection(this, CsvHeaderVM.CmpByColumnIndex);
            // sort for DST
            if (bDst) QSortCollection(this, CsvHeaderVM.CmpByName);
        }

        private static void AddUnique(Dictionary<string, List<int>> map, string sHeaderBasename, int nHeaderIndex)
        {
            List<int> lv = null;
            string s = sHeaderBasename;
            if (map.TryGetValue(sHeaderBasename, out lv))
                for (int i = 2; ; i++)
                {   // search unique postfix
                    s = Globals.Lang.GetFormText("CsvMapping2Wnd", "LID_HEADER_UNIQUE", sHeaderBasename, i);
                    if (!map.TryGetValue(s, out lv)) break;
                }
            map[s] = new List<int> { nHeaderIndex };
        }

        /// <summary>Find index of header by display name</summary>
        /// <param name="displayName">Name given to header for displaying</param>
        /// <returns>0-based index of the found header or -1</returns>
        public int FindIndex_byDisplayName(string displayName)
        {
            for (int i = 0; i < Count; i++)
            {
                CsvHeaderVM v = this[i];
                if (0 == string.Compare((displayName ?? string.Empty), (v.DisplayName ?? string.Empty), true)) return i;
            }
            return -1;
        }
        /// <summary>Find index of header by corresponding CSV column index</summary>
        /// <param name="nColumnIndex">0-based CSV column index</param>
        /// <param name="bMappingModeSet">Flag mapping mode SET or APPEND, on/off this filter</param>
        /// <returns>0-based index of the found header or -1</returns>
        public int FindIndex2(int nColumnIndex, bool bMappingModeSet = true) { return FindIndex2Ex(nColumnIndex, bMappingModeSet); }

        /// <summary>Find index of header by corresponding CSV column index</summary>
        /// <param name="nColumnIndex">0-based CSV column index</param>
        /// <param name="pbMappingModeSet">Flag mapping mode SET or APPEND, on/off this filter, null - autodetect</param>
        /// <returns>0-based index of the found header or -1</returns>
        public int FindIndex2Ex(int nColumnIndex, bool? pbMappingModeSet = null)
        {
            for (int i = 0; i < Count; i++)
            {
                CsvHeaderVM v = this[i];
                if (v.ColumnIndex == nColumnIndex)
                {
                    if (pbMappingModeSet != null)
                        if ((pbMappingModeSet.Value ? 1 : 0) != ((v.MappingMode == EMappingMode.Set) ? 1 : 0)) continue;
                    return i;
                }
            }
            return -1;
        }

        /// <summary>Find index of header by header code</summary>
        /// <param name="eHeaderCode">HeaderCode to find</param>
        /// <param name="peMappingMode">EMappingMode to filter, null - dont filter</param>
        /// <param name="pnColumnIndex">destination column index to filter, null - dont filter</param>
        /// <returns>0-based index of the found header or -1</returns>
        public int FindIndex_byCode(int eHeaderCode, EMappingMode? peMappingMode = null, int? pnColumnIndex = null)
        {
            // assert
            if (eHeaderCode == CsvTools.CSV_UNKNOWN)
            {
                Globals.Log.Assert(false, MODULENAME + ".FindIndex_byCode", "eHeaderCode != CsvTools.CSV_UNKNOWN");
                return -1;
            }
            // find
            for (int i = 0; i < Count; i++)
            {
                CsvHeaderVM v = this[i];
                if (v.item.Code == eHeaderCode)
                {   // optional filter by MappingMode2
                    if ((peMappingMode != null) && (v.MappingMode != peMappingMode.Value)) continue;
                    // optional filter by column index
                    if ((pnColumnIndex != null) && (v.ColumnIndex != pnColumnIndex.Value)) continue;
                    return i;
                }
            }
            return -1;
        }

        /// <summary>Generic quick sort routine for CsvHeaderVM objects list</summary>
        /// <param name="col">collection to sort</param>
        /// <param name="fnCmp">Pointer to comparator</param>
        /// <param name="pFirst">=null or leftmost index to sort</param>
        /// <param name="pLast">=null or rightmost index to sortm null - last element</param>
        static void QSortCollection(ObservableCollection<CsvHeaderVM> col, Comparison<CsvHeaderVM> fnCmp, int? pFirst = null, int? pLast = null)
        {
            int iFirst = (pFirst != null) ? pFirst.Value : 0;
            int iLast = (pLast != null) ? pLast.Value : (col.Count - 1);
            if (iFirst >= iLast) return;
            int i = iFirst;
            int j = iLast;
            CsvHeaderVM v = col[(iFirst + iLast) / 2];
            do
            {   // sort
                while (fnCmp(col[i], v) < 0) i++;
                while (fnCmp(col[j], v) > 0) j--;
                if (i <= j)
                {
                    if (i < j)
                    {   // move existing
                        col.Move(i, j);
                        if (j - 1 > i) col.Move(j - 1, i);
                    }
                    i++; j--;
                }
            } while (i <= j);
            if (iFirst < j) QSortCollection(col, fnCmp, iFirst, j);
            if (i < iLast) QSortCollection(col, fnCmp, i, iLast);
        }
    }
}
