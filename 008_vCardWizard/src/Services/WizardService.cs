/*
 * Abstract base for one contact source or destination. It holds the login state, the chosen export
 * card version and encoding, and a per-store cache of exported cards tied to a login hash. Login
 * calls the subclass's LoginExec, and a changed login makes OnLogged drop cached cards and
 * selection before Logged is raised. ExportCards uses ExportCards_IsExportRequired to compare the
 * IDs from GetStoreIDs with the cache and passes only uncached stores to the subclass's
 * ExportCards_Run. Statistics are read back from that cache and merged across stores. Instances
 * must be built on the main thread, because the dispatcher field captures the constructing
 * thread's dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace vCardWizard.Services
{
	public abstract class WizardService : IDisposable
	{
		private const string MODULENAME = "WizardService";

		public const int MAX_CONTACTS_TO_FREE_TRANSFER = 5;

		public WizardService()
		{
			// The m_dispatcher field initializer runs before this body, so it already holds the
			// constructing thread's dispatcher, and the assert checks that this is the main
			// thread.
			Globals.Log.Assert(m_dispatcher.Thread.ManagedThreadId == Globals.MainThreadID, "WizardService::WizardService", "Dispatcher.ThreadID = MainThreadID");
		}
		/// <summary>
		/// Dispose does not suppress finalization, so Release can be reached both from an explicit
		/// Dispose and later from here, and subclass Release implementations have to tolerate a
		/// second call.
		/// </summary>
		~WizardService() { Dispose(); }

		public void Dispose() { Release(); }

		public bool Login(ELoginFlags eFlags = ELoginFlags.ShowIfEmpty)
		{
			return Login(null, eFlags);
		}
		/// <summary>
		/// When not logged in, runs LoginExec and reports a fresh login. When already logged in, it
		/// re-runs LoginExec only if the flags request showing without the if-empty restriction.
		/// </summary>
		public bool Login(object wndOwner, ELoginFlags eFlags = ELoginFlags.ShowIfEmpty)
		{
			if (!IsLogged)
			{
				IsLogged = LoginExec(wndOwner, eFlags);
				if (IsLogged)
					OnLogged(true);
			}
			else if (0 != (eFlags & ELoginFlags._FlagShow)
				&& 0 == (eFlags & ELoginFlags._FlagIfEmpty))
			{
				// The hash is captured before re-login so OnLogged reports a change only when the
				// account differs. A failed re-login leaves IsLogged true.
				string sLoginHash = LoginHash;
				if (LoginExec(wndOwner, eFlags))
					OnLogged(sLoginHash != LoginHash);
			}

			return IsLogged;
		}
		/// <summary>
		/// On a changed login the cached cards and selection belong to the previous account, so
		/// they are cleared before Logged subscribers run.
		/// </summary>
		protected virtual void OnLogged(bool bLoginChanged)
		{
			if (bLoginChanged)
			{
				ClearExportCards();
				ClearSelection();
			}

			if (Logged != null)
				Logged(this, bLoginChanged);
		}
		/// <summary>
		/// Does nothing when not logged in. Local state is cleared before LogoutExec runs, and
		/// Unlogged is raised last.
		/// </summary>
		public virtual void Logout()
		{
			if (IsLogged)
			{
				IsLogged = false;
				SetLoginName(null, null);
				ClearExportCards();
				ClearSelection();
				LogoutExec();

				if (Unlogged != null)
					Unlogged(this);
			}
		}
		public event Action<WizardService, bool> Logged;
		public event Action<WizardService> Unlogged;

		protected abstract void Release();

		protected abstract bool LoginExec(object oWnd, ELoginFlags eFlags);
		protected abstract void LogoutExec();
		/// <summary>
		/// The default returns one more than the limit, so 5 gives 6.
		/// </summary>
		public virtual int CountCardsToExport(int cMaxCards)
		{
			System.Diagnostics.Debug.Assert(cMaxCards >= 0);
			return cMaxCards+1;
		}

		public string LoginName
		{
			get { return m_sLoginName; }
		}
		public string LoginHash
		{
			get { return m_sLoginHash; }
		}
		protected void SetLoginName(string sLoginName, string sLoginHash)
		{
			m_sLoginName = sLoginName;
			// A null hash falls back to the name: ("bob", null) gives hash "bob". Logout passes
			// two nulls, which clears both.
			m_sLoginHash = ((null == sLoginHash) ? sLoginName : sLoginHash);
		}
		public bool IsAvailable
		{
			get { return m_bAvailable; }
			protected set { m_bAvailable = value; }
		}
		public bool IsLogged
		{
			get { return m_bLogged; }
			protected set { m_bLogged = value; }
		}
		public ECardVersion ExportVersion
		{
			get { return m_nExportVersion; }
			set { m_nExportVersion = value; }
		}
		public double ExportVersionAsDouble
		{
			// Divides the enum's integer value by ten, so a value of 30 would read as 3.0.
			get { return (int)ExportVersion / 10d; }
		}
		public TextEncoding ExportEncoding
		{
			get { return m_oExportEncoding; }
			set { m_oExportEncoding = value; }
		}
		public void ClearExportCards()
		{
			m_oExportedCards = null;
		}
		public enum EExportMode { Normal, Preview, Force };
		/// <summary>
		/// Normal returns true without running anything when every selected store is already
		/// cached. Preview forces unlimited contacts (-1), v3 and UTF8 and then shares the Normal
		/// path and cache. Force discards the cache, so every selected store is exported again. The
		/// result is ExportCards_Run's.
		/// </summary>
		public bool ExportCards(EExportMode eMode, int cMaxContacts)
		{
			string[] arStoreIDs = null;
			ECardVersion eVersion = m_nExportVersion;
			TextEncoding eEncoding = m_oExportEncoding;
			switch (eMode)
			{
				case EExportMode.Normal:
					if (!ExportCards_IsExportRequired(out arStoreIDs))
						return true;
					// The cache is created only after the check, because the check itself may have
					// discarded a stale one.
					if (ExportedCards == null)
						m_oExportedCards = new CExportedCardsEx(LoginHash);
					break;
				case EExportMode.Preview:
					cMaxContacts = -1;
					eVersion = ECardVersion.v3;
					eEncoding = TextEncoding.UTF8;
					goto case EExportMode.Normal;
				case EExportMode.Force:
					m_oExportedCards = null;
					goto case EExportMode.Normal;
				default:
					Globals.Log.Assert(false, "WizardService.ExportCardsEx", "eMode");
					return false;
			}
			return ExportCards_Run(arStoreIDs, eVersion, eEncoding, cMaxContacts);
		}
		/// <summary>
		/// Returns true with all selected store IDs when there is no cache, the login hash differs
		/// (case-insensitive), or the cache is empty. Otherwise it prunes the cache and returns
		/// only the uncached IDs; null and false mean nothing new. Example: cached {A, B} and
		/// selected {b, C} removes A, keeps B and yields {C}.
		/// </summary>
		protected bool ExportCards_IsExportRequired(out string[] arStoreIDs2Export)
		{
			string[] arDisplayNames = null;
			string[] arStoreIDs = GetStoreIDs(out arDisplayNames);
			int cUsedStores = (null == arStoreIDs) ? 0 : arStoreIDs.GetLength(0);
			arStoreIDs2Export = arStoreIDs;
			if (null == ExportedCards)
				return true;
			if (string.Compare(ExportedCards.LoginHash ?? string.Empty, LoginHash ?? string.Empty, true) != 0)
			{
				m_oExportedCards = null;
				return true;
			}
			if (0 == ExportedCards.StoresCount)
				return true;
			if (0 == cUsedStores)
			{
				// Stores[0] exists here because a zero store count already returned. With no
				// stores in use, the only consistent cache is a single store with an empty ID.
				if (ExportedCards.StoresCount > 1 || !string.IsNullOrEmpty(ExportedCardsEx.Stores[0].ID))
				{
					Globals.Log.Assert(false, "WizardService.ExportCards_IsExportRequired", "187");
					m_oExportedCards = null;
					return true;
				}
			}
			// Selected stores cannot match a cache whose first entry is the ID-less single store,
			// so that cache is dropped.
			if ((cUsedStores > 0) && string.IsNullOrEmpty(ExportedCardsEx.Stores[0].ID))
			{
				Globals.Log.Assert(false, "WizardService.ExportCards_IsExportRequired", "243");
				m_oExportedCards = null;
				return true;
			}
			if (cUsedStores > 0)
			{
				List<string> lstStores2Export = new List<string>();
				// Both loops walk backwards so RemoveAt does not skip entries. Stores that failed
				// fatally with no card data are removed so the next export retries them.
				for (int i = ExportedCards.StoresCount - 1; i >= 0; i--)
				{
					CExportedCardsStore oStore = ExportedCardsEx.Stores[i];
					if (oStore.Stats.FatalErrors != EFatalError.None && oStore.Selected == null && oStore.Unselected == null)
						ExportedCardsEx.Stores.RemoveAt(i);
				}
				// Cached stores that are no longer selected are dropped.
				for (int i = ExportedCards.StoresCount - 1; i >= 0; i--)
				{
					CExportedCardsStore oStore = ExportedCardsEx.Stores[i];
					bool bRemove = true;
					foreach (string sStoreID in arStoreIDs)
					{
						if (0 == string.Compare(oStore.ID, sStoreID, true))
						{
							bRemove = false;
							break;
						}
					}
					if (bRemove)
						ExportedCardsEx.Stores.RemoveAt(i);
				}
				foreach (string sStoreID in arStoreIDs)
				{
					bool bIsNew = true;
					foreach (CExportedCardsStore oStore in ExportedCardsEx.Stores)
					{
						if (0 == string.Compare(oStore.ID, sStoreID, true))
						{
							bIsNew = false;
							break;
						}
					}
					if (bIsNew)
						lstStores2Export.Add(sStoreID);
				}
				// An empty list becomes null, the signal that nothing needs exporting.
				arStoreIDs2Export = ((0 == lstStores2Export.Count) ? null : lstStores2Export.ToArray());
				if (null != arStoreIDs2Export)
					return true;
			}
			return false;
		}
		protected abstract bool ExportCards_Run(string[] arStoreIDs, ECardVersion eVersion, TextEncoding oEncoding, int cMaxContacts);
		public abstract string[] GetStoreIDs(out string[] arDisplayNames);
		protected System.Windows.Threading.Dispatcher m_dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

		public enum EProgressState { None = 0, Exporting = 2, Importing = 4 }
		/// <summary>
		/// Flags so errors from several stores can be OR-combined in ExportCards_GetStats.
		/// </summary>
		[Flags]
		public enum EFatalError { None = 0, NoInternet = 2, UnAuthorized = 4, IOError = 8 }
		public interface IProgress
		{
			bool IsCancelling();
			void OnProgress(WizardService service, double dblProgress);
		}
		public class CExportedCardsStore
		{
			public string ID { get { return m_sID; } }
			public byte[] Selected { get { return m_arSelected; } }
			public byte[] Unselected { get { return m_arUnselected; } }
			public ECardVersion Version { get { return m_eVersion; } }
			public TextEncoding Encoding { get { return m_oEncoding; } }
			public StatsExport Stats { get { return m_oStats; } }

			public CExportedCardsStore(string sID
				, byte[] arSelected
				, byte[] arUnselected
				, ECardVersion eVersion
				, TextEncoding oEncoding
				, StatsExport oStats)
			{
				m_sID = sID;
				SetSelected(arSelected, arUnselected);
				m_eVersion = eVersion;
				m_oEncoding = oEncoding;
				m_oStats = oStats;
			}
			/// <summary>
			/// Empty arrays are normalised to null, so a null Selected or Unselected means no
			/// cards. The pruning in ExportCards_IsExportRequired relies on this.
			/// </summary>
			public void SetSelected(byte[] arSelected, byte[] arUnselected)
			{
				m_arSelected = ((null != arSelected && 0 < arSelected.GetLength(0)) ? arSelected : null);
				m_arUnselected = ((null != arUnselected && 0 < arUnselected.GetLength(0)) ? arUnselected : null);
			}

			private string m_sID;
			private byte[] m_arSelected;
			private byte[] m_arUnselected;
			private ECardVersion m_eVersion;
			private TextEncoding m_oEncoding;
			private StatsExport m_oStats;
		}
		public class CExportedCards
		{
			public EFatalError FatalError { get { return m_eFatalError; } }
			public string LoginHash { get { return m_sLoginHash; } }
			public int StoresCount { get { return m_lstStores.Count; } }
			public CExportedCardsStore StoresItem(int index) { return m_lstStores[index]; }
			/// <summary>
			/// Matches case-insensitively, and a null ID matches a store whose ID is null or empty.
			/// </summary>
			public CExportedCardsStore FindStore(string ID)
			{
				int cStores = (null == m_lstStores) ? 0 : m_lstStores.Count;
				for (int i = 0; i < cStores; i++)
				{
					CExportedCardsStore oStore = m_lstStores[i];
					if (0 == string.Compare(ID ?? string.Empty, oStore.ID ?? string.Empty, true))
						return oStore;
				}
				return null;
			}
			/// <summary>
			/// Returns null when no store has selected cards. A single array is returned as-is.
			/// Several arrays are joined by Globals.ConcatCards in store order.
			/// </summary>
			public byte[] GetSelectedCards()
			{
				if (null == m_lstStores || 0 == m_lstStores.Count)
					return null;

				var lstCardsToMerge = new List<byte[]>();
				foreach (CExportedCardsStore oStore in m_lstStores)
				{
					if (null != oStore.Selected)
						lstCardsToMerge.Add(oStore.Selected);
				}
				if (0 == lstCardsToMerge.Count)
					return null;
				if (1 == lstCardsToMerge.Count)
					return lstCardsToMerge[0];
				return Globals.ConcatCards(lstCardsToMerge);
			}
			/// <summary>
			/// Appends to lstTo without clearing it, so lstTo must be non-null.
			/// </summary>
			public void PutSelectedCards(List<byte[]> lstTo)
			{
				if (null == m_lstStores || 0 == m_lstStores.Count)
					return;

				foreach (CExportedCardsStore oStore in m_lstStores)
				{
					if (null != oStore.Selected)
						lstTo.Add(oStore.Selected);

				}
			}

			protected string m_sLoginHash;
			protected List<CExportedCardsStore> m_lstStores;
			protected EFatalError m_eFatalError;
		}
		protected class CExportedCardsEx : CExportedCards
		{
			public CExportedCardsEx(string sLoginHash)
			{
				Clear();
				// Clear resets the login hash to null, so the hash must be assigned after it.
				m_sLoginHash = sLoginHash;
			}
			public void SetFatalError(EFatalError eError)
			{
				m_eFatalError = eError;
			}
			public List<CExportedCardsStore> Stores { get { return m_lstStores; } }
			public void Clear()
			{
				m_lstStores = new List<CExportedCardsStore>();
				m_sLoginHash = null;
			}
		}
		public abstract bool ImportCards(byte[] arCards, EDuplicateResolution eDR, int cStatsSelected);
		protected abstract void ClearSelection();
		public StatsExport ExportStats { get { return ExportCards_GetStats(); } }
		public StatsImport ImportStats { get { return m_statsImport; } protected set { m_statsImport = value; } }
		public class StatsExport
		{
			public EFatalError FatalErrors;
			public int Selected;
			public int Skipped;
			public int Errors;
			public int Exported;

			public StatsExport() { Clear(); }
			/// <summary>
			/// Copies each field value, and other must be non-null.
			/// </summary>
			public StatsExport(StatsExport other) { FatalErrors = other.FatalErrors;
				Selected = other.Selected; 
				Skipped = other.Skipped; 
				Errors = other.Errors; 
				Exported = other.Exported; 
			}

			public virtual void Clear()
			{
				FatalErrors = EFatalError.None;
				Selected = 0;
				Skipped = 0;
				Errors = 0;
				Exported = 0;
			}
		}
		public class StatsImport
		{
			public EFatalError FatalErrors;
			public int Selected;
			public int Skipped;
			public int SkippedDups;
			public int Errors;
			public int Imported;

			public StatsImport() { Clear(); }
			public virtual void Clear()
			{
				FatalErrors = EFatalError.None;
				Selected = 0;
				Skipped = 0;
				Errors = 0;
				Imported = 0;
				SkippedDups = 0;
			}
		}
		private StatsImport m_statsImport = new StatsImport();
		private ECardVersion m_nExportVersion = ECardVersion.v3;
		private TextEncoding m_oExportEncoding = TextEncoding.UTF8;
		private string m_sLoginName;
		private string m_sLoginHash;
		/// <summary>
		/// The export cache. Null means nothing is exported, and it is replaced on a login change,
		/// on Force, or when it is found inconsistent.
		/// </summary>
		private CExportedCardsEx m_oExportedCards;

		public CExportedCards ExportedCards { get { return m_oExportedCards; } }
		protected CExportedCardsEx ExportedCardsEx { get { return m_oExportedCards; } }

		private bool m_bAvailable = true;
		private bool m_bLogged = false;

		private EProgressState m_eProgressState = EProgressState.None;

		public EProgressState ProgressState
		{
			get { return m_eProgressState; }
			protected set { m_eProgressState = value; }
		}
		protected IProgress m_onProgress;

		public IProgress OnProgress
		{
			get { return m_onProgress; }
			set { m_onProgress = value; }
		}
		/// <summary>
		/// An absent or empty cache yields zeroed stats. A single store returns that store's own
		/// object, so edits to it change the cache. Several stores are summed into a new object,
		/// with fatal errors OR-ed and null stats skipped. Example: Exported 3 with NoInternet plus
		/// Exported 4 with IOError gives 7 and NoInternet|IOError.
		/// </summary>
		protected virtual StatsExport ExportCards_GetStats()
		{
			StatsExport oStats = null;
			if (null == ExportedCardsEx || 0 == ExportedCardsEx.StoresCount)
				oStats = null;
			else if (1 == ExportedCardsEx.StoresCount)
				oStats = ExportedCardsEx.Stores[0].Stats;
			else
			{
				oStats = new StatsExport();
				foreach (CExportedCardsStore oStore in ExportedCardsEx.Stores)
				{
					StatsExport oCurStats = oStore.Stats;
					if (null != oCurStats)
					{
						oStats.Selected += oCurStats.Selected;
						oStats.Skipped += oCurStats.Skipped;
						oStats.Errors += oCurStats.Errors;
						oStats.Exported += oCurStats.Exported;
						oStats.FatalErrors |= oCurStats.FatalErrors;
					}
				}
			}
			return oStats ?? new StatsExport();
		}
	}
}
