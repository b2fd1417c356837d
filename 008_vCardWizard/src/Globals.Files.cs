/*
 * Excel files for the wizard and the CSV mapping: a sheet is read into the same CSV cells the CSV
 * files give, and contacts written as CSV rows can be saved as a sheet. NPOI reads and writes both
 * .xlsx and .xls, so no Excel installation is needed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CardConverter4Team;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace vCardWizard
{
    static partial class Globals
    {
        /// <summary> True for an .xls or .xlsx file; takes a path or just its extension. </summary>
        public static bool IsXlsSupported(string sFileOrExt, bool bLog)
        {
            string sExt = string.IsNullOrEmpty(sFileOrExt) ? string.Empty : (sFileOrExt.StartsWith(".") ? sFileOrExt : Path.GetExtension(sFileOrExt));
            bool bSupported = string.Compare(sExt, ".xlsx", true) == 0 || string.Compare(sExt, ".xls", true) == 0;
            if (!bSupported && bLog)
                Log.Info2("Globals.IsXlsSupported", "not an Excel file: " + sFileOrExt);
            return bSupported;
        }

        /// <summary>
        /// Lists the sheets of an Excel file with their header rows; with bDetectType each sheet
        /// also gets the CSV type, Outlook language and custom-headers flag of its headers.
        /// </summary>
        public static bool AutodetectXls(string sFile, out List<XlsSheetInfo> lstSheets, out string sError, bool bDetectType)
        {
            lstSheets = null;
            sError = null;
            try
            {
                var lst = new List<XlsSheetInfo>();
                IWorkbook wb = OpenXls(sFile);
                for (int i = 0; i < wb.NumberOfSheets; i++)
                {
                    List<string[]> lstRows = ReadXlsRows(wb.GetSheetAt(i), 1);
                    var info = new XlsSheetInfo { Name = wb.GetSheetName(i), IsEmpty = lstRows.Count == 0 };
                    if (!info.IsEmpty)
                        DetectXlsHeaders(info, lstRows[0], bDetectType);
                    lst.Add(info);
                }
                lstSheets = lst;
                return true;
            }
            catch (Exception e)
            {
                Log.Error("Globals.AutodetectXls", e, sFile);
                sError = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Reads one sheet (by its index) into CSV cells whose row 0 is the header row; cMaxRows
        /// above 0 limits the data rows read.
        /// </summary>
        public static bool LoadXlsCells(string sFile, int iSheet, out CardConverter4Team.CsvCells cells, out XlsSheetInfo sheet, out string sError,
            bool bDetectType, EXlsFlags eFlags, int cMaxRows)
        {
            cells = null;
            sheet = null;
            sError = null;
            try
            {
                IWorkbook wb = OpenXls(sFile);
                List<string[]> lstRows = ReadXlsRows(wb.GetSheetAt(iSheet), cMaxRows > 0 ? cMaxRows + 1 : -1);
                sheet = new XlsSheetInfo { Name = wb.GetSheetName(iSheet), IsEmpty = lstRows.Count == 0, Tag = iSheet };
                if (sheet.IsEmpty)
                    return true;
                if ((eFlags & EXlsFlags.Xls_Header_CapitalFirstChars) != 0)
                {
                    string[] arHeaders = lstRows[0];
                    for (int i = 0; i < arHeaders.Length; i++)
                        if (arHeaders[i].Length > 0)
                            arHeaders[i] = char.ToUpper(arHeaders[i][0]) + arHeaders[i].Substring(1);
                }
                DetectXlsHeaders(sheet, lstRows[0], bDetectType);

                var sb = new StringBuilder();
                foreach (string[] arRow in lstRows)
                    sb.Append(CsvRow(arRow, ',')).Append("\r\n");
                CsvContent content = CardConverter.LoadCsvContentFromMemory(Encoding.UTF8.GetBytes(sb.ToString()), Encoding.UTF8.CodePage);
                content.Separators = 1;
                content.OutlookLID = sheet.OutlookLID;
                cells = content.Parse(-1, 0, ECsvParseFlags.SkipEmptyRows, Type.Missing, Type.Missing);
                return true;
            }
            catch (Exception e)
            {
                Log.Error("Globals.LoadXlsCells", e, sFile);
                sError = e.Message;
                return false;
            }
        }

        /// <summary> Saves rows (the first one the headers) as the one sheet of a new .xlsx or .xls file. </summary>
        public static void SaveXlsRows(string sFile, string sSheetName, IList<string[]> lstRows, Services.EXlsDstExt eExt)
        {
            IWorkbook wb = eExt == Services.EXlsDstExt.xls ? (IWorkbook)new HSSFWorkbook() : new XSSFWorkbook();
            ISheet sh = wb.CreateSheet(sSheetName);
            for (int r = 0; r < lstRows.Count; r++)
            {
                IRow row = sh.CreateRow(r);
                for (int c = 0; c < lstRows[r].Length; c++)
                    if (!string.IsNullOrEmpty(lstRows[r][c]))
                        row.CreateCell(c).SetCellValue(lstRows[r][c]);
            }
            using (var fs = new FileStream(sFile, FileMode.Create, FileAccess.Write))
                wb.Write(fs);
        }

        /// <summary> One CSV line: a cell holding the separator, a quote or a line break is quoted. </summary>
        public static string CsvRow(string[] arCells, char chSeparator)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < arCells.Length; i++)
            {
                string s = arCells[i] ?? string.Empty;
                if (i > 0)
                    sb.Append(chSeparator);
                if (s.IndexOf(chSeparator) >= 0 || s.IndexOf('"') >= 0 || s.IndexOf('\r') >= 0 || s.IndexOf('\n') >= 0)
                    sb.Append('"').Append(s.Replace("\"", "\"\"")).Append('"');
                else
                    sb.Append(s);
            }
            return sb.ToString();
        }

        private static IWorkbook OpenXls(string sFile)
        {
            using (var fs = new FileStream(sFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return WorkbookFactory.Create(fs);
        }

        private static void DetectXlsHeaders(XlsSheetInfo info, string[] arHeaders, bool bDetectType)
        {
            info.Headers = CsvRow(arHeaders, ',');
            if (!bDetectType)
                return;
            Array arCodes;
            info.eType = CardConverter.AutodetectCsvHeaders(arHeaders, out arCodes, out info.OutlookLID, out info.bHasCustomHeaders);
        }

        /// <summary> The sheet's rows as text, from its first row that holds a value; cMaxRows &lt; 0 reads all. </summary>
        private static List<string[]> ReadXlsRows(ISheet sh, int cMaxRows)
        {
            var lstRows = new List<string[]>();
            var fmt = new DataFormatter();
            for (int r = sh.FirstRowNum; r <= sh.LastRowNum && (cMaxRows < 0 || lstRows.Count < cMaxRows); r++)
            {
                IRow row = sh.GetRow(r);
                int cCells = row == null ? 0 : Math.Max(0, (int)row.LastCellNum);
                var arRow = new string[cCells];
                bool bAny = false;
                for (int c = 0; c < cCells; c++)
                {
                    ICell cell = row.GetCell(c);
                    arRow[c] = cell == null ? string.Empty : fmt.FormatCellValue(cell).Trim();
                    bAny |= arRow[c].Length > 0;
                }
                if (bAny)
                    lstRows.Add(arRow);
            }
            return lstRows;
        }
    }
}
