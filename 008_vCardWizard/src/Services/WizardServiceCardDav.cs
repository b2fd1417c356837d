/*
 * Base for wizard services that export contacts from a CardDAV address book and import contacts
 * into one, through COM reader and writer objects that subclasses create. An export run registers
 * a single store and has the reader download vCards and photos, then keeps contacts and groups as
 * byte arrays; an import run hands one vCard byte array to the writer. Both providers call back
 * into this class through ICardDavReaderProgress or ICardDavWriterProgress, and the callbacks
 * update the counts in m_oExporting or ImportStatsDav, which they share with the run methods. The
 * callbacks also turn those counts into a 0..1 progress value, weighted by CExportProgressSettings
 * or CImportProgressSettings. Each run must obtain its provider through EnsureReader or
 * EnsureWriter and releases it in finally, so the next run gets a fresh one. COM failures are
 * sorted by HRESULT into user abort, refused sign-in and other errors, and that sorting decides
 * how the stats are completed.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using CardDav4Team;
using Team.Net;
using vCardWizard.Extensions;

namespace vCardWizard.Services
{
	/// <summary>
	/// Base provider for services based on CardDav service
	/// </summary>
	abstract class WizardServiceCardDav : WizardService, ICardDavReaderProgress, ICardDavWriterProgress
    {
        private const string        MODULENAME                  = "WizardServiceCardDav";
        /// <summary>
        /// HRESULT that both catch blocks treat as a user abort: it is not logged, and the stats
        /// count the remaining contacts as skipped rather than failed.
        /// </summary>
        protected const int         DAV_E_REQUEST_ABORTED       = unchecked((int)(0x800704D3));
        /// <summary>
        /// Set by EnsureReader in a subclass and released in the finally of ExportCards_Run, so it
        /// is non-null only during an export run. OnWaitResponse calls Abort on it.
        /// </summary>
        protected ICardDavReader    m_reader;
        /// <summary>
        /// Set by EnsureWriter and released in the finally of ImportCards. The writer's
        /// OnWaitResponse aborts through it.
        /// </summary>
        protected ICardDavWriter    m_writer;
        /// <summary>
        /// Target group for imported contacts. When it is null, ImportCards passes null for both
        /// the group UID and the name.
        /// </summary>
        protected CardGroup         m_dstCardGroup;
		/// <summary>
		/// Group vCards from the last export, or null when the reader returned no groups or the run
		/// failed.
		/// </summary>
		private   byte[]            m_arExportedGroupCards;
		/// <summary>
		/// Set once a cancellation has been forwarded to the reader, so Abort is called at most
		/// once per run. It is cleared at the start and in the finally of ExportCards_Run.
		/// </summary>
		private   bool              m_bReadingAborting;
        /// <summary>
        /// Writer counterpart of m_bReadingAborting, cleared at the start and end of ImportCards.
        /// </summary>
        private   bool              m_bWritingAborting;
        /// <summary>
        /// Duplicate mode of the current import. The upload progress calculation uses it to choose
        /// its weighting.
        /// </summary>
        private   EDuplicateResolution  m_eDR;
        /// <summary>
        /// Store of the export run in progress, whose stats the reader callbacks fill. It is null
        /// outside ExportCards_Run, and in that case every callback asserts and reports progress 0.
        /// </summary>
        private   CExportedCardsStore   m_oExporting;
        private const string        CARDAV_DEFAULT_STORE_ID = "CARDAV_DEFAULT_STORE_ID";

        /// <summary>
        /// Ensures that provider for exporting was created and assigned to m_reader
        /// </summary>
        protected abstract void EnsureReader();
        /// <summary>
        /// Ensures that provider for importing was created and assigned to m_writer
        /// </summary>
        protected abstract void EnsureWriter();
        public     byte[]       ExportedGroupCards                       { get { return m_arExportedGroupCards; } protected set { m_arExportedGroupCards = value; } }
        /// <summary>
        /// ImportStats seen as StatsImportDav. The as cast gives null if ImportStats holds another
        /// type; the constructor stores a StatsImportDav.
        /// </summary>
        public     StatsImportDav ImportStatsDav                           { get { return ImportStats as StatsImportDav; } protected set { ImportStats = value; } }
        /// <summary>
        /// Weights that split the export progress between contact download and photo download.
        /// </summary>
        protected  CExportProgressSettings ExportProgressSettings          { get; set; }
        protected  CImportProgressSettings ImportProgressSettings          { get; set; }
        //
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        public WizardServiceCardDav()
        {
            ImportStatsDav = new StatsImportDav();
            //
            ExportProgressSettings = new CExportProgressSettings();
            ImportProgressSettings = new CImportProgressSettings();

        }
        #endregion

        #region  Private data members
        protected class CardGroup
        {
            public string UID   = String.Empty;
            public string Name  = String.Empty;
        }
        /// <summary>
        /// Export stats plus a photo count. The photo callbacks raise the count, and
        /// CalcExportProgress divides by it.
        /// </summary>
        public class StatsExportDav : WizardService.StatsExport
        {
            public int Photos;

            public StatsExportDav()
            {
                Photos = 0;
            }
            /// <summary>
            /// Copies the base counts from other. The photo count is not copied and starts at 0.
            /// </summary>
            public StatsExportDav(StatsExport other): base(other)
            {
                Photos = 0;
            }

            public override void Clear()
            {
                base.Clear();
                Photos = 0;
            }
        }
        /// <summary>
        /// With the default 0.1, contacts fill 90% of the progress and photos 10%. The two weights
        /// always add up to 1.
        /// </summary>
        protected class CExportProgressSettings
        {   //ratio of progress to process task
            public readonly double PhotosDownload;
            public readonly double ContactsDownload;

            public CExportProgressSettings(double PhotosDownload = 0.1)
            {
                this.PhotosDownload = PhotosDownload;
                ContactsDownload = 1.0 - PhotosDownload;
            }
        }

        /// <summary>
        /// Import stats plus the number of server contacts read for the server-side duplicate
        /// preview, which is the divisor in CalcImportProgress4DRPreview.
        /// </summary>
        public class StatsImportDav : WizardService.StatsImport
        {
            public int ServerContacts;

            public StatsImportDav()
            {
                ServerContacts = 0;
            }

            public override void Clear()
            {
                base.Clear();
                ServerContacts = 0;
            }
        }
        protected class CImportProgressSettings
        {   //ratio of progress to process task
            public readonly double DRPreview;
            public readonly double DRLocal;
            public readonly double Upload;


            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="DRPreview">рассчет дубликатов с сerverside</param>
            /// <param name="DRLocal">рассчет дубликатов на клиенте</param>
            public CImportProgressSettings(double DRPreview = 0.2, double DRLocal = 0.0)
            {
                this.DRPreview = DRPreview;
                this.DRLocal = DRLocal;
                Upload = 1.0 - DRPreview - DRLocal;
            }
        }
        #endregion

        #region Login
        /// <summary> The account's sign-in details, kept in the registry under RegLogin. </summary>
        protected abstract IDavAuth Auth { get; }
        protected abstract string RegLogin { get; }
        /// <summary> Whether Auth holds a sign-in, and the name shown for it. </summary>
        protected abstract bool IsAuthSet { get; }
        protected abstract string AuthName { get; }
        /// <summary> Asks the user to sign in into Auth; false when cancelled. </summary>
        protected abstract bool ShowLoginWnd(object wndOwner);

        /// <summary> Takes the sign-in saved in the registry, else (or when asked to show) the login window's, and saves it. </summary>
        protected override bool LoginExec(object wndOwner, ELoginFlags eFlags)
        {
            bool bResult = false;
            try
            {
                bool bSaved = false;
                // _FlagShow asks for the login window.
                bool bShow = (eFlags & ELoginFlags._FlagShow) != 0;
                // _FlagInit loads a sign-in only when the registry holds one. The loaded sign-in
                // counts only if IsAuthSet is true afterwards.
                if ((eFlags & ELoginFlags._FlagInit) != 0 && Auth.IsRegSaved(Globals.Options.RegPath, RegLogin))
                {
                    Auth.RegLoad(Globals.Options.RegPath, RegLogin);
                    bSaved = IsAuthSet;
                }
                // _FlagIfEmpty suppresses the window when a usable saved sign-in was just loaded.
                if (bShow && bSaved && (eFlags & ELoginFlags._FlagIfEmpty) != 0)
                    bShow = false;
                // A sign-in entered in the window is saved only when the window succeeds. Without
                // the window, the result is whether a usable saved sign-in was loaded.
                if (bShow)
                {
                    bResult = ShowLoginWnd(wndOwner);
                    if (bResult)
                        Auth.RegSave(Globals.Options.RegPath, RegLogin);
                }
                else
                    bResult = bSaved;
                // The displayed name comes from AuthName, and no hash is passed alongside it.
                if (bResult)
                    SetLoginName(AuthName, null);
            }
            catch (Exception e)
            {
                // Any failure, including a registry error, is logged and reported as not signed
                // in.
                Globals.Log.Error(GetType().Name + ".LoginExec", e);
                bResult = false;
            }
            return bResult;
        }

        /// <summary> Forgets the sign-in, in the registry too when it was saved there. </summary>
        protected override void LogoutExec()
        {
            try
            {
                Auth.Clear();
                // The registry entry is overwritten with the cleared sign-in only when one exists,
                // so logout never creates a new entry.
                if (Auth.IsRegSaved(Globals.Options.RegPath, RegLogin))
                    Auth.RegSave(Globals.Options.RegPath, RegLogin);
            }
            catch (Exception e)
            {
                Globals.Log.Error(GetType().Name + ".LogoutExec", e);
            }
        }
        #endregion

        #region  Private properties, methods

        /// <summary>
        /// Releases CardDav provider
        /// </summary>
        protected override void    Release()
        {
            // Writer before reader. Nulling each field lets Release run repeatedly and lets
            // EnsureReader or EnsureWriter create new objects later.
            if (m_writer != null)   { Globals.ReleaseComObject(m_writer); m_writer = null; }
            if (m_reader != null)   { Globals.ReleaseComObject(m_reader); m_reader = null; }
        }
        protected static HttpStatusCode? HResult2Httpcode(int hr)
        {
            // Reads an HRESULT whose bits include 0x80190000 as carrying an HTTP status in its low
            // 16 bits. For example, 0x80190191 gives 0x191 = 401, Unauthorized. Any other value
            // gives null.
            return (((hr & 0x80190000) == 0x80190000) ? (HttpStatusCode?)((ushort)(hr & 0xFFFF)) : null);
        }
        #endregion

        #region IWizardServiceExport
        public override string[]    GetStoreIDs(out string[] arStoreNames)
        {
           // A CardDAV account is exposed as one store. ExportCards_Run asserts that this is the
           // only ID it receives.
           arStoreNames = new string[] { "CardDav" };
           return new string[] { CARDAV_DEFAULT_STORE_ID };
        }
        /// <summary>
        /// Saves cards to external collection. PROGRESS
        /// </summary>
        protected override bool            ExportCards_Run(string[] arStoreIDs, ECardVersion eVersion, TextEncoding oEncoding, int cMaxContacts)
        {
            bool    bResult                 = false;
            CardDav4Team.CardDavContacts
                    oContacts               = null;
            CardDav4Team.CardDavContacts
                    oContactGroups          = null;
            
            // cMaxContacts is only logged; no limit is applied to the download.
            if (cMaxContacts >= 0)  Globals.Log.Warning2("WizardServiceCardDav.ExportCards_Run", "FreeLimits by contact count is not implemented for CardDAV");
            // arStoreIDs is only checked, never used: the run always exports the default store,
            // and null skips the check.
            if (arStoreIDs != null) Globals.Log.Assert(arStoreIDs.Length == 1 && arStoreIDs[0] == CARDAV_DEFAULT_STORE_ID, "WizardServiceCardDav.ExportCards_Run", "arStoreIDs");
            // Clearing first makes the store added below the only and last one, which the abort
            // path removes with RemoveAt(Count-1).
            ExportedCardsEx.Stores.Clear();
            try
            {                
                byte[]              arCards     = null;
                ProgressState                   = EProgressState.Exporting;
                m_bReadingAborting              = false;
                // StatsExportDav is needed because the photo callbacks and CalcExportProgress cast
                // the stats to it. The callbacks fill in Selected, Exported and Photos.
                m_oExporting                    = new CExportedCardsStore(CARDAV_DEFAULT_STORE_ID, null, null, eVersion, oEncoding, new StatsExportDav());
                this.ExportedCardsEx.Stores.Add(m_oExporting);
                EnsureReader();
                // The reader calls back into this object during this call, so m_oExporting must
                // already be set. The flags request exportable vCards only, together with their
                // photos.
                m_reader.ReadContactsEx(out oContacts, out oContactGroups, this, ECardDavReaderFlags.ToExportVCardsOnly | ECardDavReaderFlags.ToDonwloadVCardPhotos, null);
				// Groups and contacts each become one byte array. A null collection gives a null
				// array.
				if (oContactGroups != null)
					m_arExportedGroupCards = (byte[])oContactGroups.GetVCardsAsBinary(false, true);
				else
					m_arExportedGroupCards = null;
				if (oContacts != null)
					arCards = (byte[])oContacts.GetVCardsAsBinary(false, true);
				else
					arCards = null;
				m_oExporting.SetSelected(arCards, null);
                bResult                         = true;
                // Reports completion even when the reader already reported 1.0 from OnDownloadEnd.
                if (m_onProgress != null) m_onProgress.OnProgress(this, 1.0);
            }
            catch(Exception ex)
            {
                var     ex2     = ex as COMException;
                int     hr      = ex2 != null ? ex2.ErrorCode : 0;
                var     eHttp   = HResult2Httpcode(hr);
                bool    bAbort  = (hr == DAV_E_REQUEST_ABORTED);
                // 401 or 403 means the server refused the sign-in. Like an abort, this is not
                // logged as an error.
                bool    bLogin  = (eHttp.HasValue && (eHttp.Value == HttpStatusCode.Unauthorized || eHttp.Value == HttpStatusCode.Forbidden));
                if (!bAbort && !bLogin) Globals.Log.Error("WizardServiceCardDav.ExportCards_Run", ex);
                // m_oExporting is null if the failure happened before or inside its construction.
                if (m_oExporting != null)
                {
                    m_oExporting.Stats.Exported = 0;
                    // On abort, everything not already failed counts as skipped, e.g. Selected 200
                    // and Errors 3 give Skipped 197, and the store is removed from the result.
                    if (bAbort)
                    {   m_oExporting.Stats.Skipped  = (m_oExporting.Stats.Selected - m_oExporting.Stats.Errors);
                        ExportedCardsEx.Stores.RemoveAt(ExportedCardsEx.Stores.Count-1); //remove
                    } else
                    {   m_oExporting.Stats.Errors   = (m_oExporting.Stats.Selected - m_oExporting.Stats.Skipped);
                        if (bLogin)
                        {   m_oExporting.Stats.FatalErrors = EFatalError.UnAuthorized;
                        } else
                        {   if (!CheckInternet.IsAvailable())   m_oExporting.Stats.FatalErrors = EFatalError.NoInternet;
                        }
                    }
                }
				// A failed run leaves no group data from a partial download.
				m_arExportedGroupCards = null;
            } finally
            {
                // Runs after success and failure alike. Releasing the reader here means every
                // export starts with a new one from EnsureReader.
                ProgressState           = EProgressState.None;
                m_bReadingAborting      = false;
                m_oExporting            = null;
                //
                if (oContacts      != null) { Globals.ReleaseComObject(oContacts); oContacts = null; }
                if (oContactGroups != null) { Globals.ReleaseComObject(oContactGroups); oContactGroups = null; }
                if (m_reader       != null) { Globals.ReleaseComObject(m_reader); m_reader = null; }
            }
            return bResult;
        }
        /// <summary>
        /// Converts the base stats to StatsExportDav when needed; that copy starts with 0 photos.
        /// </summary>
        protected override StatsExport ExportCards_GetStats()
        {
            var     stats = base.ExportCards_GetStats();
            StatsExportDav statsDav = stats as StatsExportDav;
            if (statsDav == null)   statsDav = new StatsExportDav(stats);
            // Photos from the stores are added only when there are more than two stores. Otherwise
            // the photo count of the stats above is returned unchanged.
            if (ExportedCardsEx != null && ExportedCardsEx.StoresCount > 2)
            {
                foreach (var store in this.ExportedCardsEx.Stores)
                {
                    StatsExportDav    storeStatsDav = (StatsExportDav)store.Stats;
                    if (storeStatsDav != null) statsDav.Photos += storeStatsDav.Photos;
                }
            }
            return statsDav;
        }
        #endregion
        #region IWizardServiceImport
        public override bool               ImportCards(byte[] arCards, EDuplicateResolution eDR, int cStatsSelected)
        {
            // Resets the counts before anything can fail, so an early return still leaves clean
            // stats with Selected set.
            ImportStats.Clear();
            ImportStats.Selected = cStatsSelected;
            // Saved for the upload progress calculation, which weights its phases by duplicate
            // mode.
            m_eDR = eDR;

            // Empty input returns false before ProgressState changes and before any writer is
            // created.
            if (arCards == null || arCards.GetLength(0) == 0) { Globals.Log.Assert(false, "WizardServiceCardDav.ImportCards", "1"); return false; }
            // A run already in progress is only asserted; the import still proceeds.
            if (this.ProgressState != EProgressState.None) Globals.Log.Assert(false, "WizardServiceCardDav.ImportCards", "ProgressState == EProgressState.None");
            try
            {
                ProgressState                       = EProgressState.Importing;
                m_bWritingAborting                  = false;
                // SkippedDups is set later by OnDRLocalEnd from the local duplicate pass.
                ImportStatsDav.SkippedDups          = 0; //промежуточные результаты удаления дубликатов
                EnsureWriter();
                // Blocks while the writer uploads and calls back through ICardDavWriterProgress.
                // eDR is converted to the writer's own enum, and a null group sends null for both
                // UID and name.
                m_writer.WriteContactsEx((System.Array)arCards, null, eDR.ToCardDavEnum(), m_dstCardGroup == null ? null : m_dstCardGroup.UID, m_dstCardGroup == null ? null : m_dstCardGroup.Name, true, this);
            } catch(Exception ex)
            {
                var     ex2     = ex as COMException;
                int     hr      = ex2 != null ? ex2.ErrorCode : 0;
                var     eHttp   = HResult2Httpcode(hr);
                bool    bAbort  = (hr == DAV_E_REQUEST_ABORTED);
                bool    bLogin  = (eHttp.HasValue && (eHttp.Value == HttpStatusCode.Unauthorized || eHttp.Value == HttpStatusCode.Forbidden));
                if (!bAbort && !bLogin) Globals.Log.Error("WizardServiceCardDav.ImportCards", ex);
                // On abort, the rest counts as skipped: Selected 100, Imported 40 and Errors 2
                // give Skipped 58. Otherwise the rest counts as errors, and the fatal error is
                // chosen as in the export run.
                if (bAbort)
                {   ImportStatsDav.Skipped  = (ImportStatsDav.Selected - ImportStatsDav.Imported - ImportStatsDav.Errors);
                } else
                {   ImportStatsDav.Errors   = (ImportStatsDav.Selected - ImportStatsDav.Imported - ImportStatsDav.Skipped);
                    if (bLogin)
                    {   ImportStatsDav.FatalErrors = EFatalError.UnAuthorized;
                    } else
                    {   if (!CheckInternet.IsAvailable())   ImportStatsDav.FatalErrors = EFatalError.NoInternet;
                    }
                }
                // Any failure returns false, even after a partial upload; Imported keeps the count
                // reached so far.
                return false;
            } finally
            {
                ProgressState                       = EProgressState.None;
                m_bWritingAborting                  = false;
                // The writer is released on every path, so the next import calls EnsureWriter for
                // a new one.
                if (m_writer != null) { Globals.ReleaseComObject(m_writer); m_writer = null; }
            }
            return true;
        }
        #endregion
        #region  Progress

        /// <summary>
        /// Weighted sum of the contact share and the photo share. For example, Selected 200,
        /// cContacts 100, Photos 10 and cPhotos 5 give 0.5 × 0.9 + 0.5 × 0.1 = 0.5. A zero divisor
        /// makes its share 0.
        /// </summary>
        private double  CalcExportProgress(int cContacts, int cPhotos = 0)
        {
            double      dResult = 0;
            StatsExportDav statsDav = (m_oExporting != null) ? m_oExporting.Stats as StatsExportDav : null;
            if (statsDav == null)
            {   Globals.Log.Assert(false, WizardServiceCardDav.MODULENAME, "318"); 
            } else
            {   double  dContactsLoaded = (statsDav.Selected <= 0) ? 0 : (((double)cContacts) / (statsDav.Selected));
                double  dPhotosLoaded   = (statsDav.Photos <= 0) ? 0 : (((double)cPhotos) / (statsDav.Photos));
                dResult = (dContactsLoaded * ExportProgressSettings.ContactsDownload + dPhotosLoaded * ExportProgressSettings.PhotosDownload);
            }
            return dResult;
        }
        #region Reader
        void ICardDavReaderProgress.OnDownloadBegin()
        {
            if (m_onProgress != null) m_onProgress.OnProgress(this, 0);
        }
        /// <summary>
        /// The reader's announced count becomes Selected and Exported restarts at 0, so the
        /// progress here is the photo share, normally 0.
        /// </summary>
        void ICardDavReaderProgress.OnContactsDownloadBegin(int cContacts)
        {
            double  dProgress   = 0;
            if (m_oExporting == null || m_oExporting.Stats == null)
            {   Globals.Log.Assert(false, WizardServiceCardDav.MODULENAME, "341");
            } else
            {   m_oExporting.Stats.Exported = 0;
                m_oExporting.Stats.Selected = cContacts;
                dProgress   = CalcExportProgress(m_oExporting.Stats.Exported);
            }
			if (m_onProgress != null) m_onProgress.OnProgress(this, dProgress);
        }
        /// <summary>
        /// Selected is raised when the reader delivers more contacts than announced, which keeps
        /// the contact share at or below its weight.
        /// </summary>
        void ICardDavReaderProgress.OnContactsDownloadProgress(int cDownloadedContacts, int cDowloadedBytes)
        {
            double  dProgress   = 0;
            if (m_oExporting == null || m_oExporting.Stats == null)
            {   Globals.Log.Assert(false, WizardServiceCardDav.MODULENAME, "356");
            } else
            {   m_oExporting.Stats.Exported = cDownloadedContacts;
                if (m_oExporting.Stats.Selected < cDownloadedContacts)  m_oExporting.Stats.Selected = cDownloadedContacts;
                dProgress   = CalcExportProgress(m_oExporting.Stats.Exported);
            }
			if (m_onProgress != null) m_onProgress.OnProgress(this, dProgress);
        }
        /// <summary>
        /// The final count is treated like a last progress step.
        /// </summary>
        void ICardDavReaderProgress.OnContactsDownloadEnd(int cDownloadedContacts)
        {
            double  dProgress   = 0;
            if (m_oExporting == null || m_oExporting.Stats == null)
            {   Globals.Log.Assert(false, WizardServiceCardDav.MODULENAME, "372");
            } else
            {   m_oExporting.Stats.Exported = cDownloadedContacts;
                if (m_oExporting.Stats.Selected < cDownloadedContacts)  m_oExporting.Stats.Selected = cDownloadedContacts;
                dProgress   = CalcExportProgress(m_oExporting.Stats.Exported);
            }
			if (m_onProgress != null) m_onProgress.OnProgress(this, dProgress);
        }
        /// <summary>
        /// The announced photo count becomes the photo divisor. The progress keeps the contact
        /// share already reached and adds nothing for photos yet.
        /// </summary>
        void ICardDavReaderProgress.OnPhotosDownloadStart(int cPhotos)
        {
            double  dProgress   = 0;
            if (m_oExporting == null || !(m_oExporting.Stats is StatsExportDav))
            {   Globals.Log.Assert(false, WizardServiceCardDav.MODULENAME, "392");
            } else
            {   ((StatsExportDav)m_oExporting.Stats).Photos = cPhotos;
                dProgress = CalcExportProgress(m_oExporting.Stats.Exported);
            }
			if (m_onProgress != null) m_onProgress.OnProgress(this, dProgress);
        }
        /// <summary>
        /// iPhoto is zero-based: Photos is raised to iPhoto + 1 when the reader goes past the
        /// announced count, and photo iPhoto itself is not yet counted as done.
        /// </summary>
        void ICardDavReaderProgress.OnPhotoDownloadStart(int iPhoto)
        {
            double  dProgress   = 0;
            if (m_oExporting == null || !(m_oExporting.Stats is StatsExportDav))
            {   Globals.Log.Assert(false, WizardServiceCardDav.MODULENAME, "406");
            } else
            {   if ((m_oExporting.Stats as StatsExportDav).Photos <= iPhoto)  (m_oExporting.Stats as StatsExportDav).Photos = iPhoto + 1;
                dProgress   = CalcExportProgress(m_oExporting.Stats.Exported, iPhoto);
			}
			if (m_onProgress != null) m_onProgress.OnProgress(this, dProgress);
        }
        /// <summary>
        /// The byte count is ignored, so progress only moves from photo to photo.
        /// </summary>
        void ICardDavReaderProgress.OnPhotoDownloadProgress(int iPhoto, int cbBytes)
        {
            double  dProgress   = 0;
            if (m_oExporting == null || !(m_oExporting.Stats is StatsExportDav))
            {   Globals.Log.Assert(false, WizardServiceCardDav.MODULENAME, "421");
            } else
            {   if ((m_oExporting.Stats as StatsExportDav).Photos <= iPhoto)  (m_oExporting.Stats as StatsExportDav).Photos = iPhoto + 1;
                dProgress   = CalcExportProgress(m_oExporting.Stats.Exported, iPhoto);
            }
            if (m_onProgress != null) m_onProgress.OnProgress(this, dProgress);
        }
        /// <summary>
        /// A finished photo counts as done, including a failed one, since hr is ignored. With 10
        /// photos, iPhoto 4 gives 5/10 of the photo share.
        /// </summary>
        void ICardDavReaderProgress.OnPhotoDownloadEnd(int iPhoto, int hr)
        {
            double  dProgress   = 0;
            if (m_oExporting == null || !(m_oExporting.Stats is StatsExportDav))
            {   Globals.Log.Assert(false, WizardServiceCardDav.MODULENAME, "436");
            } else
            {   if ((m_oExporting.Stats as StatsExportDav).Photos <= iPhoto)  (m_oExporting.Stats as StatsExportDav).Photos = iPhoto + 1;
                dProgress   = CalcExportProgress(m_oExporting.Stats.Exported, iPhoto + 1);
            }
			if (m_onProgress != null) m_onProgress.OnProgress(this, dProgress);
        }
        /// <summary>
        /// cErrors is not recorded. Photos only grows to cPhotos, never shrinks.
        /// </summary>
        void ICardDavReaderProgress.OnPhotosDownloadEnd(int cPhotos, int cErrors)
        {
            double  dProgress   = 0;
            if (m_oExporting == null || !(m_oExporting.Stats is StatsExportDav))
            {   Globals.Log.Assert(false, WizardServiceCardDav.MODULENAME, "451");
            } else
            {   if ((m_oExporting.Stats as StatsExportDav).Photos < cPhotos)  (m_oExporting.Stats as StatsExportDav).Photos = cPhotos;
                dProgress   = CalcExportProgress(m_oExporting.Stats.Exported, cPhotos);
            }
            if (m_onProgress != null) m_onProgress.OnProgress(this, dProgress);
        }
        void ICardDavReaderProgress.OnDownloadEnd()
        {
            if (m_onProgress != null) m_onProgress.OnProgress(this, 1.0);
        }
        /// <summary>
        /// Called while the reader waits on the server. This is where a cancel request from the
        /// progress sink becomes an Abort on the reader; an exception from Abort is logged, not
        /// rethrown.
        /// </summary>
        void ICardDavReaderProgress.OnWaitResponse()
        {
            if (m_onProgress != null && m_onProgress.IsCancelling())
            {   if (m_bReadingAborting == false)
                {   m_bReadingAborting = true;
                    try { m_reader.Abort(); } catch (Exception ex) { Globals.Log.Error("WizardServiceCardDav.ICardDavReaderProgress.OnWaitResponse", ex); }
                }
            }
        }
        #endregion
        #region Writer
        /// <summary>
        /// Progress through the server-side duplicate preview runs from 0 up to the DRPreview
        /// weight. For example, 50 of 200 server contacts gives 0.25 × 0.2 = 0.05. The assert
        /// records that this phase is not expected with TransferAll.
        /// </summary>
        private double  CalcImportProgress4DRPreview(int cDownloaded)
        {
            double  dDRPreviewLoaded    = (ImportStatsDav.ServerContacts <= 0) ? 0 : (((double)cDownloaded) / (ImportStatsDav.ServerContacts));
            double  dResult             = dDRPreviewLoaded * ImportProgressSettings.DRPreview;
            Globals.Log.Assert(m_eDR != EDuplicateResolution.TransferAll, "WizardServiceCardDav.CalcImportProgress4DRPreview", "DR");
            return dResult;
        }
        /// <summary>
        /// The local duplicate pass starts where the preview ends: DRPreview plus a share of
        /// DRLocal. iCur is zero-based, hence iCur + 1, and cMax 0 gives just DRPreview.
        /// </summary>
        private double  CalcImportProgress4DRLocal(int iCur, int cMax)
        {
            double  dDRLocal            = (cMax <= 0) ? 0 : (((double)(iCur+1)) / (cMax));
            double  dResult             = ImportProgressSettings.DRPreview + dDRLocal * ImportProgressSettings.DRLocal;
            Globals.Log.Assert(m_eDR != EDuplicateResolution.TransferAll, "WizardServiceCardDav.CalcImportProgress4DRLocal", "DR");
            return dResult;
        }
        private double  CalcImportProgress4Upload(int cContactsProcessed)
        {
            // Skipped contacts count as processed. For example, Selected 50, Skipped 10 and 20
            // processed give 0.6, which becomes 0.2 + 0.6 × 0.8 = 0.68 in the duplicate modes and
            // 0.6 under TransferAll.
            double  dUploaded   = (ImportStatsDav.Selected <= 0) ? 0 : (((double)cContactsProcessed + ImportStatsDav.Skipped) / ImportStatsDav.Selected);
            double  dResult     = 0;
            switch (m_eDR)
            {   case EDuplicateResolution.TransferAll:
                    dResult     = dUploaded;
                    break;
                case EDuplicateResolution.KeepNewest:
                case EDuplicateResolution.DoNotImport:
                    dResult     = (1.0 - ImportProgressSettings.Upload) + dUploaded * ImportProgressSettings.Upload;
                    break;
                default:
                    Globals.Log.Assert(false, "WizardServiceCardDav.CalcImportProgress4Upload", "DR");
                    dResult     = 0;
                    break;
            }
            return dResult;
        }
        void ICardDavWriterProgress.OnUploadBegin()
        {
            if (m_onProgress != null) m_onProgress.OnProgress(this, 0);
        }
        void ICardDavWriterProgress.OnDRPreviewBegin(int cServerContacts)
        {
            // The server count from here is the divisor for the preview progress.
            ImportStatsDav.ServerContacts       = cServerContacts;
            if (m_onProgress != null) m_onProgress.OnProgress(this, CalcImportProgress4DRPreview(0));
        }
        void ICardDavWriterProgress.OnDRPreviewProgress(int cDowloadedServerContacts, int cDowloadedBytes)
        {
            // Raised when the writer reads more than it announced, which keeps the preview share
            // at or below its weight.
            if (ImportStatsDav.ServerContacts < cDowloadedServerContacts)   ImportStatsDav.ServerContacts = cDowloadedServerContacts;
            if (m_onProgress != null) m_onProgress.OnProgress(this, CalcImportProgress4DRPreview(cDowloadedServerContacts));
            
        }
        void ICardDavWriterProgress.OnDRPreviewEnd(int cDowloadedServerContacts)
        {
            if (ImportStatsDav.ServerContacts != cDowloadedServerContacts)  ImportStatsDav.ServerContacts = cDowloadedServerContacts;
            if (m_onProgress != null) m_onProgress.OnProgress(this, CalcImportProgress4DRPreview(cDowloadedServerContacts));
        }
        void ICardDavWriterProgress.OnDRLocalBegin(int cServerContacts, int cUploadingBeforeDR)
        {
            // Selected is replaced by the writer's count before duplicate removal, which can
            // differ from the cStatsSelected given to ImportCards.
            ImportStatsDav.Selected             = cUploadingBeforeDR;
            if (ImportStatsDav.ServerContacts != cServerContacts)  ImportStatsDav.ServerContacts = cServerContacts;
            if (m_onProgress != null) m_onProgress.OnProgress(this, CalcImportProgress4DRLocal(0, 0));
        }
        void ICardDavWriterProgress.OnDRLocalProgress(int iCur, int cMax)
        {
            if (m_onProgress != null) m_onProgress.OnProgress(this, CalcImportProgress4DRLocal(iCur, cMax));
        }
        void ICardDavWriterProgress.OnDRLocalEnd(int cUploadingAfterDr)
        {
            if (ImportStatsDav.Selected < cUploadingAfterDr)    ImportStatsDav.Selected = cUploadingAfterDr;
            // Contacts dropped by the local pass count as skipped duplicates. For example, 120
            // before and 100 after give 20. With the (100, 100) call below, dDRLocal is 1.01,
            // which at the default DRLocal of 0 still yields 0.2.
            ImportStatsDav.SkippedDups          = (ImportStatsDav.Selected - cUploadingAfterDr);
            ImportStatsDav.Skipped              = (ImportStatsDav.Selected - cUploadingAfterDr);
            if (m_onProgress != null) m_onProgress.OnProgress(this, CalcImportProgress4DRLocal(100, 100));
        }
        void ICardDavWriterProgress.OnContactsUploadBegin(int cContacts)
        {
            if (ImportStatsDav.Selected < cContacts)    ImportStatsDav.Selected = cContacts;
            // Recomputed from Selected, so this replaces the value that OnDRLocalEnd set.
            ImportStatsDav.Skipped              = (ImportStatsDav.Selected - cContacts);
            if (m_onProgress != null) m_onProgress.OnProgress(this, CalcImportProgress4Upload(0));
        }
        void ICardDavWriterProgress.OnContactsUploadProgress(int iContact, int hrContact)
        {
            // Follows the HRESULT sign rule: 0 means imported, a positive value means skipped, and
            // a negative value means failed.
            if (hrContact == 0)         ImportStatsDav.Imported++;
            else if (hrContact > 0)     ImportStatsDav.Skipped++;
            else if (hrContact < 0)     ImportStatsDav.Errors++;
            if (m_onProgress != null) m_onProgress.OnProgress(this, CalcImportProgress4Upload(iContact));
        }
        void ICardDavWriterProgress.OnUploadEnd(int cItems, int cAdded, int cOverwrited, int cSkipped, int cErrors)
        {
            // The writer's totals replace the running counts. Overwritten contacts count as
            // imported.
            ImportStatsDav.Selected = cItems;
            ImportStatsDav.Imported = cAdded + cOverwrited;
            ImportStatsDav.Skipped  = cSkipped;
            ImportStatsDav.Errors   = cErrors;
            if (m_onProgress != null) m_onProgress.OnProgress(this, 1.0);
        }
        void ICardDavWriterProgress.OnWaitResponse()
        {
            // Same cancellation handoff as the reader's OnWaitResponse, in one condition.
            if (m_onProgress != null && m_onProgress.IsCancelling() && m_bWritingAborting == false)
            {   m_bWritingAborting = true;
                try { m_writer.Abort(); } catch (Exception ex) { Globals.Log.Error("WizardServiceCardDav.ICardDavWriterProgress.OnWaitResponse", ex); }
            }
        }
        #endregion
        #endregion
    }
	/// <summary>
	/// Adds no members to WizardServiceCsv; the constructor only calls the base one.
	/// </summary>
	class WizardServiceCsvRemap: WizardServiceCsv
	{
		public WizardServiceCsvRemap() : base() { }
	}
}
