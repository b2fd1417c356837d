/*
 * Outlook as source and destination: the contact folders of an Outlook profile, read and written
 * by the Outlook contact engine (CardRdo4Team) through Redemption. The source folders and the
 * destination folder start as the profile's Contacts folder; the folder dialog of PickFolder4Team
 * picks others. The service needs no login: it is available when the profile opens.
 */
using System;
using System.Collections.Generic;
using CardRdo4Team;
using PickFolder4Team;
using Redemption;
using vCardWizard.Extensions;

namespace vCardWizard.Services
{
	class WizardServiceOutlook : WizardService, ICardRdoProgress
	{
		private const string MODULENAME = "WizardServiceOutlook";
		private const string PRODUCT_CODE = "vCardWizard";

		protected RDOSession m_session;
		protected readonly CardRdo m_cardRdo = new CardRdo();
		protected List<RDOFolder> m_lstSrcFolders;
		protected RDOFolder m_oDstFolder;

		public string UserEmail { get; private set; }

		public int SrcFoldersCount {
			get { return m_lstSrcFolders != null ? m_lstSrcFolders.Count : 0; }
		}
		public string SrcFoldersPaths {
			get { return GetSrcFoldersPaths("; "); }
		}
		public string SrcFoldersPathsTT {
			get { return GetSrcFoldersPaths("\n"); }
		}
		public RDOFolder DstFolder {
			get { return m_oDstFolder; }
			set { m_oDstFolder = value; }
		}
		public string DstFolderPath {
			get { return m_oDstFolder != null ? m_oDstFolder.FolderPath : null; }
		}

		public WizardServiceOutlook(string sProfileName)
		{
			try {
				m_session = new RDOSession();
				m_session.Logon(sProfileName);
				RDOAddressEntry oUser = m_session.CurrentUser;
				UserEmail = oUser != null ? oUser.SMTPAddress : null;
				IsAvailable = true;
			} catch (Exception e) {
				Globals.Log.Error(MODULENAME + ".WizardServiceOutlook", e, sProfileName);
				m_session = null;
				IsAvailable = false;
			}
			IsLogged = IsAvailable;
			SetLoginName(UserEmail, null);
			ClearSelection();
		}
		~WizardServiceOutlook()
		{
			Dispose();
		}
		protected override void Release()
		{
			if (m_session != null) {
				m_session.Logoff();
				m_session = null;
			}
		}

		protected override bool LoginExec(object wndOwner, ELoginFlags eFlags)
		{
			return IsAvailable;
		}
		protected override void LogoutExec()
		{
		}

		protected override void ClearSelection()
		{
			m_lstSrcFolders = null;
			m_oDstFolder = null;
			if (m_session == null) {
				return;
			}
			try {
				m_lstSrcFolders = new List<RDOFolder> { m_session.GetDefaultFolder(RdoDefaultFolder.Contacts) };
				m_oDstFolder = m_session.GetDefaultFolder(RdoDefaultFolder.Contacts);
			} catch (Exception e) {
				Globals.Log.Error(MODULENAME + ".ClearSelection", e);
			}
		}

		//-----------------------------------------------------------------------
		#region Folders
		public bool PickSrcFolders()
		{
			try {
				using (PickFolderLib oLib = new PickFolderLib(PRODUCT_CODE)) {
					List<RDOFolder> lstFolders = oLib.PickFolders(m_session, m_lstSrcFolders, IntPtr.Zero,
						EPickFolderFlags.pffAllowContacts | EPickFolderFlags.pffRestrictContacts | EPickFolderFlags.pffMultiSelect);
					if (lstFolders == null || lstFolders.Count == 0) {
						return false;
					}
					m_lstSrcFolders = lstFolders;
					return true;
				}
			} catch (Exception e) {
				Globals.Log.Error(MODULENAME + ".PickSrcFolders", e);
				return false;
			}
		}
		public bool PickDstFolder()
		{
			try {
				using (PickFolderLib oLib = new PickFolderLib(PRODUCT_CODE)) {
					RDOFolder oFolder = oLib.PickFolder(m_session, m_oDstFolder, IntPtr.Zero,
						EPickFolderFlags.pffAllowContacts | EPickFolderFlags.pffRestrictContacts | EPickFolderFlags.pffShowNewButton);
					if (oFolder == null) {
						return false;
					}
					m_oDstFolder = oFolder;
					return true;
				}
			} catch (Exception e) {
				Globals.Log.Error(MODULENAME + ".PickDstFolder", e);
				return false;
			}
		}
		private string GetSrcFoldersPaths(string sSep)
		{
			string sResult = String.Empty;
			foreach (RDOFolder oFolder in m_lstSrcFolders ?? new List<RDOFolder>()) {
				sResult = sResult + (sResult.Length > 0 ? sSep : "") + oFolder.FolderPath;
			}
			return sResult;
		}
		#endregion Folders
		//-----------------------------------------------------------------------
		#region Export/Import
		bool ICardRdoProgress.IsCardRdoCancelled()
		{
			return m_onProgress != null && m_onProgress.IsCancelling();
		}

		void ICardRdoProgress.OnCardRdoProgress(int iContact, int cContacts, int cSucceeded, int cSkipped, int cErrors)
		{
			double dfProgress = cContacts > 0 ? ((double)iContact) / cContacts : 1;
			switch (ProgressState) {
				case EProgressState.Exporting:
					m_oExporting.Stats.Selected = cContacts;
					m_oExporting.Stats.Exported = cSucceeded;
					m_oExporting.Stats.Skipped = cSkipped;
					m_oExporting.Stats.Errors = cErrors;
					dfProgress = (dfProgress + m_iExportFolder) / m_cExportFolders;
					break;
				case EProgressState.Importing:
					ImportStats.Imported = cSucceeded;
					ImportStats.Skipped = cSkipped;
					ImportStats.Errors = cErrors;
					break;
				default:
					Globals.Log.Assert(false, MODULENAME + ".OnCardRdoProgress", "ProgressState");
					return;
			}
			if (m_onProgress != null) {
				m_onProgress.OnProgress(this, dfProgress);
			}
		}

		public override string[] GetStoreIDs(out string[] arDisplayNames)
		{
			arDisplayNames = null;
			if (SrcFoldersCount == 0) {
				return null;
			}
			arDisplayNames = m_lstSrcFolders.ConvertAll(f => f.FolderPath).ToArray();
			return m_lstSrcFolders.ConvertAll(f => f.EntryID).ToArray();
		}

		protected int m_cExportFolders;
		protected int m_iExportFolder;
		protected CExportedCardsStore m_oExporting;
		protected override bool ExportCards_Run(string[] arFolderID, ECardVersion eVersion, TextEncoding oEncoding, int cMaxContacts)
		{
			int cFoldersSucceeded = 0;
			double dfVersion = ((int)eVersion) / 10.0;
			bool bLimitContacts = cMaxContacts >= 0;
			m_cExportFolders = arFolderID != null ? arFolderID.Length : 0;
			ProgressState = EProgressState.Exporting;
			for (m_iExportFolder = 0; m_iExportFolder < m_cExportFolders; m_iExportFolder++) {
				m_oExporting = new CExportedCardsStore(arFolderID[m_iExportFolder], null, null, eVersion, oEncoding, new StatsExport());
				ExportedCardsEx.Stores.Add(m_oExporting);
				try {
					RDOFolder oFolder = m_lstSrcFolders.Find(f => f.EntryID == arFolderID[m_iExportFolder]);
					int cExported, cSkipped, cErrors;
					byte[] arCards = m_cardRdo.ExportFolder(oFolder, bLimitContacts ? cMaxContacts : -1, dfVersion,
						oEncoding.CodePage, oEncoding.IsoName, out cExported, out cSkipped, out cErrors, this);
					if (m_onProgress != null && m_onProgress.IsCancelling()) {
						ExportedCardsEx.Stores.RemoveAt(ExportedCardsEx.Stores.Count - 1);
						break;
					}
					if (bLimitContacts) {
						cMaxContacts = Math.Max(0, cMaxContacts - cExported);
					}
					m_oExporting.SetSelected(arCards, null);
					m_oExporting.Stats.Selected = cExported + cSkipped + cErrors;
					m_oExporting.Stats.Exported = cExported;
					m_oExporting.Stats.Skipped = cSkipped;
					m_oExporting.Stats.Errors = cErrors;
					cFoldersSucceeded++;
				} catch (Exception e) {
					Globals.Log.Error(MODULENAME + ".ExportCards_Run", e);
					m_oExporting.Stats.FatalErrors = EFatalError.IOError;
				}
			}
			m_oExporting = null;
			ProgressState = EProgressState.None;
			return cFoldersSucceeded > 0;
		}

		public override bool ImportCards(byte[] arCards, EDuplicateResolution eDR, int cStatsSelected)
		{
			ImportStats.Clear();
			ImportStats.Selected = cStatsSelected;
			if (m_oDstFolder == null || arCards == null || arCards.Length == 0) {
				Globals.Log.Assert(false, MODULENAME + ".ImportCards", "0");
				return false;
			}
			try {
				ProgressState = EProgressState.Importing;
				int cImported, cSkipped, cSkippedDups, cErrors;
				bool bResult = m_cardRdo.ImportFolder(m_oDstFolder, arCards, eDR.ToCardRdoEnum(),
					out cImported, out cSkipped, out cSkippedDups, out cErrors, this);
				ImportStats.Selected = cImported + cSkipped + cErrors;
				ImportStats.Imported = cImported;
				ImportStats.Skipped = cSkipped;
				ImportStats.SkippedDups = cSkippedDups;
				ImportStats.Errors = cErrors;
				if (m_onProgress != null) {
					m_onProgress.OnProgress(this, 1);
				}
				return bResult;
			} catch (Exception e) {
				Globals.Log.Error(MODULENAME + ".ImportCards", e);
				ImportStats.FatalErrors = EFatalError.IOError;
				return false;
			} finally {
				ProgressState = EProgressState.None;
			}
		}
		#endregion Export/Import
		//-----------------------------------------------------------------------
	}
}
