using System;
using System.Collections.Generic;

using CardConverter4Team;

namespace vCardWizard.CsvMapping
{
    /// <summary>CSV headers list class</summary>
    class CsvHeaders
    {
        private const string MODULENAME = "CsvHeaders";

        protected List<CsvHeader> m_lst;

        #region Public methods
        /// <summary>Constructor</summary>
        public CsvHeaders()
        {
            m_lst = new List<CsvHeader>();
            Clear();
        }

        /// <summary>Get count of headers</summary>
        public int Count { get { return m_lst.Count; } }

        /// <summary>Get header at the given index</summary>
        public CsvHeader this[int index] { get { return m_lst[index]; } }

        /// <summary>Get 'Notes' header (=null if not found)</summary>
        public CsvHeader NotesHeader { get { return (NotesHeaderIndex < 0) ? null : m_lst[NotesHeaderIndex]; } }

        /// <summary>Get 0-based index of the 'Notes' header (=-1 if not found)</summary>
        public int NotesHeaderIndex { get { if (m_piNotesHeader == null) m_piNotesHeader = FindHeaderIndex(CsvTools.CSV_NOTES); return m_piNotesHeader.Value; } }

        /// <summary>Clear list</summary>
        public virtual void Clear()
        {
            m_lst.Clear();
            // clear cache
            m_piNotesHeader = null;
            m_pbHasPlainedOrganizationWithType = null;
        }

        /// <summary>
        /// Find header by code, return header's 0-based index
        /// </summary>
        /// <param name="nCode">header code</param>
        /// <returns>0-based index of the found header or -1 if no header found</returns>
        public int FindHeaderIndex(int nCode)
        {
            // grouped code is modified for primary header (index=0)
            if (CsvTools.IsGroupedHeader(nCode) && (CsvTools.GetGroupIndex(nCode) != 0))
                nCode = CsvTools.SetGroupIndex(nCode, 0);

            // find
            for (int i = 0; i < m_lst.Count; i++)
                if (m_lst[i].Code == nCode) return i;
            return -1;
        }

        /// <summary>
        /// Find header by code, return header
        /// </summary>
        /// <param name="nCode">header code</param>
        /// <returns>header or null</returns>
        public CsvHeader FindHeader(int nCode)
        {
            int i = FindHeaderIndex(nCode);
            return (i < 0) ? null : m_lst[i];
        }

        /// <summary>
        /// Load predefined headers of the given type
        /// </summary>
        /// <param name="eType">ECsvType value, different to CET_UNKNOWN</param>
        /// <param name="sOutlookLID">Optional string LID, only for CET_MS_OUTLOOK_PEOPLE_LOCALIZED, only Outlook LID-s</param>
        /// <returns>true on success</returns>
        public virtual bool LoadPredefined(ECsvType eType, string sOutlookLID = null)
        {
            CardConverter4Team.CsvHeaders cvUnk = null;
            CardConverter4Team.CsvHeader cvhe = null;
            CsvOutlookLocale co = null;

            // check incoming params
            if (eType == ECsvType.CET_UNKNOWN) throw new ArgumentException();

            // clear
            Clear();

            try
            {
                // load
                if ((eType == ECsvType.CET_MS_OUTLOOK_PEOPLE_LOCALIZED) && !string.IsNullOrEmpty(sOutlookLID))
                {   // special handling for Outlook LID
                    co = Globals.CardConverter.get_CsvOutlookLocalesItem(sOutlookLID);
                    for (int i = 0, n = co.HeaderCount; i < n; i++) m_lst.Add(new CsvHeader(co.HeaderCode(i, 0), co.HeaderName(i), null));
                }
                else
                {   // default handling
                    cvUnk = Globals.CardConverter.GetCsvHeaders2(eType);
                    for (int i = 0, n = cvUnk.Count; i < n; i++)
                    {
                        CsvHeader cv_new = null;
                        cvhe = cvUnk[i];
                        if (!cvhe.IsGroupped)
                        {   // simple header
                            cv_new = new CsvHeader(cvhe.Code, cvhe.Name);
                        }
                        else
                        {   // grouped header
                            Globals.Log.Assert((eType == ECsvType.CET_MS_OUTLOOK2010PLUS), MODULENAME + ".LoadPredefined", "155");
                            cv_new = new CsvHeader(cvhe.Code, cvhe.Name, (string[])cvhe.GroupKnownTypes);
                            // check for invalid group name or prop name
                            if (string.IsNullOrEmpty(cv_new.GroupName) || string.IsNullOrEmpty(cv_new.GroupPropName))
                            {
                                Globals.Log.Assert(false, MODULENAME + ".LoadPredefined", "186");
                                cv_new = null;
                            }
                        }

                        // add
                        if (cv_new != null) m_lst.Add(cv_new);
                        Globals.ReleaseComObject(cvhe); cvhe = null;
                    }
                }

                // success if there's 1+ headers
                return (m_lst.Count > 0);
            }
            catch (Exception e)
            {   // error
                Globals.Log.Error(MODULENAME + ".LoadPredefined", e);
                Clear();
                return false;
            }
            finally
            {   // release
                Globals.ReleaseComObject(cvhe); Globals.ReleaseComObject(cvUnk); Globals.ReleaseComObject(co);
            }
        }

        /// <summary>Autodetect headers from request row, clear before read</summary>
        /// <param name="sFilename">UTF-8 csv file name</param>
        /// <param name="hr">HRESULT value, out</param>
        /// <param name="iRow">row with headers</param>
        /// <param name="fiOut">optional detailed load info, only for CSV load</param>
        /// <returns>true on success</returns>
        public bool LoadFromCsv(string sFilename, out int hr, int iRow = 0, CsvFileInfo fiOut = null)
        {
            CardConverter4Team.CsvCells cells = null;
            hr = -1;

            // check out param
            if (fiOut == null) fiOut = new CsvFileInfo();
            else fiOut.Clear();

            // clear
            Clear();

            try
            {   // load csv
                cells = CsvTools.LoadCsvCells(sFilename, out hr, fiOut, iRow + 1, (iRow == 0));
                if ((cells == null) || (cells.RowCount <= 0) || (cells.ColCount <= 0)) return false;
                hr = 0;

                // process
                if (cells.RowCount <= iRow) return false;
                return LoadFromCsvCells(cells, iRow, iRow > 0, fiOut);
            }
            catch (Exception e)
            {   // error
                int? n = Globals.GetExceptionHResult(e); hr = ((n == null) || (n.Value >= 0)) ? -1 : n.Value;
                Globals.Log.Error(MODULENAME + ".LoadFromCsv", e);
                Clear();
                return false;
            }
            finally
            {
                Globals.ReleaseComObject(cells);
            }
        }

        /// <summary>Load from CsvCells object, clear before</summary>
        /// <param name="cells">CsvCells object</param>
        /// <param name="iRow">row with headers, ignored for bForceAutodetect==false</param>
        /// <param name="bForceAutodetect">flag set - do not load headers codes, detect codes from names</param>
        /// <param name="fiOut">optional detailed load info</param>
        /// <returns>true on success</returns>
        public virtual bool LoadFromCsvCells(CardConverter4Team.CsvCells cells, int iRow = 0, bool bForceAutodetect = false, CsvFileInfo fiOut = null)
        {
            // clear
            Clear();

            try
            {
                string[] arr_names = null;
                int cCols = 0;
                int[] arr_codes = null;

                if (cells.RowCount <= iRow) return false;

                // get headers names
                arr_names = (string[])cells.get_row(iRow);
                cCols = (arr_names == null) ? 0 : arr_names.Length;

                // build array of codes
                arr_codes = null;
                if (cCols <= 0) return false;
                if ((iRow == 0) && !bForceAutodetect)
                {   // headers' codes are known, get
                    arr_codes = new int[cCols];
                    for (int i = 0; i < cCols; i++) arr_codes[i] = cells.get_HeaderCode(i);
                }
                else
                {   // need to detect headers' codes from names
                    Array arr = null;
                    ECsvType eType = ECsvType.CET_UNKNOWN;
                    string sLID = null;
                    bool bCustomHeaders = false;
                    eType = Globals.CardConverter.AutodetectCsvHeaders(arr_names, out arr, out sLID, out bCustomHeaders);
                    arr_codes = (int[])arr;
                    // set detailed info
                    if (fiOut != null)
                    {
                        fiOut.CsvType = eType;
                        fiOut.HasCustomHeaders = bCustomHeaders;
                        fiOut.OutlookLID = sLID;
                    }
                }

                // build list
                for (int i = 0; i < cCols; i++)
                    m_lst.Add(new CsvHeader(arr_codes[i], arr_names[i]));

                return (m_lst.Count > 0);
            }
            catch (Exception e)
            {   // error
                Globals.Log.Error(MODULENAME + ".LoadFromCsvCells", e);
                Clear();
                return false;
            }
        }

        /// <summary>
        /// Load headers from string of csv headers
        /// </summary>
        /// <param name="sHeaders">non-empty string of csv headers</param>
        /// <param name="bDstHeaders">flag, set - DST headers, clear - SRC headers</param>
        /// <param name="fiOut">optional detailed load info</param>
        /// <returns>true on success</returns>
        public bool LoadFromString(string sHeaders, bool bDstHeaders, CsvFileInfo fiOut = null)
        {
            List<string> lst = null;
            Clear();
            if (string.IsNullOrEmpty(sHeaders)) return false;
            // parse string into list
            CsvContent cc = null;
            CardConverter4Team.CsvCells cels = null;
            System.Text.Encoding enc = System.Text.UTF8Encoding.UTF8;
            try
            {
                cc = Globals.CardConverter.LoadCsvContentFromMemory(enc.GetBytes(sHeaders), enc.CodePage);
                cels = cc.Parse(1);
                lst = new List<string>();
                for (int i = 0, n = cels.ColCount; i < n; i++) lst.Add(cels.get_Cell(0, i));
                if (lst.Count == 0) throw new ArgumentException();
            }
            catch (Exception e)
            {
                Globals.Log.Error(MODULENAME + ".LoadFromString", e);
                return false;
            }
            finally
            {
                Globals.ReleaseComObject(cc); cc = null;
                Globals.ReleaseComObject(cels); cels = null;
            }
            return LoadFromList(lst, bDstHeaders, fiOut);
        }

        /// <summary>Load headers from list of headers' names</summary>
        /// <param name="lstNames">list of read header strings</param>
        /// <param name="bDstHeaders">flag, set - DST headers, clear - SRC headers</param>
        /// <param name="fiOut">optional detailed load info</param>
        /// <returns>true on success</returns>
        public bool LoadFromList(List<string> lstNames, bool bDstHeaders, CsvFileInfo fiOut = null)
        {
            // clear current
            Clear();
            if ((lstNames == null) || (lstNames.Count == 0)) return false;

            try
            {
                int[] arr_codes = null;
                // detect headers from string list
                Array arr = null;
                ECsvType eType = ECsvType.CET_UNKNOWN;
                string sLID = null;
                bool bCustomHeaders = false;
                eType = Globals.CardConverter.AutodetectCsvHeaders(lstNames.ToArray(), out arr, out sLID, out bCustomHeaders);
                arr_codes = (int[])arr;
                // set detailed info
                if (fiOut != null)
                {
                    fiOut.CsvType = eType;
                    fiOut.HasCustomHeaders = bCustomHeaders;
                    fiOut.OutlookLID = sLID;
                }
                for (int i = 0; i < lstNames.Count; i++)
                {
                    string s = lstNames[i];
                    int e = arr_codes[i];
                    string[] kt = null;
                    // set group index 0 for grouped headers in DST
                    if (bDstHeaders && CsvTools.IsGroupedHeader(e))
                    {   // grouped header, for DST only
                        e = CsvTools.SetGroupIndex(e, 0);
                        s = CsvTools.BuildHeaderInnerName(e);
                        kt = Globals.CardConverter.GetCsvHeaderKnownTypes(e) as string[];
                    }
                    m_lst.Add(new CsvHeader(e, s, kt));
                }
                return (m_lst.Count > 0);
            }
            catch (Exception e)
            {
                Globals.Log.Error(MODULENAME + ".LoadFromList", e);
                Clear();
                return false;
            }
        }

        /// <summary>Serialize self to csv raw row with names separated by csv separator</summary>
        /// <param name="chSeparator">surogate separator, \0 for general csv separator</param>
        /// <returns>csv row as string</returns>
        public virtual string ToCsvRow(char chSeparator = '\0')
        {
            string s = string.Empty;
            string sSeparator = ((chSeparator != '\0') ? chSeparator : CsvTools.SystemSeparator).ToString();
            for (int i = 0; i < m_lst.Count; i++)
            {
                CsvHeader ch = m_lst[i];
                s += string.Format("{0}{1}", ((i == 0) ? string.Empty : sSeparator), CsvTools.EscapeString((ch.Name ?? string.Empty), ECsvTextQualifer.DoubleQuotes, sSeparator, false));
            }
            return s;
        }

        /// <summary>Convert headers to array of string</summary>
        /// <returns>null if no headers or unconvertable, else string array</returns>
        public string[] ToStringArray()
        {
            string[] arr = null;
            int c = m_lst.Count;
            if (c == 0) return null;
            arr = new string[c];
            for (int i = 0; i < c; i++) arr[i] = m_lst[i].Name;
            return arr;
        }
        #endregion Public methods

        /// <summary>Check if _Organization with valid 'Type' plain header is present in the list (cached)</summary>
        public bool HasPlainedOrganizationWithType
        {
            get
            {
                if (m_pbHasPlainedOrganizationWithType == null)
                {   // examine
                    bool b = false;
                    try
                    {   // x-reference
                        string spref = CsvTools.GroupCode2Name(ECsvHeaderGroup.CHG_ORGANIZATION);
                        foreach (CsvHeader h in m_lst)
                        {
                            CardConverter4Team.ECsvHeaderGroup e; CardConverter4Team.ECsvHeaderGroupProp p; string t; int i;
                            string s = h.Name ?? string.Empty;
                            if (s.StartsWith(spref, StringComparison.OrdinalIgnoreCase) && Globals.CardConverter.ParseGooglePlainName(s, out e, out p, out t, out i) && (e == ECsvHeaderGroup.CHG_ORGANIZATION) && !string.IsNullOrEmpty(t))
                            { b = true; break; }
                        }
                    }
                    catch (Exception e)
                    {   // error
                        Globals.Log.Error(MODULENAME + ".HasPlainedOrganizationWithType", e);
                    }
                    m_pbHasPlainedOrganizationWithType = b;
                }
                return (bool)m_pbHasPlainedOrganizationWithType;
            }
        }
        private bool? m_pbHasPlainedOrganizationWithType = null;

        protected int? m_piNotesHeader = null;
    }
}
