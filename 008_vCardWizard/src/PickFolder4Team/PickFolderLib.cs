/*
 * Wraps the native PickFolder4Team.dll folder picker so managed code can pass and receive folders
 * as ID pairs or RDOFolder objects. InitLib gets a library handle on first use and keeps it until
 * DoneLib or Dispose. Both PickFolder overloads and the RDOFolder PickFolders overload all end in
 * the FolderID PickFolders, which creates a picker instance, seeds its selection, runs the modal
 * dialog, and reads the chosen folders back through reused unmanaged buffers. While a dialog is
 * open, two dictionaries keyed by the picker instance handle link it to its window and to the
 * caller's callbacks; a finally block removes both entries. Failures are reported through the
 * virtual logger hooks and end in null or false rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows;
using Redemption;

namespace PickFolder4Team
{
    /// <summary>
    /// One object owns at most one native library handle at a time; every picker call needs InitLib
    /// to have succeeded, and each public picking method calls it itself.
    /// </summary>
    class PickFolderLib: IDisposable
    {
        //*** [begin] PickFolder4Team.dll methods ***********
        [DllImport(DLL_NAME)]
        static extern int PickFolderLib_Init(
            ref IntPtr hLib,
            [MarshalAs(UnmanagedType.LPWStr)] string szwProductCode,
            [MarshalAs(UnmanagedType.LPWStr)] string szwLangID,
            [MarshalAs(UnmanagedType.LPWStr)] string szwFileMask,
            int bLog
        );

        /// <summary>
        /// Same as PickFolderLib_Init, but it also takes a log name extension; InitLib picks this
        /// entry point only when that extension is non-empty.
        /// </summary>
        [DllImport(DLL_NAME)]
        static extern int PickFolderLib_Init2(
            ref IntPtr hLib,
            [MarshalAs(UnmanagedType.LPWStr)] string szwProductCode,
            [MarshalAs(UnmanagedType.LPWStr)] string szwLangID,
            [MarshalAs(UnmanagedType.LPWStr)] string szwFileMask,
            int bLog,
            [MarshalAs(UnmanagedType.LPWStr)] string szwLogNameExt
            );

        [DllImport(DLL_NAME)]
        static extern int PickFolderLib_Done(
            IntPtr hLib
        );

        /// <summary>
        /// A null entry ID and store ID, as PickFolders passes when it has no starting folder,
        /// create a picker with nothing preselected.
        /// </summary>
        [DllImport(DLL_NAME)]
        static extern int PickFolder_Create(
            IntPtr hLib,                        // [in] library handle
            ref IntPtr phPickFolder,            // [out] pointer to handle of PF4T instance
            RDOSession oRDOSession,             // [in] RDOSession instance
            [MarshalAs(UnmanagedType.I4)]EPickFolderFlags nFlags,              // [in] see EPickFolderFlags enum
            [MarshalAs(UnmanagedType.LPWStr)] string szEntryID,
            [MarshalAs(UnmanagedType.LPWStr)] string szStoreID
        );

        [DllImport(DLL_NAME)]
        static extern int PickFolder_SetSelFolder(
            IntPtr hPickFolder,
            [MarshalAs(UnmanagedType.LPWStr)] string szEntryID,
            [MarshalAs(UnmanagedType.LPWStr)] string szStoreID
        );

        [DllImport(DLL_NAME)]
        static extern IntPtr PickFolder_DoModal(IntPtr hPickFolder, IntPtr hwndParent);

        /// <summary>
        /// The returned value is compared with 1 (IDOK) by PickFolders; the delegate is invoked
        /// while the dialog starts, with the picker handle and the dialog's window handle.
        /// </summary>
        [DllImport(DLL_NAME)]
        static extern IntPtr PickFolder_DoModal3(IntPtr hPickFolder, IntPtr hwndParent, OnDlgInitProc OnDlgInit);

        [DllImport(DLL_NAME)]
        static extern int PickFolder_GetSelCount(IntPtr hPickFolder, ref int pcFolders);

        /// <summary>
        /// The three string buffers are allocated by the caller and their sizes are given in
        /// characters, not bytes; PickFolders reuses the same buffers for every index.
        /// </summary>
        [DllImport(DLL_NAME)]
        static extern int PickFolder_GetSelFolder2(IntPtr hPickFolder, Int32 index,
            IntPtr swEntryID, Int32 cchEntryID,
            IntPtr swStoreID, Int32 cchStoreID,
            IntPtr swFolderPath, Int32 cchFolderPath);

        [DllImport(DLL_NAME)]
        static extern int PickFolder_Done(IntPtr hPickFolder);

        [DllImport(DLL_NAME)]
        static extern int PickFolderNew_DoModal(IntPtr hLib, IntPtr hwndParent, RDOSession oRDOSession,
            IntPtr swParentEntryID, int cchParentEntryID,
            IntPtr szParentStoreID, int cchParentStoreID,
            IntPtr swName, int cchName, ref int nItemType);

        [DllImport(DLL_NAME)]
        static extern int ReleaseRDOSession(RDOSession oRDOSession);

        //*** [end] PickFolder4Team.dll methods ***********

        private delegate void OnDlgInitProc(IntPtr hDlg, IntPtr hDlgWnd);

        const string dbgMODULENAME = "PickFolderLib";
        const string DLL_NAME       = "PickFolder4Team.dll";
        /// <summary>
        /// Constructor arguments are kept here until InitLib hands them to the native init call.
        /// </summary>
        InitParams m_ip             = new InitParams();

        /// <summary>
        /// Zero means not initialised; InitLib sets it, and DoneLib resets it to zero.
        /// </summary>
        IntPtr m_hLib               = System.IntPtr.Zero;               // library instance handle
        /// <summary>
        /// Picker instance handle to dialog window handle. It is filled by PickFolders_OnDlgInit
        /// while a dialog runs and cleared in the finally block of PickFolders.
        /// </summary>
        Dictionary<IntPtr, IntPtr> m_mapDlg2Wnd = new Dictionary<IntPtr, IntPtr>();
        /// <summary>
        /// Picker instance handle to caller callbacks. An entry is added just before the modal call
        /// so that PickFolders_OnDlgInit can find it.
        /// </summary>
        Dictionary<IntPtr, ICallbacks> m_mapDlg2Callbacks = new Dictionary<IntPtr, ICallbacks>();
        /// <summary>
        /// A live view that lists the windows of dialogs that are open now; it is empty when no
        /// picker dialog is running.
        /// </summary>
        public Dictionary<IntPtr, IntPtr>.ValueCollection DlgWnds {
            get { return m_mapDlg2Wnd.Values; }
        }
        /// <summary>
        /// Uses "EN", the default INI mask, logging off and an empty log extension, so InitLib
        /// takes the PickFolderLib_Init path.
        /// </summary>
        public PickFolderLib(string sProductCode) : this(sProductCode, "EN", "*_PickFolder4Team.ini", false, "")
        {
        }

        /// <summary>
        /// Only stores the settings; the native library is not touched until InitLib.
        /// </summary>
        public PickFolderLib(string sProductCode, string sLangID, string sFileMask, bool bUseLog, string sLogNameExt)
        {
            m_ip.ProductCode    = sProductCode;
            m_ip.LangID         = sLangID;
            m_ip.FileMask       = sFileMask;
            m_ip.UseLog         = bUseLog;
            m_ip.LogNameExt     = sLogNameExt;
        }

        /// <summary>
        /// Empty hooks that a subclass can override to record problems; note that the warning hook
        /// takes the description before the number, and the error hook takes the number first.
        /// </summary>
        protected virtual void warLogger(string sFrom, string sDesc, int lNum)
        {
        }
        protected virtual void errLogger(string sFrom, int lNum, string sDesc)
        {
        }

        /// <summary>
        /// Idempotent: a non-zero handle means the library is already loaded, and the call returns
        /// true at once.
        /// </summary>
        public bool InitLib()
        {
            if (m_hLib != System.IntPtr.Zero)
                return true;

            try
            {
                long nRetCode;
                // An empty extension selects the older entry point; a null extension throws here,
                // and the catch below turns that into a false result.
                if (m_ip.LogNameExt.Length == 0)
                {
                    // The native flag takes -1 (all bits set) for true and 0 for false.
                    nRetCode = PickFolderLib_Init(ref m_hLib, m_ip.ProductCode, m_ip.LangID, m_ip.FileMask, m_ip.UseLog ? (-1) : 0 /*false*/);
                }
                else
                {
                    nRetCode = PickFolderLib_Init2(ref m_hLib, m_ip.ProductCode, m_ip.LangID, m_ip.FileMask, m_ip.UseLog ? (-1) : 0 /*false*/, m_ip.LogNameExt);
                }

                // Any non-zero code is a failure, and the code is passed on to the error hook.
                if (nRetCode != 0)
                {
                    errLogger("PickFolderLib.InitLib", (int)nRetCode, "PickFolderLib_Init");
                    return false;
                }

                return true;
            }
            catch (System.Exception ex)
            {
                errLogger("PickFolderLib.InitLib", 0, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// The handle is cleared even when the native call reports an error, so a later InitLib
        /// starts a fresh library instance.
        /// </summary>
        public void DoneLib()
        {
            if (m_hLib != System.IntPtr.Zero)
            {
                if (PickFolderLib_Done(m_hLib) != 0)
                    errLogger("PickFolderLib.DoneLib", 0, "Assert failed in \"PickFolderLib_Done == 0\"");
                m_hLib = System.IntPtr.Zero;
            }
        }

        /// <summary>
        /// Explicit implementation, so disposal happens only through an IDisposable reference or a
        /// using block.
        /// </summary>
        void IDisposable.Dispose()
        {
            DoneLib();
        }

        // returns null in case of dialog cancel
        public FolderID PickFolder(RDOSession oSession, FolderID oFolderID, IntPtr hwndParent, EPickFolderFlags nFlags,
            ICallbacks callbacks = null)
        {
            List<FolderID> lstFolderID = null;
            List<FolderID> lstRetFolderID = null;
            FolderID oRetFolderID = null;

            try
            {
                // A null starting folder gives an empty list, which makes PickFolders create the
                // picker with nothing preselected.
                lstFolderID = new List<FolderID>();
                if(oFolderID != null)
                    lstFolderID.Add(oFolderID);

                lstRetFolderID = this.PickFolders(oSession, lstFolderID, hwndParent, nFlags, callbacks);
                // Only the first selected folder is returned. A cancel, an error and an empty
                // selection all give null here.
                if (lstRetFolderID != null && lstRetFolderID.Count > 0)
                    oRetFolderID = lstRetFolderID[0];
            }
            catch (System.Exception ex)
            {
                errLogger("PickFolderLib.PickFolder(ID)", 0, ex.ToString());
            }

            return oRetFolderID;
        }

        public RDOFolder PickFolder (RDOSession oSession, RDOFolder oFolder, IntPtr hwndParent, EPickFolderFlags nFlags,
            ICallbacks callbacks = null)
        {
            FolderID oFolderID = null;
            RDOFolder oRetFolder = null;

            try
            {
                // The folder is reduced to its ID pair; the returned pair is then reopened through
                // the same session.
                if(oFolder != null)
                    oFolderID = new FolderID(oFolder.EntryID, oFolder.StoreID);

                oFolderID = this.PickFolder(oSession, oFolderID, hwndParent, nFlags, callbacks);
                // If GetFolderFromID throws, the catch logs the exception and the method returns
                // null, just as it does for a cancel.
                if(oFolderID != null)
                    oRetFolder = oSession.GetFolderFromID(oFolderID.EntryID, oFolderID.StoreID);
            }
            catch (System.Exception ex)
            {
                errLogger("PickFolderLib.PickFolder(RDOFolder)", 0, ex.ToString());
            }

            return oRetFolder;
        }

        /// <summary>
        /// Runs inside PickFolder_DoModal3. It records the dialog window first, so DlgWnds already
        /// contains it when the caller's OnDlgInit runs.
        /// </summary>
        void PickFolders_OnDlgInit(IntPtr hDlg, IntPtr hDlgWnd)
        {
            m_mapDlg2Wnd[hDlg] = hDlgWnd;

            ICallbacks curCB = null;
            if (m_mapDlg2Callbacks.TryGetValue(hDlg, out curCB) && curCB != null)
            {
                curCB.OnDlgInit(hDlgWnd);
            }
        }

        // returns null in case of dialog cancel
        public List<FolderID> PickFolders(RDOSession oSession,
            List<FolderID> lstFolderID,
            IntPtr hwndParent, EPickFolderFlags nFlags, ICallbacks callbacks = null)
        {
            IntPtr hPickFolder = IntPtr.Zero;
            int nRetCode = 0;

            IntPtr pswEntryID       = IntPtr.Zero;
            // The capacities are in UTF-16 characters; AllocHGlobal takes bytes, hence the factor
            // of 2 below (512 chars give 1024 bytes).
            const Int32 cchEntryID  = 512;   // length
            IntPtr pswStoreID       = IntPtr.Zero;
            const Int32 cchStoreID  = 1024;  // length
            IntPtr pswFolderPath    = IntPtr.Zero;
            const Int32 cchFolderPath   = 4096;  // length

            string sEntryID         = null;
            string sStoreID         = null;
            string sFolderPath      = null;
            Int32 lSelFolders       = 0;
                
            List<FolderID> lstRetFolderID = null;

            try
            {                
                // initialize library
                if(!this.InitLib())
                    return null;

                // get current selection
                if (lstFolderID != null && lstFolderID.Count >= 1)
                {
                    // Only the first folder seeds PickFolder_Create.
                    sEntryID = lstFolderID[0].EntryID;
                    sStoreID = lstFolderID[0].StoreID;
                }

                // allocate string memmory
                pswEntryID  = Marshal.AllocHGlobal(cchEntryID * 2);
                pswStoreID  = Marshal.AllocHGlobal(cchStoreID * 2);
                pswFolderPath = Marshal.AllocHGlobal(cchFolderPath * 2);

                // create new instance
                nRetCode = PickFolder_Create(m_hLib, ref hPickFolder, oSession, nFlags, sEntryID, sStoreID);
                if (nRetCode != 0)
                {
                    errLogger("PickFolderLib.PickFolders(ID)", nRetCode, "PickFolder_Create");
                    return null;
                }

                // add folders if multiselection enabled
                if (lstFolderID != null && lstFolderID.Count > 1)
                {
                    // With two or more folders, each one, the first included, is added in reverse
                    // order; for [A, B, C] the calls are C, B, A. A failed add only logs a
                    // warning, and the dialog still opens.
                    for (int i = lstFolderID.Count - 1; i >= 0; i--)
                    {
                        sEntryID    = lstFolderID[i].EntryID;
                        sStoreID    = lstFolderID[i].StoreID;
                        nRetCode    = PickFolder_SetSelFolder(hPickFolder, sEntryID, sStoreID);
                        if (nRetCode != 0)
                            warLogger("PickFolderLib.PickFolders(ID)", "PickFolder_SetSelFolder", nRetCode);
                    }
                }

                // fill callbacks object
                if (callbacks != null)
                    m_mapDlg2Callbacks[hPickFolder] = callbacks;
                // Callbacks are registered before this call so OnDlgInit can reach them. Any
                // result other than IDOK returns null, and the finally block still cleans up.
                if (PickFolder_DoModal3(hPickFolder, hwndParent, PickFolders_OnDlgInit) != new IntPtr(1 /*IDOK*/))
                    return null;

                // get current selections count
                nRetCode = PickFolder_GetSelCount(hPickFolder, ref lSelFolders);
                if (nRetCode != 0)
                {
                    errLogger("PickFolderLib.PickFolders(ID)", nRetCode, "PickFolder_GetSelCount");
                    return null;
                }

                // query selections
                lstRetFolderID = new List<FolderID>();
                // On the first failed read the loop stops, and the folders read so far are
                // returned; if reading the second of three fails, the list holds one folder.
                for (int i = 0; i < lSelFolders; i++)
                {
                    nRetCode = PickFolder_GetSelFolder2(hPickFolder, i, pswEntryID, cchEntryID, pswStoreID, cchStoreID, pswFolderPath, cchFolderPath);
                    if (nRetCode != 0)
                    {
                        errLogger("PickFolderLib.PickFolders(ID)", nRetCode, "PickFolder_GetSelFolder");
                        break;
                    }

                    // copy strings to CLI
                    sEntryID    = Marshal.PtrToStringUni(pswEntryID);
                    sStoreID    = Marshal.PtrToStringUni(pswStoreID);
                    sFolderPath = Marshal.PtrToStringUni(pswFolderPath);

                    lstRetFolderID.Add(new FolderID(sEntryID, sStoreID, sFolderPath));
                }

                // If zero folders were selected, this is an empty, non-null list, which is not the
                // same as the null that a cancel returns.
                return lstRetFolderID;                
            }
            catch (System.Exception ex)
            {
                errLogger("PickFolderLib.PickFolders(ID)", 0, ex.ToString());
                return null;
            }
            finally
            {
                //----- deallocate strings memmory
                if (pswEntryID != System.IntPtr.Zero)
                    Marshal.FreeHGlobal(pswEntryID);
                if (pswStoreID != System.IntPtr.Zero)
                    Marshal.FreeHGlobal(pswStoreID);
                if (pswFolderPath != System.IntPtr.Zero)
                    Marshal.FreeHGlobal(pswFolderPath);

                //----- free instance allocated
                if (hPickFolder != System.IntPtr.Zero)
                {
                    // The return code is not checked.
                    PickFolder_Done(hPickFolder);
                    m_mapDlg2Wnd.Remove(hPickFolder);
                    m_mapDlg2Callbacks.Remove(hPickFolder);
                }
            }
        }

        // multi-select variant
        // returns null in case of dialog cancel
        public List<RDOFolder> PickFolders (RDOSession oSession,
            List<RDOFolder> lstFolder, IntPtr hwndParent, EPickFolderFlags nFlags, ICallbacks callbacks = null)
        {
            List<FolderID> lstFolderID = null;
            List<FolderID> lstRetFolderID = null;
            RDOFolder oFolder = null;
            List<RDOFolder> lstRetFolder = null;

            try
            {
                // initialize library
                if (!this.InitLib())
                    return null;

                // get current selection
                if (lstFolder != null && lstFolder.Count > 0)
                {
                    lstFolderID = new List<FolderID>();
                    for (int i = 0; i < lstFolder.Count; i++)
                    {
                        lstFolderID.Add(new FolderID(lstFolder[i].EntryID, lstFolder[i].StoreID));
                    }
                }

                lstRetFolderID = this.PickFolders(oSession, lstFolderID, hwndParent, nFlags, callbacks);
                // A folder that fails to reopen is logged and skipped, so the result can be
                // shorter than the selection: if one of three throws, two folders are returned.
                if (lstRetFolderID != null)
                {
                    lstRetFolder = new List<RDOFolder>();
                    for (int i = 0; i < lstRetFolderID.Count; i++)
                    {
                        try
                        {
                            oFolder = oSession.GetFolderFromID(lstRetFolderID[i].EntryID, lstRetFolderID[i].StoreID);
                            lstRetFolder.Add(oFolder);
                        }
                        catch (System.Exception ex)
                        {
                            errLogger("PickFolderLib.PickFolders(RDOFolder)", 0, "GetFolderFromID exception: " + ex.ToString());
                        }
                        oFolder = null;
                    }
                }
            }
            catch (System.Exception ex)
            {
                errLogger("PickFolderLib.PickFolders(RDOFolder)", 0, ex.ToString());
            }

            return lstRetFolder;
        }

        /// <summary>
        /// Passes the session to the native ReleaseRDOSession and returns its code unchanged.
        /// </summary>
        public int ReleaseRDOSessionCPP(RDOSession oRDOSession)
        {
            return ReleaseRDOSession(oRDOSession);
        }

        /// <summary>
        /// The settings captured at construction, read only by InitLib.
        /// </summary>
        private class InitParams
        {
            public string ProductCode;
            public string LangID;
            public string FileMask;
            public bool   UseLog;
            public string LogNameExt;
        }
    }
    
}
