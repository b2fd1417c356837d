/*
 * Base of the CSV and Excel file services: their files need no login, a source file gives its
 * contacts through LoadSource (a CSV file one table, an Excel file one per sheet), and the export
 * and the count of contacts share the free cap across the files in order. The destination's CSV
 * type and Outlook language choose the columns of the rows written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CardConverter4Team;

namespace vCardWizard.Services
{
	abstract class WizardServiceTableFiles : WizardService
	{
		private const string MODULENAME = "WizardServiceTableFiles";

		public ECsvType CsvType { get; set; } = ECsvType.Google;
		public string OutlookLID { get; set; }
		/// <summary> Set when the summary's remap is on: takes the files written, to open them in the CSV mapping wizard. </summary>
		public Action<string[]> HandOver;

		protected override bool LoginExec(object oWnd, ELoginFlags eFlags) { return true; }
		protected override void LogoutExec() { }
		protected override void Release() { }

		/// <summary> The contacts a file holds as cards. </summary>
		protected abstract List<Cards> LoadSource(string sFile);

		/// <summary> Counts the contacts of the files still to export, stopping once cMaxCards is reached. </summary>
		public override int CountCardsToExport(int cMaxCards)
		{
			int cCards = 0;
			string[] arFiles;
			if (!ExportCards_IsExportRequired(out arFiles))
				arFiles = null;
			if (ExportedCardsEx != null)
				foreach (CExportedCardsStore oStore in ExportedCardsEx.Stores)
					cCards += oStore.Stats.Selected;
			foreach (string sFile in arFiles ?? new string[0])
			{
				if (cCards >= cMaxCards)
					break;
				try
				{
					foreach (Cards cards in LoadSource(sFile))
						cCards += cards.Count;
				}
				catch (Exception e)
				{
					Globals.Log.Error(MODULENAME + ".CountCardsToExport", e);
				}
			}
			return cCards;
		}

		/// <summary>
		/// Reads each file into its own store; a cMaxContacts of 0 or more is a budget shared by the
		/// files in order.
		/// </summary>
		protected override bool ExportCards_Run(string[] arStoreIDs, ECardVersion eVersion, TextEncoding oEncoding, int cMaxContacts)
		{
			int cSaved = 0;
			ProgressState = EProgressState.Exporting;
			try
			{
				for (int iFile = 0; iFile < arStoreIDs.Length; iFile++)
				{
					if (cMaxContacts == 0 || (m_onProgress != null && m_onProgress.IsCancelling()))
						break;
					var stats = new StatsExport();
					var ms = new MemoryStream();
					try
					{
						foreach (Cards cards in LoadSource(arStoreIDs[iFile]))
						{
							for (int i = 0; i < cards.Count && cMaxContacts != 0; i++, cMaxContacts--)
							{
								byte[] card = (byte[])cards.get_ItemContact(i).GenerateCard(3.0, 65001, null);
								ms.Write(card, 0, card.Length);
								stats.Exported++;
							}
							Globals.ReleaseComObject(cards);
						}
						cSaved++;
					}
					catch (Exception e)
					{
						Globals.Log.Error(MODULENAME + ".ExportCards_Run", e, arStoreIDs[iFile]);
						stats.FatalErrors = EFatalError.IOError;
						stats.Errors++;
					}
					stats.Selected = stats.Exported + stats.Errors;
					ExportedCardsEx.Stores.Add(new CExportedCardsStore(arStoreIDs[iFile], ms.ToArray(), null, eVersion, oEncoding, stats));
					if (m_onProgress != null)
						m_onProgress.OnProgress(this, (iFile + 1d) / arStoreIDs.Length);
				}
			}
			finally
			{
				ProgressState = EProgressState.None;
			}
			return cSaved > 0;
		}

		/// <summary> dstDir\name, or "name (2).ext" ... when that file exists. </summary>
		protected static string UniquePath(string sDir, string sName, string sExt)
		{
			foreach (char ch in Path.GetInvalidFileNameChars())
				sName = sName.Replace(ch, '_');
			string sPath = Path.Combine(sDir, sName + sExt);
			for (int n = 2; File.Exists(sPath); n++)
				sPath = Path.Combine(sDir, sName + " (" + n + ")" + sExt);
			return sPath;
		}
	}
}
