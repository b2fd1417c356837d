/*
 * Loads a CSV file or one sheet of an Xls workbook into an in-memory table of string rows. Row 0
 * is the header row, which is also loaded into Headers, and later rows are data. LoadCsv and
 * LoadXls each call Clear first, get a CardConverter4Team.CsvCells object from CsvTools or
 * Globals, and hand it to the private Init. Init stores every row and, for each column, records
 * the first data row that holds a non-empty value. CellDisplayValue uses that record to show an
 * example value from another row when the requested cell is empty. On failure both loaders clear
 * all state in their finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.XPath;
using System.IO;
using CardConverter4Team;
using System.Windows;

namespace vCardWizard.CsvMapping
{
    internal class CsvCells
    {
        private const string MODULENAME = "CsvCells";
        
        //
        // FileInfo
        //
        public CsvFileInfo FileInfo { get; private set; }

        //
        // Xls
        //
        public List<XlsSheetInfo> SheetList { get; private set; }
        /// <summary>
        /// Zero when no workbook is loaded, because SheetList stays null after Clear and after a
        /// CSV load.
        /// </summary>
        public int SheetCount
        {
            get
            {
                if (SheetList != null)
                    return SheetList.Count;
                return 0;
            }
        }
        public int SheetIndex { get; private set; }
        /// <summary>
        /// Returns null after a CSV load, where SheetIndex stays -1.
        /// </summary>
        public XlsSheetInfo Sheet
        {
            get
            {
                if (SheetList != null && SheetIndex >= 0 && SheetIndex < SheetList.Count)
                    return SheetList[SheetIndex];
                return null;
            }
        }

        //
        // Cells
        //
        private int m_cColumns;
        /// <summary>
        /// Count of columns with at least one non-empty data cell in rows 1 and later, set at the
        /// end of Init.
        /// </summary>
        private int m_cColumnsFilled;
        /// <summary>
        /// For each column, the index of the first data row with a non-empty value in that column,
        /// or -1 if there is none; null until Init builds it.
        /// </summary>
        private int[] m_arColumnsFilledCellIndex;
        //
        public int Columns
        {
            get
            {
                return m_cColumns;
            }
        }
        public int ColumnsFilled
        {
            get
            {
                return m_cColumnsFilled;
            }
        }
        //
        private List<string[]> m_lstRows = new List<string[]>();
        public int Rows
        {
            get
            {
                if (m_lstRows != null)
                    return m_lstRows.Count;
                return 0;
            }
        }
        //
        public CsvHeaders Headers { get; private set; }

        //
        // Methods
        //
        public CsvCells()
        {
            // Headers is created once here and emptied by Clear, never replaced.
            Headers = new CsvHeaders();
            SheetList = null;
            SheetIndex = -1;
        }
        //
        public string[] Row(int iRow)
        {
            // Index 0 returns the header row. An out-of-range index throws from the list indexer.
            return m_lstRows[iRow];
        }
        /// <summary>
        /// Rows can be shorter than Columns, so a column past the row's length yields null instead
        /// of throwing.
        /// </summary>
        public string Cell(int iRow, int iCol)
        {
            string[] ar = m_lstRows[iRow];
            if(iCol < ar.Length)
                return ar[iCol];
            return null;
        }
        /// <summary>
        /// Resets every member to the state the constructor leaves. Both loaders call it on entry,
        /// and again in finally when loading fails.
        /// </summary>
        public void Clear()
        {
            m_cColumns = 0;
            m_cColumnsFilled = 0;
            m_arColumnsFilledCellIndex = null;
            FileInfo = null;
            SheetList = null;
            SheetIndex = -1;
            Headers.Clear();
            m_lstRows.Clear();
        }
        //
        public bool IsEmpty
        {
            get
            {
                // Both conditions must hold, so a table that has columns is never reported as
                // empty.
                return (this.Rows < 2) && (this.Columns < 1);
            }
        }
        /// <summary>
        /// There are three cases: a non-empty cell is returned as Value; an empty cell in a column
        /// with data elsewhere is formatted as Example; otherwise the localized empty text is
        /// returned as Empty. For instance, if the cell is empty and the column's first filled row
        /// is 3 with "abc", then "abc" and 3 go to the LID_CELL_EXAMPLE_FORMAT text.
        /// </summary>
        public string CellDisplayValue(int iRow, int iCol, out CsvMapping2VM.Item.ESrcCell eCell, bool bReplaceCrLf = true)
        {
            string s = this.Cell(iRow, iCol);
            if (!string.IsNullOrEmpty(s))
            {
                eCell = CsvMapping2VM.Item.ESrcCell.Value;
            }
            else
            {
                s = this.GetColumnFilledCell(iCol);
                if (string.IsNullOrEmpty(s))
                {
                    s = Globals.Lang.GetFormText("CsvMapping2Wnd", "LID_CELL_EMPTY");
                    eCell = CsvMapping2VM.Item.ESrcCell.Empty;
                }
                else
                {
                    s = Globals.Lang.GetFormText("CsvMapping2Wnd", "LID_CELL_EXAMPLE_FORMAT", s, this.GetColumnFilledCellIndex(iCol));
                    eCell = CsvMapping2VM.Item.ESrcCell.Example;
                }
            }
            //
            if (bReplaceCrLf)
            {
                // "\r\n" is replaced first so that a Windows line break becomes one space, not
                // two.
                if (s.IndexOf('\r') >= 0 || s.IndexOf('\n') >= 0)
                {
                    s = s.Replace("\r\n", " ");
                    s = s.Replace("\r", " ");
                    s = s.Replace("\n", " ");
                }
            }
            //
            return s;
        }
        //
        public int GetColumnFilledCellIndex(int iColumn)
        {
            // Returns -1 while no data rows are loaded. In that state the per-column array may be
            // null, so this guard keeps the indexer from being reached.
            int rows = (m_lstRows == null) ? 0 : m_lstRows.Count;
            //
            if (this.m_cColumns <= 0 || rows <= 1)
                return -1;
            //
            return m_arColumnsFilledCellIndex[iColumn];
        }
        /// <summary>
        /// Returns null when the column has no non-empty data cell. The assertion logs if the
        /// recorded row does not hold a value.
        /// </summary>
        public string GetColumnFilledCell(int iCol)
        {
            string sCell = null;
            //
            int idx = this.GetColumnFilledCellIndex(iCol);
            //
            if (idx >= 0)
            {
                sCell = this.Cell(idx, iCol);
                Globals.Log.Assert(!string.IsNullOrEmpty(sCell), MODULENAME, "99");
            }
            //
            return sCell;
        }
        //
        private bool Init(CardConverter4Team.CsvCells cells, CsvFileInfo info, out int hr)
        {
            // hr stays -1 for the early false returns on null or empty input, and becomes 0 once
            // the input is accepted. A later false return, such as a header-load failure, leaves
            // it at 0.
            hr = -1;
            //
            try
            {
                if (cells == null || cells.RowCount <= 0 || cells.ColCount <= 0)
                    return false;
                //
                this.FileInfo = info;
                hr = 0;
                //
                Globals.Log.Info2("CsvCells.Init", "CsvType = " + this.FileInfo.CsvType.ToString() + 
                    "; CodePage = " + this.FileInfo.Codepage.ToString() +
                    (string.IsNullOrEmpty(this.FileInfo.OutlookLID) ? "" : ", OutlookLID = " + this.FileInfo.OutlookLID));
                //
                if(this.FileInfo.CsvType == ECsvType.Plain)
                {
                    // Plain CSV input goes through PlainCsvEx with these flags before the headers
                    // are read from row 0.
                    cells.PlainCsvEx(EPlainCsvFlags.IgnoreEscapeCharacters | EPlainCsvFlags.TreatOnlyFirstSeparatorAsSeparator);
                }
                //
                if (!Headers.LoadFromCsvCells(cells, 0, false, null))
                    return false;
                //
                if (cells.RowCount <= 1)
                    return false;
                //
                this.m_cColumns = cells.ColCount;
                //
                for (int iRow = 0; iRow < cells.RowCount; iRow++)
                {
                    // The header row is stored too, so data rows start at index 1 in m_lstRows,
                    // matching the scan below.
                    string[] ar = (string[])cells.get_row(iRow);
                    this.m_lstRows.Add(ar);
                }
                //
                int rows = (m_lstRows == null) ? 0 : m_lstRows.Count;
                //
                List<int> lstColumnEmpty = new List<int>();
                //
                this.m_arColumnsFilledCellIndex = new int[m_cColumns];
                //
                for (int i = 0; i < m_cColumns; i++)
                {
                    // Every column starts as -1 and listed as pending.
                    this.m_arColumnsFilledCellIndex[i] = -1;
                    lstColumnEmpty.Add(i);
                }
                //
                for (int iRow = 1; iRow < rows && lstColumnEmpty.Count > 0; iRow++)
                {
                    string[] ar = m_lstRows[iRow];
                    int c = ar.Length;
                    //
                    for (int i = lstColumnEmpty.Count - 1; i >= 0; i--)
                    {
                        // Walking lstColumnEmpty from the end lets RemoveAt(i) drop an entry
                        // without skipping one still to visit. The outer loop stops once no column
                        // is pending. Example with 3 columns: row 1 ["a","","c"] gives columns 0
                        // and 2 the value 1 and leaves [1] pending; row 2 ["x","y"] gives column 1
                        // the value 2; the list is then empty, so ColumnsFilled is 3.
                        int iCol = lstColumnEmpty[i];
                        // The length check skips columns that a short row does not reach.
                        if (iCol < c && !string.IsNullOrEmpty(ar[iCol]))
                        {
                            //column is filled with a value in row (iRow), but it is not empty
                            this.m_arColumnsFilledCellIndex[iCol] = iRow;
                            lstColumnEmpty.RemoveAt(i);
                        }
                    }
                }
                //
                this.m_cColumnsFilled = m_cColumns - lstColumnEmpty.Count;
                return true;
            }
            catch (Exception e)
            {
                int? iHr = Globals.GetExceptionHResult(e);
                // A negative HResult from the exception is kept; anything else becomes -1, so
                // failure always reports a negative hr.
                hr = ((iHr.HasValue) && (iHr.Value < 0)) ? iHr.Value : -1;
                //
                Globals.Log.Error("CsvCells.Init", e);
                return false;
            }
        }
        public bool LoadCsv(string sFilename, out int hr)
        {
            bool bCleanup = true;//clear all our class' members on exit (in finally block)
            CardConverter4Team.CsvCells cells = null;
            CsvFileInfo info = null;
            //
            hr = -1;
            // Clearing first means a failed load never leaves the previous file's data in place.
            Clear();
            //
            try
            {
                info = new CsvFileInfo();
                cells = CsvTools.LoadCsvCells(sFilename, out hr, info);
                // A negative hr from CsvTools.LoadCsvCells means the file could not be read.
                if (hr < 0)
                    return false;
                //
                if (!Init(cells, info, out hr))
                    return false;
                //
                bCleanup = false;
                return true;
            }
            catch (Exception e)
            {
                int? iHr = Globals.GetExceptionHResult(e);
                //
                hr = ((iHr.HasValue) && (iHr.Value < 0)) ? iHr.Value : -1;
                //
                Globals.Log.Error("CsvCells.LoadCsv", e);
                return false;
            }
            finally
            {
                // The cells object is released on success and on failure, after Init has taken the
                // row arrays.
                Globals.ReleaseComObject(cells);
                if (bCleanup)
                    Clear();
            }
        }
        //
        public bool LoadXls(string sFilename, out int hr, out string sXlsError, int sheetIndexNE = -1)
        {
            List<XlsSheetInfo> lstSheets = null;//list of all sheets in the Xls filename 
            CardConverter4Team.CsvCells cells = null;
            XlsSheetInfo activeSheetEx = null;
            CsvFileInfo info = null;
            bool bCleanup = true;//clear all our class' members on exit (in finally block)
            //
            hr = -1; sXlsError = null;
            // The returns before the try block skip the finally clause, but this Clear has already
            // emptied the state.
            Clear();
            //
            if (!Globals.AutodetectXls(sFilename, out lstSheets, out sXlsError, true))
                return false;
            //
            if (lstSheets == null || lstSheets.Count == 0)
                return false;
            //
            for(int i = lstSheets.Count - 1;i >= 0; i--)
            {
                // Tag keeps each sheet's position in the workbook list, because removing empty
                // sheets shifts later ones. Walking backwards keeps the indices still to visit
                // valid. Example: for sheets [A, empty, C], C gets tag 2 and A gets tag 0, leaving
                // [A, C]. sheetIndexNE 1 then loads workbook sheet 2, and an out-of-range value,
                // including the default -1, selects index 0.
                if (!lstSheets[i].IsEmpty)
                    lstSheets[i].Tag = i;//original sheet index
                else
                    lstSheets.RemoveAt(i);//exclude empty sheet
            }
            //
            if (sheetIndexNE < 0 || sheetIndexNE >= lstSheets.Count)
                sheetIndexNE = 0;
            //
            try
            {
                // + 'true' == 'vCardWizard 5' convention that all first(header) letters must be upper case ("Fn", "Org", "Note").
                // User may set this option to false to process header exactly as it written in the Xls file ('fn', 'ORG', 'nOTE')
                // + using LANG-independent names for source cells (as usual)
                int sheetId = (int)lstSheets[sheetIndexNE].Tag;
                //
                if (!Globals.LoadXlsCells(sFilename, sheetId, 
                    out cells, out activeSheetEx, out sXlsError, true, 
                    EXlsFlags.Xls_Header_CapitalFirstChars | EXlsFlags.Xls_Header_UseSystemNames, 0)
                    )
                    return false;
                // The loaded sheet is checked again, since its contents come from this second
                // load.
                if (activeSheetEx.IsEmpty)
                    return false;
                //
                info = new CsvFileInfo();
                // An Xls sheet has no file encoding or separator of its own, so UTF-8 and the
                // system separator are recorded, and the type and header details come from the
                // sheet.
                info.CsvType = activeSheetEx.eType;
                info.HasCustomHeaders = activeSheetEx.bHasCustomHeaders;
                info.Separator = CsvTools.SystemSeparator.ToString();
                info.Codepage = Encoding.UTF8.CodePage;
                info.OutlookLID = activeSheetEx.OutlookLID;
                //
                if (!Init(cells, info, out hr))
                    return false;
                //
                this.SheetList = lstSheets;
                // SheetList and SheetIndex are set only after Init succeeds. SheetIndex indexes
                // the filtered list, not the workbook's order.
                this.SheetIndex = sheetIndexNE;
                //
                bCleanup = false;
                return true;
            }
            catch (Exception e)
            {
                int? iHr = Globals.GetExceptionHResult(e);
                //
                hr = ((iHr.HasValue) && (iHr.Value < 0)) ? iHr.Value : -1;
                //
                Globals.Log.Error("CsvCells.LoadXls", e);
                return false;
            }
            finally
            {
                // As in LoadCsv, the cells object is released whether or not the sheet loaded.
                Globals.ReleaseComObject(cells);
                if (bCleanup)
                    Clear();
            }
        }
    }
}
