/*
 * Connects the wizard to an Exchange mailbox through a session from Globals.LibEws. It logs in
 * with credentials kept in the registry, lets the user pick source contact folders for export and
 * one destination folder for import, and runs the export or import through that session. After
 * login, ClearSelection preselects the session's contacts folder as both source and destination.
 * During ExportCards_Run and ImportCards, ProgressState decides how the session's per-contact
 * ICardEwsProgress callbacks update statistics and overall progress. IsCardEwsCancelled lets the
 * session see a cancel request from the progress handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

using ZallaVo;
using Team.Net;
using vCardWizard.Extensions;

namespace vCardWizard.Services
{
	class WizardServiceExchange : WizardService, ICardEwsProgress, ICardEwsProgressBase
	{
		private const string MODULENAME = "WizardServiceExchange";
		/// <summary>
		/// Registry value name under Globals.Options.RegPath where credentials are loaded, saved
		/// and cleared. It is virtual, so a subclass may override it to use another name.
		/// </summary>
		protected virtual string REG_LOGIN {
			get { return "Exchange.Login"; }
		}

		protected Session m_session;

		public int SrcFoldersCount {
			get { return m_lstSrcFolders != null ? m_lstSrcFolders.Count : 0; }
		}
		/// <summary>
		/// These indexed accessors read m_lstSrcFolders directly, so the list must be non-null and
		/// i below SrcFoldersCount.
		/// </summary>
		public string SrcFolderID(int i) {
			return m_lstSrcFolders[i].ID;
		}
		public string SrcFolderPath(int i) {
			return m_lstSrcFolders[i].Path;
		}
		public string SrcFolderName(int i) {
			return GetNameFromPath(m_lstSrcFolders[i].Path);
		}
		public string SrcFirstFolderName {
			get { return m_lstSrcFolders != null && m_lstSrcFolders.Count != 0 ? SrcFolderName(0) : null; }
		}
		public string SrcFoldersPaths {
			get { return GetSrcFoldersPaths(false); }
		}
		public string SrcFoldersPathsTT {
			get { return GetSrcFoldersPaths(true); }
		}
		public string DstFolderPath {
			get { return m_oDstFolder != null ? m_oDstFolder.Path : null; }
		}
		public string DstFolderName {
			get { return m_oDstFolder != null ? GetNameFromPath(m_oDstFolder.Path) : null; }
		}
		public string DstFolderID {
			get { return m_oDstFolder != null ? m_oDstFolder.ID : null; }
		}

		/// <summary>
		/// The session must exist before ClearSelection runs, because ClearSelection reads it to
		/// preselect the contacts folder.
		/// </summary>
		public WizardServiceExchange()
		{
			m_session = Globals.LibEws.CreateSession();

			ClearSelection();
		}
		~WizardServiceExchange()
		{
			Dispose();
		}
		/// <summary>
		/// Nulls the field after Done, so a second call skips the session.
		/// </summary>
		protected override void Release()
		{
			if (m_session != null) {
				m_session.Done();
				m_session = null;
			}
		}

		/// <summary>
		/// Both selections are reset first. When logged in and the session reports a contacts
		/// folder, that folder becomes the single source and also the destination, as two separate
		/// CFolder objects; otherwise both stay null.
		/// </summary>
		protected override void ClearSelection()
		{
			m_lstSrcFolders = null;
			m_oDstFolder = null;

			if (IsLogged && !String.IsNullOrEmpty(m_session.ContactsFolderID)) {
				m_lstSrcFolders = new List<CFolder>();
				m_lstSrcFolders.Add(new CFolder(
					m_session.ContactsFolderID, m_session.ContactsFolderDisplayName
				));

				m_oDstFolder = new CFolder(
					m_session.ContactsFolderID, m_session.ContactsFolderDisplayName
				);
			}
		}

		/// <summary>
		/// The registry check runs before Clear, and the stored entry is removed only when one
		/// existed. Errors are logged, not thrown.
		/// </summary>
		protected override void LogoutExec()
		{
			try {
				bool bClearRegAlso = m_session.Credentials.IsRegSaved(Globals.Options.RegPath, REG_LOGIN);
				m_session.Credentials.Clear();
				if (bClearRegAlso) {
					m_session.Credentials.RegClear(Globals.Options.RegPath, REG_LOGIN);
				}
			} catch (Exception e) {
				Globals.Log.Error(MODULENAME + ".LogoutExec", e);
			}
		}

		/// <summary>
		/// The result comes from the dialog when it was shown, else from the registry load under
		/// _FlagInit, else false. Example: _FlagInit with valid stored credentials plus
		/// _FlagShow|_FlagIfEmpty shows no dialog and returns true. On success the username and
		/// credentials hash go to SetLoginName.
		/// </summary>
		protected override bool LoginExec(object wndOwner, ELoginFlags eFlags)
		{
			bool bResult = false;
			try {
				bool? bRegInitialized = null;
				bool? bShowSucceeded = null;
				bool bShow = false;
				if ((eFlags & ELoginFlags._FlagInit) != 0) {
					m_session.Credentials.RegLoad(Globals.Options.RegPath, REG_LOGIN);
					bRegInitialized = m_session.Credentials.IsValid;
				}
				if ((eFlags & ELoginFlags._FlagShow) != 0) {
					bShow = true;
					// _FlagIfEmpty limits the dialog to the case where the current credentials are
					// not valid.
					if ((eFlags & ELoginFlags._FlagIfEmpty) != 0) {
						bShow = !m_session.Credentials.IsValid;
					}
				}
				if (bShow) {
					bool? bWnd = null;
					if ((eFlags & ELoginFlags._FlagResetOnEdit) != 0) {
						Globals.Log.Error3(MODULENAME + ".LoginExec", 0, "_FlagResetOnEdit is not implemented");
					}
					bWnd = ShowLoginWnd(wndOwner);
					// A dialog closed with null or false counts as failure. Only an accepted
					// dialog saves the credentials to the registry.
					bShowSucceeded = bWnd.HasValue && bWnd.Value;
					if (bShowSucceeded.Value) {
						m_session.Credentials.RegSave(Globals.Options.RegPath, REG_LOGIN);
					}
				}
				if (bShowSucceeded.HasValue) {
					bResult = bShowSucceeded.Value;
				} else {
					if (bRegInitialized.HasValue) {
						bResult = bRegInitialized.Value;
					} else {
						bResult = false;
					}
				}
				if (bResult) {
					SetLoginName(m_session.Credentials.Username, m_session.Credentials.GetHash());
				}
			} catch (Exception e) {
				Globals.Log.Error(MODULENAME + ".LoginExec", e);
				bResult = false;
			}
			return bResult;
		}

		// The window is shown outside LoginExec, so that the service runs where WPF is missing.
		private bool? ShowLoginWnd(object wndOwner)
		{
			ExchangeBasicLoginWnd wnd = new ExchangeBasicLoginWnd(m_session);
			// Owner is set only when the caller passed a WPF Window; any other object leaves the
			// dialog unowned.
			if (wndOwner is Window) {
				wnd.Owner = (Window)wndOwner;
			}
			return wnd.ShowDialog();
		}

		//-----------------------------------------------------------------------
		#region SrcFolders
		public bool PickSrcFolders()
		{
			// Returns true only when the picker reports S_OK with at least one folder, and then
			// the picked IDs and paths replace the source list. The current IDs are passed to
			// PickFolders, or null when nothing is selected.
			HResult hr = HResult.E_FAIL;
			List<string> arCurrentIDs = null;
			int cFolders = 0;
			List<string> arFolderIDs = null;
			List<string> arFolderPaths = null;
			List<CFolder> lstFolders = null;
			try {
				if ((m_lstSrcFolders != null) && (m_lstSrcFolders.Count > 0)) {
					arCurrentIDs = new List<string>();
					foreach (CFolder folder in m_lstSrcFolders) {
						arCurrentIDs.Add(folder.ID);
					}
				}

				// Without internet the picker is not opened, a warning is shown and the selection
				// stays unchanged.
				if (!CheckInternet.IsAvailable()) {
					hr = HResult.E_FAIL;
					MessageBox.Show(
						Globals.Lang.GetFormText("ExchangeBasicLoginWnd", "LID_ERR_NO_INTERNET"),
						Globals.Lang.TEXT_APP_TITLE,
						MessageBoxButton.OK,
						MessageBoxImage.Warning
					);
				} else {
					hr = m_session.PickFolders(arCurrentIDs,
						EPickFolderFlags.DefaultContactsExport,
						IntPtr.Zero,
						out arFolderIDs,
						out arFolderPaths
					);
					// An unauthorized reply warns the user, logs out and makes the method return
					// false.
					if (hr == HResult.E_UNAUTHORIZED) {
						MessageBox.Show(
							Globals.Lang.GetFormText("ExchangeBasicLoginWnd", "LID_ERR_UNAUTHORIZED"),
							Globals.Lang.TEXT_APP_TITLE,
							MessageBoxButton.OK,
							MessageBoxImage.Warning
						);
						Logout();
					} else if (hr == HResult.S_OK) {
						cFolders = arFolderIDs.Count;
						// S_OK with no folders is turned into an exception. The catch logs it and
						// returns false, so the old selection is kept.
						if (cFolders == 0) {
							throw new Exception("lstOutFolderID.Count == 0");
						} else {
							lstFolders = new List<CFolder>();
							for (int i = 0; i < cFolders; i++) {
								// IDs and paths are paired by index, so arFolderPaths must hold at
								// least as many entries as arFolderIDs.
								lstFolders.Add(new CFolder(arFolderIDs[i], arFolderPaths[i]));
							}
							m_lstSrcFolders = lstFolders;
						}
					}
				}
			} catch (Exception e) {
				Globals.Log.Error(MODULENAME + ".PickSrcFolders", e);
				hr = HResult.E_FAIL;
			}
			return hr == HResult.S_OK;
		}
		/// <summary>
		/// Joins all source paths with "; " or, when bTT is true, with newlines. It returns an
		/// empty string when nothing is selected. Example: paths A and B give "A; B" or "A\nB".
		/// </summary>
		private string GetSrcFoldersPaths(bool bTT)
		{
			const string SEP_COMMA = "; ";
			const string SEP_TT = "\n";

			string sSep = bTT ? SEP_TT : SEP_COMMA;
			int cFolders = m_lstSrcFolders != null ? m_lstSrcFolders.Count : 0;
			string sResult = String.Empty;
			if (cFolders == 0) {
				return sResult;
			}
			foreach (CFolder folder in m_lstSrcFolders) {
				sResult = sResult + (sResult.Length > 0 ? sSep : "") + folder.Path;
			}
			return sResult;
		}
		/// <summary>
		/// Returns the part after the last backslash or slash. A separator at index 0 or at the end
		/// leaves the path whole: "\Contacts" and "Contacts\" come back unchanged, while
		/// "Inbox\Contacts" gives "Contacts". Null or empty input is returned as is.
		/// </summary>
		private string GetNameFromPath(string sPath)
		{
			char[] arSeparators = { '\\', '/' };
			try {
				string sResult = sPath;
				if (!String.IsNullOrEmpty(sResult)) {
					int i = sResult.LastIndexOfAny(arSeparators);
					if (i > 0 && i < sResult.Length - 1) {
						// Do not trim separators at begin !
						sResult = sResult.Substring(i + 1);
					}
				}
				return sResult;
			} catch (Exception e) {
				Globals.Log.Error(MODULENAME + ".SrcFolders_FirstName", e);
				return null;
			}
		}
		#endregion SrcFolders
		//-----------------------------------------------------------------------
		#region DstFolder
		public bool PickDstFolder()
		{
			// Passes the current destination ID to PickFolder. On S_OK with a non-empty ID the
			// destination is replaced; otherwise it is kept. Missing internet and unauthorized
			// replies are handled as in PickSrcFolders.
			HResult hr = HResult.E_FAIL;
			string sFolderID = null;
			string sFolderPath = null;
			try
			{
				if (!CheckInternet.IsAvailable()) {
					hr = HResult.E_FAIL;
					MessageBox.Show(
						Globals.Lang.GetFormText("ExchangeBasicLoginWnd", "LID_ERR_NO_INTERNET"),
						Globals.Lang.TEXT_APP_TITLE,
						MessageBoxButton.OK,
						MessageBoxImage.Warning
					);
				} else {
					hr = m_session.PickFolder(DstFolderID,
						EPickFolderFlags.DefaultContactsImport,
						IntPtr.Zero,
						out sFolderID,
						out sFolderPath
					);
					if (hr == HResult.E_UNAUTHORIZED) {
						MessageBox.Show(
							Globals.Lang.GetFormText("ExchangeBasicLoginWnd", "LID_ERR_UNAUTHORIZED"),
							Globals.Lang.TEXT_APP_TITLE,
							MessageBoxButton.OK,
							MessageBoxImage.Warning
						);
						Logout();
					} else if (hr == HResult.S_OK) {
						if (String.IsNullOrEmpty(sFolderID)) {
							throw new Exception("IsNullOrEmpty(sOutFolderID)");
						}
						m_oDstFolder = new CFolder(sFolderID, sFolderPath);
					}
				}
			} catch (Exception e) {
				Globals.Log.Error(MODULENAME + ".PickDstFolder", e);
				hr = HResult.E_FAIL;
			}
			return hr == HResult.S_OK;
		}
		#endregion DstFolder
		//-----------------------------------------------------------------------
		#region Export/Import

		// ICardEwsBase: to cancel export and show progress window
		bool ICardEwsProgressBase.IsCardEwsCancelled()
		{
			return m_onProgress != null && m_onProgress.IsCancelling();
		}

		// ICardEws: to report progress per contact
		void ICardEwsProgress.OnCardEwsProgress(
			int iContact, int cContacts,
			int StatsSuccess, int StatsSkipped, int StatsErrors
		) {
			// Export progress spans all folders. Example: with 3 folders, at folder index 1 and 50
			// of 100 contacts, (0.5 + 1) / 3 = 0.5. Import has one folder, so its progress is just
			// the contact fraction.
			double dfFolderProgress = 0;
			switch (ProgressState) {
				case EProgressState.Exporting:
					// Counts go into the store currently being exported. If there is none, only an
					// assertion is logged, and progress is still reported.
					if (m_oExporting == null || m_oExporting.Stats == null) {
						Globals.Log.Assert(false, MODULENAME + ".ICardEwsProgress.OnCardEwsProgress", "452");
					} else {
						m_oExporting.Stats.Selected = cContacts;
						m_oExporting.Stats.Exported = StatsSuccess;
						m_oExporting.Stats.Skipped = StatsSkipped;
						m_oExporting.Stats.Errors = StatsErrors;
					}
					dfFolderProgress = (((double)iContact) / ((double)cContacts) + (double)m_iExportFolder) / m_cExportFolders;
					break;
				case EProgressState.Importing:
					ImportStats.Selected = cContacts;
					ImportStats.Imported = StatsSuccess;
					ImportStats.Skipped = StatsSkipped;
					ImportStats.Errors = StatsErrors;
					dfFolderProgress = (((double)iContact) / ((double)cContacts));
					break;
				default:
					Globals.Log.Assert(false, MODULENAME + ".ICardEwsProgress.OnCardEwsProgress", "ProgressState");
					return;
			}
			if (m_onProgress != null) {
				m_onProgress.OnProgress(this, dfFolderProgress);
				// DoEvents runs the message loop between contacts, so the progress display can
				// repaint and a cancel can be seen during the session call.
				System.Windows.Forms.Application.DoEvents();
			}
		}

		// Exporting
		public override string[] GetStoreIDs(out string[] arDisplayNames)
		{
			// Returns the source folder IDs and, through arDisplayNames, their paths in the same
			// order. Both are null when no source folder is selected.
			List<string> lstIDs = new List<string>();
			List<string> lstPaths = new List<string>();
			int cFolders = m_lstSrcFolders != null ? m_lstSrcFolders.Count : 0;
			for (int i = 0; i < cFolders; i++) {
				lstIDs.Add(m_lstSrcFolders[i].ID);
				lstPaths.Add(m_lstSrcFolders[i].Path);
			}

			arDisplayNames =
				lstPaths == null || lstPaths.Count == 0
				? null : lstPaths.ToArray();

			return
				lstIDs != null && lstIDs.Count != 0
				? lstIDs.ToArray() : null;
		}

		/// <summary>
		/// Pairs a folder ID with its path. For the preselected contacts folder, Path holds the
		/// session's display name.
		/// </summary>
		protected class CFolder
		{
			public string ID;
			public string Path;

			public CFolder(string ID, string Path)
			{
				this.ID = ID;
				this.Path = Path;
			}
		}
		protected List<CFolder> m_lstSrcFolders;
		/// <summary>
		/// Exports each folder in arFolderID into its own CExportedCardsStore, appended to
		/// ExportedCardsEx.Stores. A negative cMaxContacts means no limit. Otherwise the limit is
		/// shared across folders and reduced by each folder's exported count, with a floor of 0.
		/// Returns true when at least one folder finished without an exception and was not
		/// cancelled.
		/// </summary>
		protected override bool ExportCards_Run(
			string[] arFolderID,
			ECardVersion eVersion,
			TextEncoding oEncoding,
			int cMaxContacts
		) {
			int cFoldersTotal = arFolderID != null ? arFolderID.Length : 0;
			int cFoldersSucceeded = 0;
			// The integer value of eVersion is read as tenths; for example, a value of 21 gives
			// 2.1.
			double dfVersion = ((int)eVersion) / 10.0;
			bool bLimitContacts = cMaxContacts >= 0;
			// With no folders, the stores are cleared and false is returned before ProgressState
			// changes.
			if (cFoldersTotal == 0) {
				Globals.Log.Assert(false, MODULENAME + ".ExportCards_Run", "0");
				ExportedCardsEx.Stores.Clear();
				return false;
			}
			if (ProgressState != EProgressState.None)
			{
				Globals.Log.Assert(false, MODULENAME + ".ExportCards_Run", "ProgressState == EProgressState.None");
			}

			// The folder count and index are kept in fields so that OnCardEwsProgress can scale
			// per-contact progress to the whole run.
			ProgressState = EProgressState.Exporting;
			m_cExportFolders = cFoldersTotal;
			m_iExportFolder = 0;
			while (m_iExportFolder < m_cExportFolders) {
				m_oExporting = null;
				try {
					HResult hr = HResult.E_FAIL;
					byte[] arExportedCards = null;
					string sFolderID = arFolderID[m_iExportFolder];
					int cContactsExported = 0;
					int cContactsSkipped = 0;
					int cErrors = 0;

					m_oExporting = new CExportedCardsStore(
						sFolderID, null, null, eVersion, oEncoding,
						new StatsExport()
					);
					ExportedCardsEx.Stores.Add(m_oExporting);
					// Once the shared limit is used up, later folders are not exported. Their
					// contacts are only counted, into the skipped count, and the folder is treated
					// as S_OK.
					if (bLimitContacts && cMaxContacts <= 0) {
						try {
							m_session.CountFolderContacts(sFolderID, out cContactsSkipped, this);
						} catch(Exception e){
							Globals.Log.Error(MODULENAME + ".ExportCards_Run.CountContacts", e);
						}
						hr = HResult.S_OK;
					} else {
						hr = m_session.ExportFolder(
							sFolderID,
							out arExportedCards,
							out cContactsExported,
							out cContactsSkipped,
							out cErrors,
							null,
							cMaxContacts,
							dfVersion,
							oEncoding.CodePage,
							oEncoding.IsoName,
							this
						);
					}

					// On cancel, the store just added for this folder is removed and the loop
					// stops, so the folder is not counted as succeeded.
					if (m_onProgress != null && m_onProgress.IsCancelling()) {
						ExportedCardsEx.Stores.RemoveAt(ExportedCardsEx.Stores.Count - 1);
						break;
					}

					if (bLimitContacts) {
						cMaxContacts -= cContactsExported;
						if (cMaxContacts < 0) {
							cMaxContacts = 0;
						}
					}

					// The callback counts are overwritten with the session's final counts;
					// Selected is the sum of exported, skipped and errors.
					m_oExporting.SetSelected(arExportedCards, null);
					m_oExporting.Stats.Selected = cContactsExported + cContactsSkipped + cErrors;
					m_oExporting.Stats.Exported = cContactsExported;
					m_oExporting.Stats.Skipped = cContactsSkipped;
					m_oExporting.Stats.Errors = cErrors;

					// A negative HResult marks a fatal error on this folder's stats. It is
					// unauthorized, or no internet when the connection check fails afterwards. The
					// folder still counts as succeeded.
					if (hr < 0) {
						if (hr == HResult.E_UNAUTHORIZED) {
							m_oExporting.Stats.FatalErrors = EFatalError.UnAuthorized;
						} else {
							Globals.Log.Assert(hr == HResult.E_FAIL, MODULENAME + ".ExportCards_Run", "443");
							if (!CheckInternet.IsAvailable()) {
								m_oExporting.Stats.FatalErrors = EFatalError.NoInternet;
							}
						}
					}
					cFoldersSucceeded++;

					if (m_onProgress != null) {
						m_onProgress.OnProgress(this, ((double)(m_iExportFolder + 1)) / ((double)m_cExportFolders));
					}

				} catch (Exception e) {
					Globals.Log.Error(MODULENAME + ".ExportCards_Run", e);
					// After an exception the folder reports nothing exported, and every selected
					// contact that was not skipped counts as an error.
					if (m_oExporting != null) {
						m_oExporting.Stats.Exported = 0;
						m_oExporting.Stats.Errors = m_oExporting.Stats.Selected - m_oExporting.Stats.Skipped;
					}
				}
				m_iExportFolder++;
			}

			// Clearing the current store and ProgressState ends the export, so stray callbacks hit
			// the default assertion branch.
			m_oExporting = null;
			ProgressState = EProgressState.None;

			return cFoldersSucceeded > 0;
		}
		protected int m_cExportFolders;
		protected int m_iExportFolder;
		protected CExportedCardsStore m_oExporting;

		// Importing
		protected CFolder m_oDstFolder;
		/// <summary>
		/// Imports arCards into the destination folder in one session call, using the given
		/// duplicate resolution. cStatsSelected fills ImportStats.Selected until the session's
		/// counts replace it. Returns false without calling the session when there is no
		/// destination or no data; otherwise it returns true for a non-negative HResult.
		/// </summary>
		public override bool ImportCards(
			byte[] arCards,
			EDuplicateResolution eDR,
			int cStatsSelected
		) {
			HResult hr = HResult.E_FAIL;
			int cOutContactsSucceeded = 0;
			int cOutContactsSkipped = 0;
			int cOutSkippedDups = 0;
			int cOutErrors = 0;
			int cErrorsMax = 0;

			ImportStats.Clear();
			ImportStats.Selected = cStatsSelected;

			if (m_oDstFolder == null) {
				Globals.Log.Assert(false, MODULENAME + ".ImportCards", "0");
				return false;
			}

			if (arCards == null || arCards.GetLength(0) == 0) {
				Globals.Log.Assert(false, MODULENAME + ".ImportCards", "1");
				return false;
			}
			if (ProgressState != EProgressState.None) {
				Globals.Log.Assert(false, MODULENAME + ".ImportCards", "ProgressState == EProgressState.None");
			}

			try {
				ProgressState = EProgressState.Importing;

				hr = m_session.ImportFolder(
					m_oDstFolder.ID,
					arCards,
					(int)eDR.ToCardConvertorEnum(),
					out cOutContactsSucceeded,
					out cOutContactsSkipped,
					out cOutSkippedDups,
					out cOutErrors,
					cErrorsMax,
					this
				);
				// SkippedDups is stored on its own and is not added to Selected.
				ImportStats.Selected = cOutContactsSucceeded + cOutContactsSkipped + cOutErrors;
				ImportStats.Imported = cOutContactsSucceeded;
				ImportStats.Skipped = cOutContactsSkipped;
				ImportStats.SkippedDups = cOutSkippedDups;
				ImportStats.Errors = cOutErrors;

				// Fatal errors are classified as in ExportCards_Run: unauthorized, or no internet
				// when the check fails after a generic failure.
				if (hr < 0) {
					if (hr == HResult.E_UNAUTHORIZED) {
						ImportStats.FatalErrors = EFatalError.UnAuthorized;
					} else {
						Globals.Log.Assert(hr == HResult.E_FAIL, MODULENAME + ".ImportCards", "528");
						if (!CheckInternet.IsAvailable()) {
							ImportStats.FatalErrors = EFatalError.NoInternet;
						}
					}
				}

				if (m_onProgress != null) {
					m_onProgress.OnProgress(this, 1);
				}

				return hr >= 0;
			} catch (Exception e) {
				Globals.Log.Error(MODULENAME + ".ImportCards", e);
				// After an exception, every selected contact that was neither imported nor skipped
				// counts as an error.
				ImportStats.Errors = ImportStats.Selected - ImportStats.Imported - ImportStats.Skipped;
				return false;
			} finally {
				// ProgressState is reset whether the import returns or throws, so the next export
				// or import does not trip its ProgressState assertion.
				ProgressState = EProgressState.None;
			}
		}

		#endregion Export/Import
		//-----------------------------------------------------------------------
	}
}
