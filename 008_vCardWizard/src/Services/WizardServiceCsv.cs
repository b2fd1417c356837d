/*
 * The CSV-file service. As a source it reads the checked CSV files, each with the type, separator,
 * code page and Outlook language that the converter detects, into vCards. As a destination it
 * writes the cards as CSV of the chosen type (Outlook headers in the chosen language), code page
 * and separator, with or without the header row, into one file or one file per contact.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CardConverter4Team;

namespace vCardWizard.Services
{
	class WizardServiceCsv : WizardServiceTableFiles
	{
		private const string MODULENAME = "WizardServiceCsv";

		private CsvPickerFile[] m_arSrcPickerFiles;

		public WizardServiceCsv()
		{
			IsLogged = true;
			SaveToSingleFile = true;
			SaveHeaders = true;
		}

		public string[] SrcFiles { get { return GetSrcFiles(); } }
		public CsvPickerFile[] SrcPickerFiles { get { return m_arSrcPickerFiles; } set { m_arSrcPickerFiles = value; } }
		public string DstDir { get; set; }
		public bool SaveToSingleFile { get; set; }
		public bool SaveHeaders { get; set; }
		public TextEncoding ImportEncoding { get; set; } = TextEncoding.UTF8;
		public char Separator { get; set; } = ',';
		public string[] DstFilenames { get; protected set; }

		/// <summary> The paths of the checked files in pick order; null when none is checked. </summary>
		private string[] GetSrcFiles()
		{
			var lst = new List<string>();
			foreach (CsvPickerFile file in m_arSrcPickerFiles ?? new CsvPickerFile[0])
				if (file != null && file.IsChecked)
					lst.Add(file.FilePath);
			return lst.Count == 0 ? null : lst.ToArray();
		}

		public string SrcFilesToString(string sDelimitor = "\n", bool bRemoveCommonDir = true, int cMaxFiles = 0, int cMaxLen = 0)
		{
			return WizardServiceVcf.FilesToString(GetSrcFiles(), sDelimitor, bRemoveCommonDir, cMaxFiles, cMaxLen);
		}

		public override string[] GetStoreIDs(out string[] arDisplayNames)
		{
			arDisplayNames = GetSrcFiles();
			return arDisplayNames;
		}

		protected override void ClearSelection() { m_arSrcPickerFiles = null; }

		/// <summary> Reads a CSV file with the type, separator, code page and language the converter detects. </summary>
		internal static Cards LoadCsvCards(string sFile, CsvFileInfo fi)
		{
			string sError;
			bool bNoCsv;
			fi.CsvType = Globals.CardConverter.AutodetectCsv3(sFile, out bNoCsv, out fi.Separator, out sError, out fi.Codepage, out fi.OutlookLID, out fi.HasCustomHeaders);
			if (bNoCsv)
				throw new InvalidDataException(sFile + ": " + sError);
			CsvContent content = Globals.CardConverter.LoadCsvContent(sFile, fi.Codepage);
			content.Separators = fi.Separator;
			content.OutlookLID = fi.OutlookLID;
			return Globals.CardConverter.CsvToCards(content.Parse(-1), null, 1);
		}

		protected override List<Cards> LoadSource(string sFile)
		{
			return new List<Cards> { LoadCsvCards(sFile, new CsvFileInfo()) };
		}

		public override bool ImportCards(byte[] arCards, EDuplicateResolution eDR, int cStatsSelected)
		{
			ImportStats.Clear();
			ImportStats.Selected = cStatsSelected;
			DstFilenames = null;
			if (string.IsNullOrEmpty(DstDir) || arCards == null || arCards.Length == 0)
			{
				Globals.Log.Assert(false, MODULENAME + ".ImportCards", "0");
				return false;
			}
			ProgressState = EProgressState.Importing;
			try
			{
				string[][] arRows = Globals.CardConverter.CardsToCsv(arCards, CsvType, OutlookLID);
				int cContacts = arRows.Length - 1;
				var lstFiles = new List<string>();
				Encoding enc = Encoding.GetEncoding(ImportEncoding.GetRealCodepage(true));
				Cards names = SaveToSingleFile ? null : Globals.CardConverter.LoadMemory(arCards, 0, null);
				for (int iFirst = 1; iFirst <= cContacts; iFirst++)
				{
					int iLast = SaveToSingleFile ? cContacts : iFirst;
					string sName = SaveToSingleFile ? "Contacts" : names.get_ItemContact(iFirst - 1).FileAs;
					string sPath = UniquePath(DstDir, string.IsNullOrEmpty(sName) ? "Contact" : sName.Trim(), ".csv");
					var sb = new StringBuilder();
					if (SaveHeaders)
						sb.Append(Globals.CsvRow(arRows[0], Separator)).Append("\r\n");
					for (int i = iFirst; i <= iLast; i++)
						sb.Append(Globals.CsvRow(arRows[i], Separator)).Append("\r\n");
					byte[] arBom = (enc.CodePage == 65001 || enc.CodePage == 1200 || enc.CodePage == 1201) ? enc.GetPreamble() : new byte[0];
					using (var fs = new FileStream(sPath, FileMode.CreateNew, FileAccess.Write))
					{
						fs.Write(arBom, 0, arBom.Length);
						byte[] arText = enc.GetBytes(sb.ToString());
						fs.Write(arText, 0, arText.Length);
					}
					lstFiles.Add(sPath);
					ImportStats.Imported += iLast - iFirst + 1;
					iFirst = iLast;
					if (m_onProgress != null)
					{
						m_onProgress.OnProgress(this, (double)iLast / cContacts);
						if (m_onProgress.IsCancelling())
							break;
					}
				}
				DstFilenames = lstFiles.ToArray();
				if (HandOver != null && DstFilenames.Length > 0)
					HandOver(DstFilenames);
				return true;
			}
			catch (Exception e)
			{
				Globals.Log.Error(MODULENAME + ".ImportCards", e);
				ImportStats.FatalErrors = EFatalError.IOError;
				ImportStats.Errors = ImportStats.Selected - ImportStats.Imported;
				return false;
			}
			finally
			{
				ProgressState = EProgressState.None;
			}
		}
	}
}
