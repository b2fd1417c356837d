/*
 * The Excel-file service. As a source it reads every sheet of the checked .xls/.xlsx files that
 * holds a header row and contacts, as the CSV service reads a CSV file. As a destination it saves
 * the cards as the rows of the chosen CSV type (Outlook headers in the chosen language) on one
 * sheet of a new .xlsx or .xls file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CardConverter4Team;

namespace vCardWizard.Services
{
	class WizardServiceXls : WizardServiceTableFiles
	{
		private const string MODULENAME = "WizardServiceXls";

		public WizardServiceXls()
		{
			IsLogged = true;
		}

		public XlsFileInfo[] SrcFiles { get; set; }
		public string DstDir { get; set; }
		public EXlsDstExt ExcelExt { get; set; } = EXlsDstExt.xlsx;
		public string DstFilename { get; private set; }

		public XlsFileInfo[] SrcFiles_GetSelected()
		{
			XlsFileInfo[] ar = (SrcFiles ?? new XlsFileInfo[0]).Where(f => f != null && f.IsChecked).ToArray();
			return ar.Length == 0 ? null : ar;
		}

		public int SrcFiles_SelectedCount
		{
			get { XlsFileInfo[] ar = SrcFiles_GetSelected(); return ar == null ? 0 : ar.Length; }
		}

		/// <summary> The files (only the checked ones with bSelectedOnly) as one text, as the vCard service lists its files. </summary>
		public string SrcFiles_ToString(string sDelimitor, bool bRemoveCommonDir, int cMaxFiles, int cMaxLen, bool bSelectedOnly)
		{
			XlsFileInfo[] ar = bSelectedOnly ? SrcFiles_GetSelected() : SrcFiles;
			return WizardServiceVcf.FilesToString(ar == null ? null : ar.Select(f => f.FilePath).ToArray(), sDelimitor, bRemoveCommonDir, cMaxFiles, cMaxLen);
		}

		public override string[] GetStoreIDs(out string[] arDisplayNames)
		{
			XlsFileInfo[] ar = SrcFiles_GetSelected();
			arDisplayNames = ar == null ? null : ar.Select(f => f.FilePath).ToArray();
			return arDisplayNames;
		}

		protected override void ClearSelection() { SrcFiles = null; }

		protected override List<Cards> LoadSource(string sFile)
		{
			List<XlsSheetInfo> lstSheets;
			string sError;
			if (!Globals.AutodetectXls(sFile, out lstSheets, out sError, true))
				throw new System.IO.InvalidDataException(sFile + ": " + sError);
			var lstCards = new List<Cards>();
			for (int iSheet = 0; iSheet < lstSheets.Count; iSheet++)
			{
				if (lstSheets[iSheet].IsEmpty)
					continue;
				CsvCells cells;
				XlsSheetInfo sheet;
				if (!Globals.LoadXlsCells(sFile, iSheet, out cells, out sheet, out sError, true, EXlsFlags.None, 0))
					throw new System.IO.InvalidDataException(sFile + ": " + sError);
				lstCards.Add(Globals.CardConverter.CsvToCards(cells, null, 1));
			}
			return lstCards;
		}

		public override bool ImportCards(byte[] arCards, EDuplicateResolution eDR, int cStatsSelected)
		{
			ImportStats.Clear();
			ImportStats.Selected = cStatsSelected;
			DstFilename = null;
			if (string.IsNullOrEmpty(DstDir) || arCards == null || arCards.Length == 0)
			{
				Globals.Log.Assert(false, MODULENAME + ".ImportCards", "0");
				return false;
			}
			ProgressState = EProgressState.Importing;
			try
			{
				string[][] arRows = Globals.CardConverter.CardsToCsv(arCards, CsvType, OutlookLID);
				string sPath = UniquePath(DstDir, "Contacts", "." + ExcelExt);
				Globals.SaveXlsRows(sPath, "Contacts", arRows, ExcelExt);
				DstFilename = sPath;
				ImportStats.Imported = arRows.Length - 1;
				if (m_onProgress != null)
					m_onProgress.OnProgress(this, 1);
				if (HandOver != null)
					HandOver(new[] { sPath });
				return true;
			}
			catch (Exception e)
			{
				Globals.Log.Error(MODULENAME + ".ImportCards", e);
				ImportStats.FatalErrors = EFatalError.IOError;
				ImportStats.Errors = ImportStats.Selected;
				return false;
			}
			finally
			{
				ProgressState = EProgressState.None;
			}
		}
	}
}
