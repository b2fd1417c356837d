/*
 * The output of the CSV mapping wizard. A mapping is held as a user profile (CsvProfileUser): the
 * source headers, the destination headers and one pair per mapped source column. The first mapping
 * offered pairs the columns of equal header codes; the rows written hold the destination headers,
 * a grouped one (Google's "E-mail 1 - Value") once per instance the pairs use, then one row per
 * source row. The file is CSV in the chosen separator and code page, or a sheet for .xls/.xlsx.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CardConverter4Team;

namespace vCardWizard.CsvMapping
{
    internal static class CsvMappingWriter
    {
        private const string MODULENAME = "CsvMappingWriter";

        /// <summary> A mapping of the loaded source to the chosen destination headers, with no pairs yet. </summary>
        public static CsvProfileUser NewMapping(CsvMappingData data)
        {
            CsvProfileUser map = new CsvProfileUser();
            map.SetSrc(data.SrcType, data.SrcHeaders.items, data.SrcOutlookLID);
            map.SetDst(data.DstType, data.DstHeaders.items, data.DstOutlookLID);
            map.DstCodepage = data.DstCodepage;
            return map;
        }

        /// <summary>
        /// The mapping the wizard offers: a user profile's own pairs; else each source column to the
        /// destination header of its code (an unknown one to the header of its name; Outlook's e-mail
        /// and mobile phone to the value columns of grouped e-mail and phone headers), and with no
        /// destination headers (a new layout) each column under its own name.
        /// </summary>
        public static CsvProfileUser DefaultMapping(CsvMappingData data)
        {
            CsvProfileUser user = data.Profile as CsvProfileUser;
            if (user != null)
                return user;

            CsvProfileUser map = NewMapping(data);
            CsvHeaders src = map.SrcHeaders, dst = map.DstHeaders;
            for (int i = 0; i < src.Count; i++)
            {
                if (dst.Count == 0)
                {
                    if (!string.IsNullOrEmpty(src[i].InnerName))
                        map.AddPair(i, src[i].InnerName);
                    continue;
                }
                int iDst = src[i].Code != CsvTools.CSV_UNKNOWN ? dst.FindHeaderIndex(src[i].Code) : FindByName(dst, src[i].InnerName);
                if (iDst < 0 && (src[i].Code == CsvTools.CSV_EMAIL || src[i].Code == CsvTools.CSV_MOBILE_PHONE))
                    iDst = dst.FindHeaderIndex(CsvTools.BuildHeaderCode(src[i].Code == CsvTools.CSV_EMAIL ? ECsvHeaderGroup.Email : ECsvHeaderGroup.Phone, ECsvHeaderGroupProp.Value));
                if (iDst >= 0)
                    map.AddPair(i, iDst, src[i].Code == CsvTools.CSV_MOBILE_PHONE ? "Mobile" : null);
            }
            return map;
        }

        private static int FindByName(CsvHeaders headers, string sName)
        {
            for (int i = 0; !string.IsNullOrEmpty(sName) && i < headers.Count; i++)
                if (headers[i].Code == CsvTools.CSV_UNKNOWN && string.Compare(headers[i].InnerName, sName, true) == 0)
                    return i;
            return -1;
        }

        /// <summary> The header row and the source's rows (at most cMaxRows of them; all when below 0) as the mapping lays them out. </summary>
        public static List<string[]> BuildRows(CsvCells src, CsvProfileUser map, int cMaxRows)
        {
            CsvHeaders dst = map.DstHeaders;
            // the instance of each pair in its group: given, else counted by the pairs of that header before it
            int[] arInstance = new int[map.Pairs.Count];
            Dictionary<ECsvHeaderGroup, int> mapInstances = new Dictionary<ECsvHeaderGroup, int>();
            Dictionary<int, int> mapUsed = new Dictionary<int, int>();
            for (int i = 0; i < map.Pairs.Count; i++)
            {
                CsvProfileUser.Pair p = map.Pairs[i];
                CsvHeader h = p.dstHeader;
                if (h == null || !h.IsGrouped || p.eMode != EMappingMode.Set)
                    continue;
                int n;
                mapUsed.TryGetValue(p.dstHeaderIndex, out n);
                mapUsed[p.dstHeaderIndex] = ++n;
                arInstance[i] = p.dstHeaderTypeIndex > 0 ? p.dstHeaderTypeIndex : n;
                int nMax;
                if (!mapInstances.TryGetValue(h.GroupCode, out nMax) || nMax < arInstance[i])
                    mapInstances[h.GroupCode] = arInstance[i];
            }

            // the columns: the destination headers, a group's headers once per instance, then the new ones
            List<string> lstNames = new List<string>();
            Dictionary<int, int> mapColumn = new Dictionary<int, int>();        // simple header's index -> column
            Dictionary<int, int> mapGroupColumn = new Dictionary<int, int>();   // grouped header's code with its instance -> column
            Dictionary<string, int> mapNewColumn = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            HashSet<ECsvHeaderGroup> setGroupsDone = new HashSet<ECsvHeaderGroup>();
            for (int i = 0; i < dst.Count; i++)
            {
                CsvHeader h = dst[i];
                if (!h.IsGrouped)
                {
                    mapColumn[i] = lstNames.Count;
                    lstNames.Add(h.InnerName);
                    continue;
                }
                if (h.IsHidden || !setGroupsDone.Add(h.GroupCode))
                    continue;
                int cInstances;
                if (!mapInstances.TryGetValue(h.GroupCode, out cInstances))
                    cInstances = 1;
                for (int n = 1; n <= cInstances; n++)
                    for (int j = i; j < dst.Count; j++)
                        if (dst[j].IsGrouped && !dst[j].IsHidden && dst[j].GroupCode == h.GroupCode)
                        {
                            mapGroupColumn[CsvTools.SetGroupIndex(dst[j].Code, n)] = lstNames.Count;
                            lstNames.Add(CsvTools.BuildHeaderName(dst[j].GroupCode, dst[j].GroupPropCode, n - 1));
                        }
            }
            foreach (CsvProfileUser.Pair p in map.Pairs)
                if (p.dstHeaderIndex < 0 && !string.IsNullOrEmpty(p.dstHeaderName) && !mapNewColumn.ContainsKey(p.dstHeaderName))
                {
                    mapNewColumn[p.dstHeaderName] = lstNames.Count;
                    lstNames.Add(p.dstHeaderName);
                }

            List<string[]> lstRows = new List<string[]>();
            lstRows.Add(lstNames.ToArray());
            for (int iRow = 1; iRow < src.Rows && (cMaxRows < 0 || iRow <= cMaxRows); iRow++)
            {
                string[] arOut = new string[lstNames.Count];
                for (int i = 0; i < map.Pairs.Count; i++)
                {
                    CsvProfileUser.Pair p = map.Pairs[i];
                    string sValue = src.Cell(iRow, p.srcHeaderIndex);
                    if (string.IsNullOrEmpty(sValue))
                        continue;
                    CsvHeader h = p.dstHeader;
                    int iCol;
                    if (h == null)
                        iCol = mapNewColumn[p.dstHeaderName];
                    else if (!h.IsGrouped)
                        iCol = mapColumn[p.dstHeaderIndex];
                    else if (p.eMode == EMappingMode.Set)
                    {
                        iCol = mapGroupColumn[CsvTools.SetGroupIndex(h.Code, arInstance[i])];
                        int iTypeCol;
                        int nTypeCode = CsvTools.SetGroupIndex(CsvTools.BuildHeaderCode(h.GroupCode, ECsvHeaderGroupProp.Type), arInstance[i]);
                        if (!string.IsNullOrEmpty(p.dstHeaderType) && mapGroupColumn.TryGetValue(nTypeCode, out iTypeCol) && string.IsNullOrEmpty(arOut[iTypeCol]))
                            arOut[iTypeCol] = p.dstHeaderType;
                    }
                    else
                        continue;

                    if (p.eMode == EMappingMode.Append_NameValue_byCrLf)
                        arOut[iCol] = (string.IsNullOrEmpty(arOut[iCol]) ? string.Empty : arOut[iCol] + "\r\n") + p.srcHeader.Name + ": " + sValue;
                    else
                        arOut[iCol] = sValue;
                }
                lstRows.Add(arOut);
            }
            return lstRows;
        }

        /// <summary> Writes the rows as CSV with the separator in the code page, or as a sheet when the file is an Excel workbook. </summary>
        public static void WriteFile(string sFilename, List<string[]> lstRows, string sSeparator, int nCodepage)
        {
            if (Globals.IsXlsSupported(sFilename, false))
            {
                bool bXls = string.Compare(Path.GetExtension(sFilename), ".xls", true) == 0;
                Globals.SaveXlsRows(sFilename, Path.GetFileNameWithoutExtension(sFilename), lstRows, bXls ? Services.EXlsDstExt.xls : Services.EXlsDstExt.xlsx);
                return;
            }
            StringBuilder sb = new StringBuilder();
            foreach (string[] arRow in lstRows)
                sb.Append(CsvTools.Cells2Row(arRow, ECsvTextQualifer.DoubleQuotes, sSeparator, false)).Append("\r\n");
            using (StreamWriter sw = new StreamWriter(sFilename, false, CsvTools.Codepage2Encoding(nCodepage)))
                sw.Write(sb.ToString());
            Globals.Log.Info2(MODULENAME + ".WriteFile", string.Format("{0} rows to {1}", lstRows.Count - 1, sFilename));
        }
    }
}
