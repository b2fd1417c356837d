/*
 * Keeps an in-memory tree of the mailbox's personal folders under the message folder root and
 * builds and updates it from Exchange Web Services folder-hierarchy sync results.
 * SyncPersonalFolders fetches changes either on the calling thread or on a worker thread while
 * Windows messages keep being pumped. It then applies creates, updates and deletes to a map keyed
 * by folder id and raises OnPersonalFolderChange for each change it applies. The server's sync
 * state token is kept so that later calls fetch only newer changes. ResetFolders clears the tree
 * and the token and records the current credentials hash, which IsValidFolders compares against.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using JaldaRel.IO;
using Microsoft.Exchange.WebServices.Data;
using System.Threading;
using System.Net;

namespace ZallaVo
{

    class SessionFolders
    {
        private const string MODULENAME = "SessionFolders";

        private Session m_session = null;
        /// <summary>
        /// Hash of the credentials at the last reset; IsValidFolders is true only while it equals
        /// the session's current credentials hash, so switching credentials invalidates the tree
        /// until ResetFolders runs again.
        /// </summary>
        private string m_sCredentialsHash = null;

        private SessionFolder m_fldRersonalRoot = null;
        /// <summary>
        /// Keyed by EWS UniqueId and includes the root itself; stays null until the first
        /// successful sync builds the root, and is set back to null by ResetFolders.
        /// </summary>
        private Dictionary<string, SessionFolder> m_mapPersonalFolders = null;
        /// <summary>
        /// Blank means the next sync starts from scratch, because SyncFolderHierarchy sends null to
        /// the server for a blank token.
        /// </summary>
        private string m_sPesonalSyncState = string.Empty;

        SessionFolder m_fldPublicRoot = null;

        public event OnPersonalFolderChangeHandler OnPersonalFolderChange;

        #region Private properties

        private Log Log { get { return m_session.Lib.Log; } }

        #endregion

        #region Public properties

        /// <summary>
        /// доступ к свойствам корневой папки personal
        /// </summary>
        public SessionFolder PesonalRoot { get { return m_fldRersonalRoot; } }
        /// <summary>
        /// доступ к свойствам корневой папки public
        /// </summary>
        public SessionFolder PublicRoot { get { return m_fldPublicRoot; } }

        #endregion

        /// <summary>
        /// Calls ResetFolders, which dereferences session.Credentials, so the credentials must
        /// already be set when this object is built.
        /// </summary>
        internal SessionFolders(Session session)
        {
            m_session = session;

            ResetFolders();
        }// constructor

        /// <summary>
        /// свойство, определяющее наличие проинициализированных папок для текущих credentials
        /// </summary>
        public bool IsValidFolders { get { return m_sCredentialsHash != null && m_session.Credentials != null && m_sCredentialsHash == m_session.Credentials.GetHash(); } }

        /// <summary>
        /// Ресетирует папки и запоминает хеш активных credentials
        /// </summary>
        public void ResetFolders()
        {
            m_sCredentialsHash = m_session.Credentials.GetHash();

            m_fldRersonalRoot = null;
            // Clearing the token together with the map forces a full hierarchy fetch, which the
            // root rebuild in SyncPersonalFolders depends on.
            m_sPesonalSyncState = string.Empty;
            m_mapPersonalFolders = null;

            m_fldPublicRoot = null;
        }// ResetFolders

        /// <summary>
        /// получение информации о папке по ее id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public SessionFolder PersonalFolder(string id)
        {
            SessionFolder fld = null;
            // Returns null both before the first sync (map is null) and for an unknown id; once
            // the map exists, a null id would make the dictionary throw.
            if (m_mapPersonalFolders != null && m_mapPersonalFolders.TryGetValue(id, out fld))
                return fld;

            return null;
        }// PersonalFolder

        #region Personal

        /// <summary>
        /// Делает полный SyncFolderHierarchy
        /// </summary>
        /// <returns>Возвращает код выполнения операции</returns>
        public HResult SyncPersonalFolders(ICardEwsProgressBase oProgress)
        {
            HResult hr = HResult.errUnknown;

            // Works on a local copy that is stored back only after all changes are applied, so any
            // early return leaves the saved token as it was.
            string sSyncFolderState = (m_sPesonalSyncState ?? string.Empty);
            Collection<SessionFolderChange> colChanges = null;
            // With no progress object the fetch blocks the caller; with one it runs on a worker
            // thread so cancellation can be polled.
            if (oProgress == null)
                hr = SyncFolderHierarchy(ref sSyncFolderState, out colChanges);
            else
                hr = SyncFolderHierarchyMT(ref sSyncFolderState, out colChanges, oProgress);

            if (hr != HResult.OK)
                return hr;
            if (colChanges == null || colChanges.Count == 0)
                return HResult.OK;

            // On the first sync the root id comes from the ParentId of the first change, which
            // must be a Create. Example: the first change creates folder X with ParentId R, so the
            // root becomes a folder with id R, class IPF.Note and CreateHierarchy rights.
            if (m_fldRersonalRoot == null)
            {
                SessionFolderChange fc = colChanges[0];
                if (fc.ChangeType != ChangeType.Create || fc.FolderProps == null || fc.FolderProps.ParentId == null)
                {
                    Log.Assert(false, "SessionFolders.SyncPersonalFolders", "FirstChange");
                    return HResult.errUnknown;
                }
                m_fldRersonalRoot = new SessionFolder(fc.FolderProps.ParentId, WellKnownFolderName.MsgFolderRoot);
                m_fldRersonalRoot.SetFolderClass("IPF.Note");
                m_fldRersonalRoot.SetEffectiveRights(EffectiveRights.CreateHierarchy);
                m_fldRersonalRoot.SetLoaded(true);

                // The root goes into the map at once so that Creates directly under it find their
                // parent.
                m_mapPersonalFolders = new Dictionary<string, SessionFolder>();
                m_mapPersonalFolders[m_fldRersonalRoot.Id] = m_fldRersonalRoot;
            }// if (m_fldRersonalRoot == null)

            foreach (SessionFolderChange fch in colChanges)
            {
                SessionFolder fld = null;
                SessionFolder fldPrev = null;
                SessionFolder fldParent = null;

                // Read-flag changes carry nothing about the hierarchy and are skipped.
                if (fch.ChangeType == ChangeType.ReadFlagChange) // throw the shit away
                {
                    Log.Info("SessionFolders.SyncPersonalFolders", "Skipping ReadFlagChange");
                    continue;
                }

                // fld is the known entry, fldPrev its current parent, and fldParent the parent the
                // server now reports; comparing the last two detects a move.
                m_mapPersonalFolders.TryGetValue(fch.FolderId, out fld);
                if (fld != null)
                    fldPrev = fld.ParentFolder;
                if (fch.FolderProps != null)
                    m_mapPersonalFolders.TryGetValue(fch.FolderProps.ParentId, out fldParent);

                switch (fch.ChangeType)
                {
                    case ChangeType.Delete:
                        // Unknown folders, folders with no parent and the root are logged and
                        // skipped instead of failing the whole sync.
                        if (fld == null || fldPrev == null || m_fldRersonalRoot == fld)
                        {
                            Log.Assert(false, "SessionFolders.SyncPersonalFolders", "Delete0");
                            continue;
                        }
                        m_mapPersonalFolders.Remove(fch.FolderId);
                        fldPrev.RemoveChildFolder(fch.FolderId);
                        if (OnPersonalFolderChange != null)
                            OnPersonalFolderChange(fch.FolderId, ChangeType.Delete);
                        break;
                    case ChangeType.Create:
                        // A duplicate Create or a parent not yet in the map is skipped, so a child
                        // listed before its parent in the change list is dropped.
                        if (fld != null || fldParent == null)
                        {
                            Log.Assert(false, "SessionFolders.SyncPersonalFolders", "Create0");
                            continue;
                        }
                        fld = new SessionFolder(fch.FolderProps.Id) ;
                        if (fch.FolderProps.WellKnownFolderName.HasValue)
                            fld.SetWellKnownFolderName(fch.FolderProps.WellKnownFolderName);
                        fld.SetHidden(fch.FolderProps.IsHidden);
                        fld.SetEffectiveRights(fch.FolderProps.EffectiveRights);
                        fld.SetFolderClass(fch.FolderProps.FolderClass);
                        fld.SetDisplayName(fch.FolderProps.DisplayName);
                        fld.SetLoaded(true);
                        fldParent.AddChildFolder(fld, true);
                        m_mapPersonalFolders[fld.Id] = fld;
                        if (OnPersonalFolderChange != null)
                            OnPersonalFolderChange(fld.Id, ChangeType.Create);
                        break;
                    case ChangeType.Update:
                        if (fld == null || fldPrev == null || fldParent == null)
                        {
                            Log.Assert(false, "SessionFolders.SyncPersonalFolders", "Update0");
                            continue;
                        }
                        if (m_fldRersonalRoot == fld)
                        {
                            Log.Warning("SessionFolders.SyncPersonalFolders", "Ingnoring IPMRoot folder change");
                            continue;
                        }
                        if (fch.FolderProps.WellKnownFolderName.HasValue)
                            fld.SetWellKnownFolderName(fch.FolderProps.WellKnownFolderName);
                        fld.SetHidden(fch.FolderProps.IsHidden);
                        fld.SetEffectiveRights(fch.FolderProps.EffectiveRights);
                        fld.SetFolderClass(fch.FolderProps.FolderClass);
                        fld.SetDisplayName(fch.FolderProps.DisplayName);
                        fld.SetLoaded(true);

                        // Same parent means only properties changed; a different parent means a
                        // move, done as detach plus attach, and listeners get Update in both
                        // cases.
                        if (fldPrev.Id == fldParent.Id)
                        {
                            // update folder
                            if (OnPersonalFolderChange != null)
                                OnPersonalFolderChange(fld.Id, ChangeType.Update);
                        }// if (fldPrev.Id == fldParent.Id)
                        else
                        {
                            // sort of delete+create
                            fldPrev.RemoveChildFolder(fld.Id);
                            fldParent.AddChildFolder(fld, true);
                            if (OnPersonalFolderChange != null)
                                OnPersonalFolderChange(fld.Id, ChangeType.Update);
                        }// if (fldPrev.Id <> fldParent.Id)
                        break;
                    // Any other change type is logged and ignored.
                    default:
                        Log.Assert(false, "SessionFolders.SyncPersonalFolders", "ChangeType");
                        break;
                }// switch (fch.ChangeType)
            }// foreach (SessionFolderChange fch in colChanges)

            // Reached only after the loop has run, so the token moves forward even when some
            // individual changes were skipped above.
            m_sPesonalSyncState = sSyncFolderState;

            return HResult.OK;
        }// SyncPersonalFolders

        /// <summary>
        /// Starts the fetch on a new thread and polls Join every 1 ms, pumping Windows messages
        /// between polls. On cancel it aborts the worker once (the flag prevents repeats) and keeps
        /// waiting until the thread has ended.
        /// </summary>
        private HResult SyncFolderHierarchyMT(ref string sSyncFolderState, out Collection<SessionFolderChange> colChanges, ICardEwsProgressBase oProgress)
        {
            Thread oThreadMT = new Thread(new ParameterizedThreadStart(SyncFolderHierarchyMT_ThreadProc));
            // This holder is the only state the two threads share; it is read only after Join
            // returns true, when the worker has finished writing it.
            TSyncFolderHierarchyMT t = new TSyncFolderHierarchyMT(sSyncFolderState);
            bool bAbortProcessed = false;

            oThreadMT.Start(t);
            while (!oThreadMT.Join(1))
            {
                Application.DoEvents();
                if (oProgress != null && !bAbortProcessed && oProgress.IsCardEwsCancelled())
                {
                    oThreadMT.Abort();
                    bAbortProcessed = true;
                }// if (oProgress != null && !bAbortProcessed && oProgress.IsCardEwsCancelled())
            }// while (!oThreadMT.Join(1))

            sSyncFolderState = t.sSyncFolderState;
            colChanges = t.colChanges;
            return t.hrResult;
        }// SyncFolderHierarchyMT

        /// <summary>
        /// Carries the token in and the token, changes and result code out of the worker thread.
        /// </summary>
        private class TSyncFolderHierarchyMT
        {
            public string sSyncFolderState = null;
            public Collection<SessionFolderChange> colChanges = null;
            /// <summary>
            /// Stays errUnknown if the worker ends without assigning a result.
            /// </summary>
            public HResult hrResult = HResult.errUnknown;

            public TSyncFolderHierarchyMT(string sSyncFolderState)
            {
                this.sSyncFolderState = sSyncFolderState;
            }
        }// class TSyncFolderHierarchyMT

        /// <summary>
        /// On .NET Framework a ThreadAbortException is raised again at the end of the inner catch
        /// in SyncFolderHierarchy, so the abort is caught here again and the result becomes Abort.
        /// </summary>
        private void SyncFolderHierarchyMT_ThreadProc(object p_)
        {
            TSyncFolderHierarchyMT t = (TSyncFolderHierarchyMT)p_;
            try
            {
                t.hrResult = SyncFolderHierarchy(ref t.sSyncFolderState, out t.colChanges);
            }
            catch (ThreadAbortException)
            {
                t.hrResult = HResult.Abort;
            }
            catch (Exception ex)
            {
                t.hrResult = HResult.errUnknown;
                Log.Error("SessionFolders.SyncFolderHierarchyMT_ThreadProc", ex);
            }
            finally
            {
                // Runs on every exit path and passes this worker's managed thread id so the
                // session can release what it holds for that thread.
                m_session.FreeService(Thread.CurrentThread.ManagedThreadId);
            }
        }// SyncFolderHierarchyMT_ThreadProc

        /// <summary>
        /// Plain copy of the folder properties this class uses, so change records hold no EWS
        /// Folder objects.
        /// </summary>
        private class SessionFolderProps
        {
            public string Id = null;
            public string ParentId = null;
            public WellKnownFolderName? WellKnownFolderName = null;
            public EffectiveRights EffectiveRights = EffectiveRights.None;
            public bool IsHidden = false;
            public string FolderClass = null;
            public string DisplayName = null;

            public static SessionFolderProps CreateFrom(Folder f)
            {
                return new SessionFolderProps() {
                    Id = f.Id.UniqueId
                    , ParentId = f.ParentFolderId.UniqueId
                    , DisplayName = f.DisplayName
                    , WellKnownFolderName = f.WellKnownFolderName
                    , EffectiveRights = f.EffectiveRights
                    , IsHidden = Tools.GetAttrHidden(f.ExtendedProperties)
                    , FolderClass = f.FolderClass
                };
            }// CreateFrom
        }// class SessionFolderProps

        /// <summary>
        /// FolderProps is null when the EWS change carries no Folder object, only an id.
        /// </summary>
        private class SessionFolderChange
        {
            public ChangeType ChangeType = ChangeType.Create;
            public string FolderId = null;
            public SessionFolderProps FolderProps = null;

            public static SessionFolderChange CreateFrom(FolderChange folderChange)
            {
                return new SessionFolderChange() {
                        ChangeType = folderChange.ChangeType
                        , FolderId = folderChange.FolderId.UniqueId
                        , FolderProps = folderChange.Folder == null ? null : SessionFolderProps.CreateFrom(folderChange.Folder)
                };
            }// CreateFrom
        }// SessionFolderChange

        /// <summary>
        /// Calls the server repeatedly, passing the latest token each time, until
        /// MoreChangesAvailable is false, and appends each batch to one result collection. Starting
        /// with moreChanges null forces the first call.
        /// </summary>
        private HResult SyncFolderHierarchy(ref string sSyncFolderState, out Collection<SessionFolderChange> colResult)
        {
            colResult = null;
            Log.TimingStart();
            try
            {
                ExchangeService service = m_session.GetService();

                ChangeCollection<FolderChange> moreChanges = null;
                while (moreChanges == null || moreChanges.MoreChangesAvailable)
                {
                    Collection<SessionFolderChange> col = null;
                    string sSyncState = null;

                    moreChanges = service.SyncFolderHierarchy(
                                        new FolderId(WellKnownFolderName.MsgFolderRoot)
                                        , new PropertySet(BasePropertySet.FirstClassProperties, new PropertyDefinitionBase[] { Tools.prAttrHidden })
                                        , string.IsNullOrWhiteSpace(sSyncFolderState) ? null : sSyncFolderState
                                    );
                    sSyncState = moreChanges.SyncState;

                    col = new Collection<SessionFolderChange>();

                    foreach (FolderChange fc in moreChanges)
                    {
                        col.Add(SessionFolderChange.CreateFrom(fc));
                    }// foreach (FolderChange fc in moreChanges)

                    // The token advances after each batch. If a later batch throws, the caller
                    // gets an error code and SyncPersonalFolders discards everything fetched.
                    sSyncFolderState = sSyncState;

                    // After the first batch colResult is never null, so a sync with no changes
                    // yields an empty collection.
                    if (colResult == null)
                        colResult = col;
                    else
                        foreach (SessionFolderChange fc in col)
                            colResult.Add(fc);
                }// while (moreChanges == null || moreChanges.MoreChangesAvailable)
                return HResult.OK;
            }
            catch (ThreadAbortException)
            {
                return HResult.Abort;
            }
            catch (Exception ex)
            {
                // HTTP 401 maps to errUnauthorized without logging; every other failure is logged
                // and maps to errUnknown.
                if ((ex is ServiceRequestException && Tools.ServiceRequestException_ResponseCode((ServiceRequestException)ex) == HttpStatusCode.Unauthorized))
                    return HResult.errUnauthorized;

                Log.Error("SessionFolders.SyncFolderHierarchy", ex);
                return HResult.errUnknown;
            }
            finally
            {
                // Closes the timing that was started above on every exit path, including an abort.
                Log.TimingEnd("SessionFolders.SyncFolderHierarchy", "SyncFolderHierarchy");
            }
        }// SyncFolderHierarchy

        #endregion

        #region Debug

        /// <summary>
        /// Формат папки в виде строки, все что можно
        /// </summary>
        public string ToDebugString()
        {
            // Joins the personal and public dumps with a newline and returns an empty string when
            // neither root has been built.
            string sResult = string.Empty;

            if (m_fldRersonalRoot != null)
                sResult += (sResult.Length > 0 ? "\n" : "") + m_fldRersonalRoot.ToDebugString(true);

            if (m_fldPublicRoot != null)
                sResult += (sResult.Length > 0 ? "\n" : "") + m_fldPublicRoot.ToDebugString(true);

            return sResult;
        }// ToDebugString

        #endregion
    }// class SessionFolders
}
