/*
 * Shows the personal folder hierarchy from the session's folder cache in a TreeView and keeps it
 * in step with the cache's change notifications. Init stores the session and flags, can sync the
 * cache, subscribes to OnPersonalFolderChange and then builds the tree. Done must be called
 * afterwards to unsubscribe. The flags decide which folders appear, through restrict bits and a
 * recursive descendant check, and which may be chosen, through allow bits; the may-be-chosen
 * result is stored on each node as a disabled suffix on its image key. In multi-select mode ticks
 * cascade through subtrees, and m_bBlockCheckEvents keeps programmatic ticks from cascading again;
 * callers read the outcome through GetSelectedFolders or SelectedFolder, which map node names back
 * to cached folders.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using ZallaVo.Properties;
using Microsoft.Exchange.WebServices.Data;
using JaldaRel.IO;
using System.Collections.ObjectModel;
using System.Drawing;

namespace ZallaVo
{
    /// <summary>
    /// Holds one TreeView that fills the control; each node's Name is its folder Id, and its
    /// ImageKey both picks the icon and records whether the folder may be picked.
    /// </summary>
    internal class CtlFolderTree : UserControl
    {
        #region Const, Types, Vars
        //
        #region Const
        //
        private const string MODULENAME = "CtlFolderTree";

        // the logic used for fixing the highlighiting of the selected item is broken in .NET.
        // HideSelection = false is ignored when the control looses focus and the selecten one isn't redrawn
        // see http://stackoverflow.com/questions/31918150/treeview-look-weird-when-selected-node-goes-beyond-treeview-scrollbar
        //
        // A discussion of the problem and solution https://connect.microsoft.com/VisualStudio/feedback/details/173780/windows-forms-treeview-has-bogus-selected-item-highlighting-when-using-large-text-and-focus-is-lost
        private const bool FIX_SELECTION_OVERLAP = true;

        // imahge keys
        private const string KEY_CALENDAR = "Calendar";
        private const string KEY_CONFLICTS = "Conflicts";
        private const string KEY_CONTACT = "Contact";
        private const string KEY_PERSONAL_FOLDER = "DefaultPersonalFolder";
        private const string KEY_DELETED = "Deleted";
        private const string KEY_DRAFTS = "Drafts";
        private const string KEY_FAILURES = "Failures";
        private const string KEY_FOLDER = "Folder";
        private const string KEY_INBOX = "Inbox";
        private const string KEY_JOURNAL = "Journal";
        private const string KEY_JUNK = "Junk";
        private const string KEY_NOTE = "Note";
        private const string KEY_OUTBOX = "Outbox";
        private const string KEY_PUBLIC_FOLDER = "PersonalFoldersRoot";
        private const string KEY_RSS = "RSS";
        private const string KEY_SEARCH = "Search";
        private const string KEY_SENT = "Sent";
        private const string KEY_TASK = "Task";
        /// <summary>
        /// Appended to any key above to name the greyed image variant. IsNodeEnabled treats a key
        /// ending in this suffix as a folder that may not be picked, so every key needs both
        /// variants registered in InitTree.
        /// </summary>
        private const string KEY_DISABLED = ".Disabled";

        /// <summary>
        /// Win32 tree-view values used by ShowNodeCheckBox: TVIF_STATE marks state and stateMask as
        /// valid, TVIS_STATEIMAGEMASK selects the state image index kept in bits 12 to 15, and
        /// TVM_SETITEM is the Unicode set-item message at TV_FIRST + 63.
        /// </summary>
        private const int TVIF_STATE = 0x8;
        private const int TVIS_STATEIMAGEMASK = 0xF000;
        private const int TV_FIRST = 0x1100;
        private const int TVM_SETITEM = TV_FIRST + 63;
        #endregion

        #region Controls
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TreeView tree;
        #endregion

        #region Win32 API
        //PInvokes
        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
        extern static int SetWindowTheme(IntPtr hWnd, string pszSubAppName,
            string pszSubIdList);

        /// <summary>
        /// Mirrors the native TVITEM layout field by field in sequential order so it can be passed
        /// by reference to SendMessage; only mask, hItem, state and stateMask are filled in here.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct TVITEM
        {
            public int mask;
            public IntPtr hItem;
            public int state;
            public int stateMask;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpszText;
            public int cchTextMax;
            public int iImage;
            public int iSelectedImage;
            public int cChildren;
            public IntPtr lParam;
        }

        /// <summary>
        /// This overload takes a ref TVITEM so the struct is marshalled as a pointer in lParam.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref TVITEM lParam);
        #endregion

        //
        #region Vars
        //
        Session m_session = null;       // Exchange Web Services: Session reference
        /// <summary>
        /// The bits under 0xFF are matched against a folder's allow flag and the bits under 0xFF00
        /// against its restrict flag; MultiSelect and ShowHiddenFolders are tested on their own.
        /// Visibility, enabled state and check boxes all read this, so it must be set before any
        /// node is built.
        /// </summary>
        EPickFolderFlags m_eFlags = 0;
        /// <summary>
        /// Folder cache taken from the session in Init and cleared by Done; every lookup from a
        /// node Name back to a folder goes through it.
        /// </summary>
        SessionFolders m_oSessionFolders = null;
        /// <summary>
        /// True while code sets Checked itself, so the BeforeCheck and AfterCheck handlers ignore
        /// those changes instead of vetoing or cascading them again.
        /// </summary>
        bool m_bBlockCheckEvents = false;
        #endregion
        //
        #region Properties
        //
        private Lib Lib { get { return m_session.Lib; } }
        private Log Log { get { return m_session.Lib.Log; } }

        /// <summary>
        /// Null before Init has run or when the cache has no personal root; FindRootNode then falls
        /// back to matching the image key alone.
        /// </summary>
        private string PersonalRootFolderId
        {
            get
            {
                if (m_oSessionFolders == null || m_oSessionFolders.PesonalRoot == null)
                    return null;
                else
                    return m_oSessionFolders.PesonalRoot.Id;
            }
        }

        /// <summary>
        /// Looked up again on every access by scanning the top-level nodes, so it stays correct
        /// after the root node is added or replaced.
        /// </summary>
        private TreeNode PersonalRootNode { get { return FindRootNode(PersonalRootFolderId, KEY_PERSONAL_FOLDER); } }

        private string PublicRootFolderId
        {
            get
            {
                if (m_oSessionFolders == null || m_oSessionFolders.PublicRoot == null)
                    return null;
                else
                    return m_oSessionFolders.PublicRoot.Id;
            }
        }

        /// <summary>
        /// Same lookup as PersonalRootNode, using the public root's id and image key.
        /// </summary>
        private TreeNode PublicRootNode { get { return FindRootNode(PublicRootFolderId, KEY_PUBLIC_FOLDER); } }
        #endregion

        //
        #endregion

        //
        #region Logic

        public CtlFolderTree()
        {
            InitializeComponent();

            // Pinned to the origin so that, together with OnResize, the tree always covers the
            // whole control.
            tree.Location = new Point(0, 0);
        }

        protected override void OnResize(EventArgs e)
        {
            // Sized before the base call, so handlers of the Resize event already see the tree at
            // its new size.
            tree.Size = new Size(Width, Height);

            base.OnResize(e);
        }

        /// <summary>
        /// Detaches from the shared folder cache so its change notifications stop reaching this
        /// control. Call it before the control is discarded, since the cache belongs to the
        /// session. A second call does nothing because the field is cleared.
        /// </summary>
        public void Done()
        {
            if (m_oSessionFolders != null)
            {
                m_oSessionFolders.OnPersonalFolderChange -= SyncPersonalFolders_OnChange;

                m_oSessionFolders = null;
            }
        }

        /// <summary>
        /// Returns OK only when the sync succeeded or was skipped. On any other result no handler
        /// is attached and the tree stays empty. With bSyncFolders false, the cached folders are
        /// shown as they are. Exceptions are logged and turned into errUnknown; they are never
        /// rethrown.
        /// </summary>
        public HResult Init(Session oSession, EPickFolderFlags eFlags, List<SessionFolderID> lstSelIDs, ICardEwsProgressBase oProgress, bool bSyncFolders = true)
        {
            HResult hr = HResult.errUnknown;

            // Flags and session are stored first because Log, the folder cache and every later
            // visibility test depend on them.
            m_eFlags = eFlags;
            m_session = oSession;

            Log.Assert(true, "CtlFolderTree.Init", "0");

            try
            {
                m_oSessionFolders = m_session.CachedFolders;

                if (bSyncFolders == false)  // 181113: add new parameter to lazy sync only folders whithin the dialog
                    hr = HResult.OK;        // 181113: just some dummy result so we pass the following condition
                else
                {
                    try
                    {
                        hr = m_oSessionFolders.SyncPersonalFolders(oProgress);
                    }
                    catch (Exception oEx)
                    {
                        Log.Error("CtlFolderTree.Init", oEx, "SyncPersonalFolders");

                        hr = HResult.errUnknown;
                    }
                }

                // Subscription and tree building happen only on success, so a failed sync leaves
                // an empty tree with no handler attached.
                if (hr == HResult.OK)
                {
                    m_oSessionFolders.OnPersonalFolderChange += SyncPersonalFolders_OnChange;

                    InitTree(lstSelIDs);
                }

                return hr;
            }
            catch (Exception oEx)
            {
                Log.Error("CtlFolderTree.Init", oEx, "Fatal Error");

                return HResult.errUnknown;
            }
        }

        /// <summary>
        /// Builds the image lists, applies the flags to the TreeView, then fills it with the
        /// personal root subtree. The check handlers are attached before InitTreeSel runs, so its
        /// Checked writes pass through tree_BeforeCheck, which vetoes disabled nodes.
        /// </summary>
        private void InitTree(List<SessionFolderID> lstSelIDs)
        {
            ImageList imgSmall = null,
                        imgState = null;

            // Major version 6 and above is Windows Vista or later. On older systems StateImageList
            // stays null and the tree keeps its built-in check box images. Index 0 is the
            // unchecked image and index 1 the checked one, the order the TreeView uses for the two
            // check states.
            if (System.Environment.OSVersion.Version.Major > 5)    // 150721: temporarily enabled, it could generate problem on Windows XP but needed since Windows 10
            {
                imgState = new ImageList();
                imgState.ColorDepth = ColorDepth.Depth32Bit;
                imgState.ImageSize = new Size(16, 16);

                imgState.Images.Add(Resource.CheckboxUnchecked_16x16);
                imgState.Images.Add(Resource.CheckboxChecked_16x16);

                Log.Info1("CtlFolderTree.InitTree", "SystemInformation.MenuCheckSize = " + SystemInformation.MenuCheckSize.ToString());
            }

            // Every key gets an active image and a disabled image, stored under key and key +
            // KEY_DISABLED, so any key FolderImageKey returns resolves to an image.
            imgSmall = new ImageList();
            imgSmall.ColorDepth = ColorDepth.Depth32Bit;

            imgSmall.Images.Add(KEY_CALENDAR, Resource.Calendar_active_2013);
            imgSmall.Images.Add(KEY_CALENDAR + KEY_DISABLED, Resource.Calendar_disabled_2013);

            imgSmall.Images.Add(KEY_CONFLICTS, Resource.Conflicts_active_2013);
            imgSmall.Images.Add(KEY_CONFLICTS + KEY_DISABLED, Resource.Conflicts_disabled_2013);

            imgSmall.Images.Add(KEY_CONTACT, Resource.Contact_active_2013);
            imgSmall.Images.Add(KEY_CONTACT + KEY_DISABLED, Resource.Contact_disabled_2013);

            imgSmall.Images.Add(KEY_PERSONAL_FOLDER, Resource.DefaultPersonalFolder_active_2013);
            imgSmall.Images.Add(KEY_PERSONAL_FOLDER + KEY_DISABLED, Resource.DefaultPersonalFolder_disabled_2013);

            imgSmall.Images.Add(KEY_DELETED, Resource.Deleted_active_2013);
            imgSmall.Images.Add(KEY_DELETED + KEY_DISABLED, Resource.Deleted_disabled_2013);

            imgSmall.Images.Add(KEY_DRAFTS, Resource.Drafts_active_2013);
            imgSmall.Images.Add(KEY_DRAFTS + KEY_DISABLED, Resource.Drafts_disabled_2013);

            imgSmall.Images.Add(KEY_FAILURES, Resource.Failures_active_2013);
            imgSmall.Images.Add(KEY_FAILURES + KEY_DISABLED, Resource.Failures_disabled_2013);

            imgSmall.Images.Add(KEY_FOLDER, Resource.Folder_active_2013);
            imgSmall.Images.Add(KEY_FOLDER + KEY_DISABLED, Resource.Folder_disabled_2013);

            imgSmall.Images.Add(KEY_INBOX, Resource.Inbox_active_2013);
            imgSmall.Images.Add(KEY_INBOX + KEY_DISABLED, Resource.Inbox_disabled_2013);

            imgSmall.Images.Add(KEY_JOURNAL, Resource.Journal_active_2013);
            imgSmall.Images.Add(KEY_JOURNAL + KEY_DISABLED, Resource.Journal_disabled_2013);

            imgSmall.Images.Add(KEY_JUNK, Resource.Junk_active_2013);
            imgSmall.Images.Add(KEY_JUNK + KEY_DISABLED, Resource.Junk_disabled_2013);

            imgSmall.Images.Add(KEY_NOTE, Resource.Note_active_2013);
            imgSmall.Images.Add(KEY_NOTE + KEY_DISABLED, Resource.Note_disabled_2013);

            imgSmall.Images.Add(KEY_OUTBOX, Resource.Outbox_active_2013);
            imgSmall.Images.Add(KEY_OUTBOX + KEY_DISABLED, Resource.Outbox_disabled_2013);

            imgSmall.Images.Add(KEY_PUBLIC_FOLDER, Resource.PersonalFoldersRoot_active_2013);
            imgSmall.Images.Add(KEY_PUBLIC_FOLDER + KEY_DISABLED, Resource.PersonalFoldersRoot_disabled_2013);

            imgSmall.Images.Add(KEY_RSS, Resource.RSS_active_2013);
            imgSmall.Images.Add(KEY_RSS + KEY_DISABLED, Resource.RSS_disabled_2013);

            imgSmall.Images.Add(KEY_SEARCH, Resource.Search_active_2013);
            imgSmall.Images.Add(KEY_SEARCH + KEY_DISABLED, Resource.Search_disabled_2013);

            imgSmall.Images.Add(KEY_SENT, Resource.Sent_active_2013);
            imgSmall.Images.Add(KEY_SENT + KEY_DISABLED, Resource.Sent_disabled_2013);

            imgSmall.Images.Add(KEY_TASK, Resource.Task_active_2013);
            imgSmall.Images.Add(KEY_TASK + KEY_DISABLED, Resource.Task_disabled_2013);

            // Must be set before nodes are added, because AddNode reads tree.CheckBoxes to decide
            // whether to hide a disabled folder's check box.
            tree.CheckBoxes = (m_eFlags & EPickFolderFlags.MultiSelect) == EPickFolderFlags.MultiSelect;

            tree.ImageList = imgSmall;
            tree.StateImageList = imgState;

            // Cleared so nodes show only the images named by their own keys, with no tree-wide
            // default.
            tree.ImageKey = null;
            tree.SelectedImageKey = null;

            tree.ShowLines = false;

            // Gives the tree the Explorer visual style. Reading tree.Handle here also creates the
            // native window, which ShowNodeCheckBox needs for node handles.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT) // uxtheme and user32 exist on Windows only
                SetWindowTheme(tree.Handle, "explorer", null);

            //fill tree
            tree.BeforeCheck += new TreeViewCancelEventHandler(tree_BeforeCheck);
            tree.AfterCheck += new TreeViewEventHandler(tree_AfterCheck);

            // Suppresses repainting while the whole subtree is added. An exception from AddNode is
            // caught and logged, so EndUpdate is still reached after the selection is restored.
            tree.BeginUpdate();

            try
            {
                // Only the personal root is added, recursively with its visible descendants. As
                // the message folder root, it gets the KEY_PERSONAL_FOLDER image key (or its
                // disabled form), which is how PersonalRootNode finds it again.
                if (m_oSessionFolders.PesonalRoot != null)
                    AddNode(tree.Nodes, m_oSessionFolders.PesonalRoot, false, true);
            }
            catch (Exception oEx)
            {
                Log.Error("CtlFolderTree.InitTree", oEx);
            }

            // Expands the root and selects it as a default; InitTreeSel replaces this selection
            // when a requested folder is found.
            if (PersonalRootNode != null)
            {
                PersonalRootNode.Expand();
                tree.SelectedNode = PersonalRootNode;
            }

            InitTreeSel(lstSelIDs);

            tree.EndUpdate();
        }

        /// <summary>
        /// Walks the list from last to first, so the node selected at the end is the first entry
        /// that resolves. For [A, B] with both found, B is handled first, then A, and A becomes
        /// SelectedNode. Entries without IsPublic, without an id, or marked public are logged and
        /// skipped, so only personal folders can be preselected. A null list selects nothing.
        /// </summary>
        private void InitTreeSel(List<SessionFolderID> lstSelIDs)
        {
            TreeNode nodeSel = null;

            for (int i = (lstSelIDs == null ? 0 : lstSelIDs.Count) - 1; i >= 0; i--)
            {
                SessionFolderID oID = lstSelIDs[i];

                bool bPublic = oID.IsPublic.HasValue ? oID.IsPublic.Value : false;

                TreeNode node = null;

                if (!oID.IsPublic.HasValue)
                    Log.Error("CtlFolderTree.SetTreeSel", 0, "Skiping selected folder with unresolved parent known name");
                else if (string.IsNullOrEmpty(oID.id))
                    Log.Error("CtlFolderTree.SetTreeSel", 0, "Skiping selected folder with unresolved id");
                else if (bPublic)
                    Log.Error("CtlFolderTree.SetTreeSel", 0, "Skiping selected public folder");
                else
                    node = FindPersonalNode(oID.id);

                if (node != null)
                {
                    // In multi-select mode the node is ticked, but the BeforeCheck handler still
                    // cancels the tick for a disabled node. EnsureVisible expands its ancestors
                    // and scrolls to it.
                    if ((m_eFlags & EPickFolderFlags.MultiSelect) != 0)
                        node.Checked = true;

                    node.EnsureVisible();

                    nodeSel = node;
                }
            }

            if (nodeSel != null)
                tree.SelectedNode = nodeSel;
        }

        /// <summary>
        /// Adds one folder anywhere in the tree. It first collects the folder's ancestor chain,
        /// root first. It then walks down from the top level, reusing nodes matched by folder Id
        /// and creating missing ones without their children; missing ancestors are always
        /// force-added. For Inbox/Projects/Q1 with only Inbox present, Projects and Q1 are created
        /// and Q1's node is returned. Returns null for a null folder, or for a hidden folder when
        /// bForce is false.
        /// </summary>
        private TreeNode AddNode(SessionFolder folder, bool bForce = false)
        {
            Collection<SessionFolder> colFolders = null;
            TreeNodeCollection nodes = null;
            TreeNode nodeFound = null;

            if (folder == null)
            {
                Log.Assert(false, "CtlFolderTree.AddNode", "folder != null");
                return null;
            }

            if (bForce == false && !IsFolderVisible(folder))
                return null;

            colFolders = new Collection<SessionFolder>();

            // Inserting at index 0 reverses the upward walk, so colFolders[0] ends up as the
            // topmost ancestor and the last entry is the folder itself.
            do
            {
                colFolders.Insert(0, folder);
                folder = folder.ParentFolder;
            } while (folder != null);


            nodes = tree.Nodes;

            for (int i = 0; i < colFolders.Count; i++)
            {
                int n = -1;

                folder = colFolders[i];
                // Node keys are folder Ids, so IndexOfKey finds the node made for this folder at
                // this level; TreeNodeCollection keys match without regard to case.
                n = nodes.IndexOfKey(folder.Id);

                if (n >= 0)
                {
                    nodeFound = nodes[n];
                }
                else
                {
                    // Added without its children, so only the path down to the target folder is
                    // built.
                    nodeFound = AddNode(nodes, folder, true, false, true);
                }

                nodes = nodeFound.Nodes;
            }

            return nodeFound;
        }

        /// <summary>
        /// Creates a node keyed by folder Id, showing the display name with the image key from
        /// FolderImageKey. When the folder is not visible and bForceAdd is false, it adds nothing
        /// and returns null. With bRecursive, each child is then added the same way, each child
        /// passing its own visibility test.
        /// </summary>
        private TreeNode AddNode(TreeNodeCollection nodes, SessionFolder folder, bool bForceAdd = false, bool bRecursive = true, bool bSortedAdd = true)
        {
            TreeNode nodeNew = null;

            if (folder == null)
            {
                Log.Assert(false, "CtlFolderTree.AddNode_", "folder != null");
                return null;
            }

            if (bForceAdd || IsFolderVisible(folder))
            {

                string sKey = FolderImageKey(folder);

                int nInsertIdx = nodes.Count;

                // Sorted insertion assumes the existing siblings are already in order. It scans
                // from the end for the last sibling whose text sorts below the new name and
                // inserts just after it. With siblings Archive, Inbox and Sent, a new Drafts
                // compares lower than Sent and Inbox but higher than Archive, so it goes to index
                // 1.
                if (bSortedAdd)
                {
                    string sFolderName = folder.DisplayName != null ? folder.DisplayName : string.Empty;

                    // A top-level folder is not placed by name: the message folder root goes first
                    // and any other root is appended.
                    if (folder.ParentFolder == null)
                    {
                        if (folder.WellKnownFolderName.HasValue && folder.WellKnownFolderName.Value == WellKnownFolderName.MsgFolderRoot)
                            nInsertIdx = 0;
                    }
                    else
                    {
                        nInsertIdx = 0;

                        for (int i = nodes.Count - 1; i >= 0; i--)
                        {
                            string sNodeText = nodes[i].Text != null ? nodes[i].Text : string.Empty;

                            if (string.Compare(sFolderName, sNodeText, StringComparison.CurrentCulture) > 0)
                            {
                                nInsertIdx = i + 1;
                                break;
                            }
                        }
                    }
                }

                // Add and Insert both set the node Name to folder.Id and use the same key for the
                // normal and the selected image.
                if (nInsertIdx >= nodes.Count)
                    nodeNew = nodes.Add(folder.Id, folder.DisplayName, sKey, sKey);
                else
                    nodeNew = nodes.Insert(nInsertIdx, folder.Id, folder.DisplayName, sKey, sKey);

                // Hides the check box of a folder that may not be picked. The node is already in
                // the tree at this point, so it has a native handle to address.
                if (tree.CheckBoxes && !IsFolderEnabled(folder))
                    ShowNodeCheckBox(tree, nodeNew, false);

                if (bRecursive)
                    for (int i = 0; i < folder.ChildFoldersCount; i++)
                        AddNode(nodeNew.Nodes, folder.ChildFolder(i), false, true, true);
            }

            return nodeNew;
        }

        //
        #region Selection logic
        //
        private void tree_BeforeCheck(object sender, TreeViewCancelEventArgs e)
        {
            // Changes made through CheckNode pass without a test. Any other tick on a node whose
            // image key marks it disabled is cancelled.
            if (m_bBlockCheckEvents)
                return;

            if (!IsNodeEnabled(e.Node))
                e.Cancel = true;
        }

        /// <summary>
        /// Cascades only when the node reads as unchecked after the change and its subtree holds at
        /// least one enabled node. A subtree that is unchecked or mixed is then fully ticked and
        /// the node is ticked again. A fully ticked subtree is cleared and the node stays unticked.
        /// Either way, branches with enabled folders are expanded. Example: clearing a parent whose
        /// two enabled children are one ticked, one not gives Indeterminate, so the parent and both
        /// children end up ticked.
        /// </summary>
        private void tree_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (m_bBlockCheckEvents)
                return;

            CheckState stateOld = e.Node.Checked ? CheckState.Unchecked : CheckState.Checked;
            // Computed over enabled descendants at every depth; null when the subtree has no
            // enabled node, which skips the cascade.
            CheckState? stateSub = NodesCheckState(e.Node.Nodes);

            Log.InfoFormat3("AfterCheck",
                "Node\n\t{0}\n\tCheckState = {1}\n\tSubCheckState = {2}",
                e.Node.Text,
                e.Node.Checked ? "Checked" : "Unchecked",
                stateSub != null ? stateSub.Value.ToString() : "null");


            if (stateOld == CheckState.Checked && stateSub.HasValue)    // parent node was checked
            {
                switch (stateSub.Value)
                {
                    case CheckState.Unchecked:
                    case CheckState.Indeterminate:
                        CheckNode(e.Node, true);
                        CheckNodes(e.Node.Nodes, true);

                        ExpandEnabledNodes(e.Node);

                        break;

                    case CheckState.Checked:
                        CheckNodes(e.Node.Nodes, false);
                        ExpandEnabledNodes(e.Node);
                        break;
                }
            }
        }

        /// <summary>
        /// Scans only the top-level nodes. It returns the first whose Text equals a non-empty
        /// sFolderId, or whose image key is sImageKey in its normal or disabled form; otherwise
        /// null.
        /// </summary>
        private TreeNode FindRootNode(string sFolderId, string sImageKey)
        {
            for (int i = 0; i < tree.Nodes.Count; i++)
            {
                TreeNode node = tree.Nodes[i];

                if (string.IsNullOrEmpty(sFolderId) == false && sFolderId == node.Text)
                    return node;
                else if (node.ImageKey == sImageKey || node.ImageKey == sImageKey + KEY_DISABLED)
                    return node;
            }

            return null;
        }

        /// <summary>
        /// Searches every level below the personal root but not the root node itself; returns null
        /// when there is no personal root.
        /// </summary>
        private TreeNode FindPersonalNode(string folderId)
        {
            TreeNode nodeParent = PersonalRootNode;

            if (nodeParent != null)
                return FindNode(nodeParent.Nodes, folderId);
            else
                return null;
        }

        /// <summary>
        /// TreeNodeCollection.Find matches the node Name, which AddNode sets to the folder Id, and
        /// with searchAllChildren it descends through every level. More than one hit is logged as
        /// an assertion and the first is used.
        /// </summary>
        private TreeNode FindNode(TreeNodeCollection nodes, string folderId, bool searchAllChildren = true)
        {
            TreeNode[] arFoundNodes = nodes.Find(folderId, searchAllChildren);

            int n = arFoundNodes == null ? 0 : arFoundNodes.Length;

            Log.Assert(n == 0 || n == 1, "CtlFolderTree.FindNode", "0");

            if (n == 0)
                return null;

            return arFoundNodes[0];
        }

        /// <summary>
        /// Enabled state lives only in the image key: a key ending in KEY_DISABLED means the folder
        /// may not be picked. A node without a key is logged and counted as disabled.
        /// </summary>
        private bool IsNodeEnabled(TreeNode node)
        {
            if (string.IsNullOrEmpty(node.ImageKey))
            {
                Log.Error("CtlFolderTree.IsNodeEnabled", 0, "invalid ImageKey");
                return false;
            }
            else
                return !node.ImageKey.EndsWith(KEY_DISABLED);
        }

        /// <summary>
        /// Writes the node's native state image index directly, because TreeView has no per-node
        /// way to hide a check box. Index 0 shows no box and index 1 the unchecked box, shifted
        /// into bits 12 to 15, so 0x1000 is index 1.
        /// </summary>
        private static void ShowNodeCheckBox(TreeView tree, TreeNode node, bool bShow)
        {
            TVITEM item = new TVITEM();

            item.hItem = node.Handle;
            item.mask = TVIF_STATE;
            item.stateMask = TVIS_STATEIMAGEMASK;

            item.state = bShow ? 0x1000 : 0;    // 0 (hide)/ 1 (unchecked)/ 2 (checked)

            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                SendMessage(tree.Handle, TVM_SETITEM, IntPtr.Zero, ref item);
        }

        /// <summary>
        /// Depth-first over the whole subtree. Disabled nodes keep their state but their
        /// descendants are still visited. A null collection does nothing.
        /// </summary>
        private void CheckNodes(TreeNodeCollection nodes, bool bCheck)
        {
            int n = nodes == null ? 0 : nodes.Count;

            for (int i = 0; i < n; i++)
            {
                TreeNode node = nodes[i];

                CheckNode(node, bCheck);
                CheckNodes(node.Nodes, bCheck);
            }
        }

        /// <summary>
        /// Saves and restores the previous block flag rather than clearing it, so a call made while
        /// the flag is already set leaves it set. Disabled nodes are skipped.
        /// </summary>
        private void CheckNode(TreeNode node, bool bCheck)
        {
            if (IsNodeEnabled(node))
            {
                bool bBlock = m_bBlockCheckEvents;

                m_bBlockCheckEvents = true; node.Checked = bCheck; m_bBlockCheckEvents = bBlock;
            }
        }

        /// <summary>
        /// Folds the enabled nodes of a whole subtree into one state: Checked when every enabled
        /// node is ticked, Unchecked when none is, Indeterminate for a mix, and null when there is
        /// no enabled node at all. Disabled nodes add nothing themselves, but their subtrees count.
        /// It stops as soon as both kinds are seen. Example: a ticked child A and a disabled child
        /// B whose only child C is unticked give Indeterminate.
        /// </summary>
        private CheckState? NodesCheckState(TreeNodeCollection nodes)
        {
            int n = nodes == null ? 0 : nodes.Count;

            bool bHaveChecked = false,
                    bHaveUnchecked = false;

            for (int i = 0; i < n; i++)
            {
                TreeNode node = nodes[i];
                CheckState? state = null;

                if (IsNodeEnabled(node))
                {
                    bHaveChecked |= node.Checked;
                    bHaveUnchecked |= !node.Checked;

                    if (bHaveChecked && bHaveUnchecked)
                        break;
                }

                state = NodesCheckState(node.Nodes);

                if (state != null)
                {
                    // A child subtree counts as unchecked unless fully Checked, and as checked
                    // unless fully Unchecked, so an Indeterminate subtree sets both.
                    bHaveUnchecked |= !(state.Value == CheckState.Checked);
                    bHaveChecked |= state.Value != CheckState.Unchecked;

                    if (bHaveChecked && bHaveUnchecked)
                        break;
                }
            }

            if (bHaveChecked == false && bHaveUnchecked == false)
                return null;
            else if (bHaveChecked && bHaveUnchecked)
                return CheckState.Indeterminate;
            else
                return bHaveChecked ? CheckState.Checked : CheckState.Unchecked;
        }

        /// <summary>
        /// Expands every node that has an enabled node somewhere below it, recursing through all
        /// levels; branches that hold only disabled folders keep their expansion state.
        /// </summary>
        private void ExpandEnabledNodes(TreeNode nodeParent)
        {
            TreeNodeCollection nodes = nodeParent.Nodes;
            int n = nodes == null ? 0 : nodes.Count;

            if (n > 0)
            {
                if (HasEnabledNodes(nodeParent))
                    nodeParent.Expand();

                for (int i = 0; i < n; i++)
                    ExpandEnabledNodes(nodes[i]);
            }
        }

        /// <summary>
        /// True as soon as any descendant at any depth is enabled; the node itself is not tested.
        /// </summary>
        private bool HasEnabledNodes(TreeNode nodeParent)
        {
            TreeNodeCollection nodes = nodeParent.Nodes;
            int n = nodes == null ? 0 : nodes.Count;

            for (int i = 0; i < n; i++)
                if (IsNodeEnabled(nodes[i]) || HasEnabledNodes(nodes[i]))
                    return true;

            return false;
        }
        //
        #endregion

        //
        #region Folder logic
        //
        private bool IsFolderVisible(SessionFolder folder)
        {
            // Rules are applied in order. The message root and public root are always shown.
            // Hidden folders are dropped unless ShowHiddenFolders is set. RestrictAll shows
            // everything else. Otherwise a folder shows when its item type's restrict flag is set
            // within the 0xFF00 part of the flags, or when any descendant is visible. So a mail
            // folder holding a matching calendar subfolder stays visible as the path to it.
            if (folder.WellKnownFolderName.HasValue &&
                (folder.WellKnownFolderName.Value == WellKnownFolderName.MsgFolderRoot ||
                    folder.WellKnownFolderName.Value == WellKnownFolderName.PublicFoldersRoot))
                return true;

            if (folder.IsHidden && (m_eFlags & EPickFolderFlags.ShowHiddenFolders) != EPickFolderFlags.ShowHiddenFolders)
                return false;

            if ((m_eFlags & EPickFolderFlags.RestrictAll) == EPickFolderFlags.RestrictAll)
                return true;

            if ((FolderItemType2RestrictFlags(folder) & (m_eFlags & EPickFolderFlags.RestrictAll)) != 0)
                return true;

            for (int i = 0; i < folder.ChildFoldersCount; i++)
                if (IsFolderVisible(folder.ChildFolder(i)))
                    return true;

            return false;
        }

        /// <summary>
        /// A folder may be picked when AllowAll is set, or when its item type's allow flag is set
        /// within the 0xFF part of the flags. An item type outside the six mapped ones gives 0, so
        /// such folders are enabled only under AllowAll.
        /// </summary>
        private bool IsFolderEnabled(SessionFolder folder)
        {
            if ((m_eFlags & EPickFolderFlags.AllowAll) == EPickFolderFlags.AllowAll)
                return true;

            return (FolderItemType2AllowFlags(folder) & (m_eFlags & EPickFolderFlags.AllowAll)) != 0;
        }

        /// <summary>
        /// Starts from the content type, then lets well-known folders such as Inbox or Sent
        /// override it; Journal, Notes, Tasks and Root keep their content-type key. The disabled
        /// suffix comes from IsFolderEnabled, so a disabled Inbox gets "Inbox.Disabled". Node image
        /// keys must always come from here, because IsNodeEnabled reads them back.
        /// </summary>
        private string FolderImageKey(SessionFolder folder)
        {
            string sKey = null;

            switch (folder.ItemType)    // base image on the folder doesn't work well, so we base it on the content type
            {
                case EItemType.Appointment: sKey = KEY_CALENDAR; break;
                case EItemType.Contact: sKey = KEY_CONTACT; break;
                case EItemType.Journal: sKey = KEY_JOURNAL; break;
                case EItemType.Mail: sKey = KEY_FOLDER; break;
                case EItemType.Note: sKey = KEY_NOTE; break;
                case EItemType.Task: sKey = KEY_TASK; break;
                default: sKey = KEY_FOLDER; break;
            }

            if (folder.WellKnownFolderName.HasValue)
            {
                switch (folder.WellKnownFolderName.Value)
                {
                    case WellKnownFolderName.Journal:
                    case WellKnownFolderName.Notes:
                    case WellKnownFolderName.Tasks:
                    case WellKnownFolderName.Root:
                        break;
                    case WellKnownFolderName.Conflicts: sKey = KEY_CONFLICTS; break;
                    case WellKnownFolderName.DeletedItems: sKey = KEY_DELETED; break;
                    case WellKnownFolderName.Drafts: sKey = KEY_DRAFTS; break;
                    case WellKnownFolderName.LocalFailures: sKey = KEY_FAILURES; break;
                    case WellKnownFolderName.ServerFailures: sKey = KEY_FAILURES; break;
                    case WellKnownFolderName.Inbox: sKey = KEY_INBOX; break;
                    case WellKnownFolderName.JunkEmail: sKey = KEY_JUNK; break;
                    case WellKnownFolderName.Outbox: sKey = KEY_OUTBOX; break;
                    case WellKnownFolderName.MsgFolderRoot: sKey = KEY_PERSONAL_FOLDER; break;
                    case WellKnownFolderName.PublicFoldersRoot: sKey = KEY_PUBLIC_FOLDER; break;
                    case WellKnownFolderName.SearchFolders: sKey = KEY_SEARCH; break;
                    case WellKnownFolderName.SentItems: sKey = KEY_SENT; break;
                }
            }

            return (sKey == null ? KEY_FOLDER : sKey) + (IsFolderEnabled(folder) ? "" : KEY_DISABLED);
        }

        /// <summary>
        /// Maps the folder's item type to its single allow flag; any other type gives 0.
        /// </summary>
        private EPickFolderFlags FolderItemType2AllowFlags(SessionFolder folder)
        {
            EPickFolderFlags uiFlags = 0;

            switch (folder.ItemType)
            {
                case EItemType.Appointment: uiFlags = EPickFolderFlags.AllowAppointments; break;
                case EItemType.Contact: uiFlags = EPickFolderFlags.AllowContacts; break;
                case EItemType.Journal: uiFlags = EPickFolderFlags.AllowJournals; break;
                case EItemType.Mail: uiFlags = EPickFolderFlags.AllowMails; break;
                case EItemType.Note: uiFlags = EPickFolderFlags.AllowNotes; break;
                case EItemType.Task: uiFlags = EPickFolderFlags.AllowTasks; break;
            }

            return uiFlags;
        }

        /// <summary>
        /// Maps the folder's item type to its single restrict flag; any other type gives 0.
        /// </summary>
        private EPickFolderFlags FolderItemType2RestrictFlags(SessionFolder folder)
        {
            EPickFolderFlags uiFlags = 0;

            switch (folder.ItemType)
            {
                case EItemType.Appointment: uiFlags = EPickFolderFlags.RestrictAppointments; break;
                case EItemType.Contact: uiFlags = EPickFolderFlags.RestrictContacts; break;
                case EItemType.Journal: uiFlags = EPickFolderFlags.RestrictJournals; break;
                case EItemType.Mail: uiFlags = EPickFolderFlags.RestrictMails; break;
                case EItemType.Note: uiFlags = EPickFolderFlags.RestrictNotes; break;
                case EItemType.Task: uiFlags = EPickFolderFlags.RestrictTasks; break;
            }

            return uiFlags;
        }

        /// <summary>
        /// Collects ticked nodes in depth-first order, enabled or not, descending into every child
        /// collection.
        /// </summary>
        private void GetCheckedNodes(TreeNodeCollection nodes, ref List<TreeNode> nodesChecked)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Checked)
                    nodesChecked.Add(node);
                if (node.Nodes != null && node.Nodes.Count > 0)
                    GetCheckedNodes(node.Nodes, ref nodesChecked);
            }
        }

        /// <summary>
        /// Resolves a node back to its folder through the node Name, which holds the folder Id, and
        /// the personal folder cache. Logs and returns null when the name is empty or the folder is
        /// no longer cached.
        /// </summary>
        private SessionFolder GetNodeFolder(TreeNode node)
        {
            string sFolderId = node.Name;
            SessionFolder folder = null;

            if (string.IsNullOrEmpty(sFolderId))
            {
                Log.Assert(false, "CtlFolderTree.GetNodeFolder", "512");
                return null;
            }

            folder = m_oSessionFolders.PersonalFolder(sFolderId);
            if (folder == null)
            {
                Log.Error("CtlFolderTree.GetNodeFolder", 0, "no folder in m_oSessionFolders");
                return null;
            }

            return folder;
        }

        /// <summary>
        /// Uses the ticked nodes in check box mode, otherwise the single selected node. It then
        /// drops disabled nodes and nodes whose folder is not cached. The list can be empty but is
        /// never null.
        /// </summary>
        public List<SessionFolder> GetSelectedFolders()
        {
            List<TreeNode> nodes = new List<TreeNode>();
            List<SessionFolder> folders = new List<SessionFolder>();

            if (tree.CheckBoxes)
            {
                GetCheckedNodes(tree.Nodes, ref nodes);
            }
            else if (tree.SelectedNode != null)
            {
                nodes.Add(tree.SelectedNode);
            }


            foreach (TreeNode node in nodes)
            {
                if (IsNodeEnabled(node))
                {
                    SessionFolder folder = GetNodeFolder(node);

                    if (folder != null)
                    {
                        folders.Add(folder);
                    }
                }
            }

            return folders;
        }

        /// <summary>
        /// Counts raw ticked nodes without the enabled and cache filters that GetSelectedFolders
        /// applies, so the two counts can differ.
        /// </summary>
        public int GetSelectedNodesCount()
        {
            if (tree.CheckBoxes == false)
                return tree.SelectedNode == null ? 0 : 1;

            List<TreeNode> nodesChecked = new List<TreeNode>();

            GetCheckedNodes(tree.Nodes, ref nodesChecked);

            return nodesChecked.Count;
        }

        #region Selected folder

        /// <summary>
        /// Null when nothing is selected or the selected node's folder is missing from the cache.
        /// </summary>
        public SessionFolder SelectedFolder { get { return tree.SelectedNode == null ? null : GetNodeFolder(tree.SelectedNode); } }

        public SessionFolderID SelectedFolderID
        {
            // Builds a fresh id from the folder on each read, carrying its well-known folder and
            // root names.
            get { SessionFolder folder = SelectedFolder; return folder == null ? null : new SessionFolderID(folder.Id, folder.WellKnownFolderName, folder.WellKnownRootName); }
            // A null value, or an id not found below the personal root, leaves the current
            // selection untouched; a found node is scrolled into view and selected.
            set
            {
                if (value != null)
                {
                    TreeNode node = FindPersonalNode(value.id);

                    if (node != null)
                    {
                        node.EnsureVisible();
                        tree.SelectedNode = node;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs a full sync of the personal folders with the wait cursor shown and painting
        /// suspended, so tree changes made during the sync are drawn once at EndUpdate. Errors are
        /// logged, not returned, and focus goes back to the tree.
        /// </summary>
        public void SyncPersonalFolders(ICardEwsProgressBase oProgress)
        {
            this.Cursor = Cursors.WaitCursor;

            tree.BeginUpdate();

            try
            {
                m_oSessionFolders.SyncPersonalFolders(oProgress);
            }
            catch (Exception oEx)
            {
                Log.Error("CtlFolderTree.SyncPersonalFolders", oEx);
            }

            tree.EndUpdate();

            this.Cursor = Cursors.Default;

            tree.Focus();
        }

        /// <summary>
        /// Applies one change notification from the folder cache to the tree. The folder is looked
        /// up first and can be null, which is expected for Delete. Any exception is logged and
        /// swallowed, so a failing notification leaves the rest of the tree unchanged.
        /// </summary>
        private void SyncPersonalFolders_OnChange(string folderId, ChangeType eChange)
        {
            SessionFolder folder = null;
            TreeNode node = null, parentNode = null;

            string sTrace = null;

            try
            {
                folder = m_oSessionFolders.PersonalFolder(folderId);

                sTrace = string.Format("Change[{0}]", eChange);

                if (eChange != ChangeType.Delete && folder != null)
                {
                    sTrace += string.Format("\n\tDisplayPath\t=\"{0}\"" +
                                            "\n\tFolderClass\t=\"{1}\"" +
                                            "\n\tHidden\t\t=\"{2}\"" +
                                            "\n\tEffectiveRights\t=\"{3}\"", folder.DisplayPath, folder.FolderClass, folder.IsHidden, folder.EffectiveRights);
                }

                Log.Info1(MODULENAME, sTrace);

                // Recreates the top-level personal root node, without children, when it is
                // missing, so FindPersonalNode and AddNode have a root to work under.
                if (PersonalRootNode == null)
                {
                    AddNode(tree.Nodes, m_oSessionFolders.PesonalRoot, true, false, true);
                }

                switch (eChange)
                {
                    case ChangeType.Create:
                        // AddNode builds any missing ancestors and returns null for a folder the
                        // flags hide.
                        if (folder == null)
                            Log.Assert(false, "CtlFolderTree.SyncPersonalFolders_OnChange", "Create.0");
                        else
                            AddNode(folder);

                        break;

                    case ChangeType.Delete:

                        // Removing a node also removes its whole subtree; an id with no node is
                        // ignored.
                        node = FindPersonalNode(folderId);

                        if (node != null)
                        {
                            node.Remove();
                            node = null;
                        }

                        break;

                    case ChangeType.Update:
                        if (folder == null)
                            Log.Assert(false, "CtlFolderTree.SyncPersonalFolders_OnChange", "Update.0");
                        else
                        {
                            node = FindPersonalNode(folderId);

                            // A missing node is expected only for a folder that is not visible;
                            // otherwise the assertion is logged.
                            if (node == null)
                                Log.Assert(IsFolderVisible(folder) == false, "CtlFolderTree.SyncPersonalFolders_OnChange", "Update.1");
                            else
                            {
                                parentNode = node.Parent;

                                if (parentNode == null || folder == null || folder.ParentFolder == null)
                                    Log.Assert(false, "CtlFolderTree.SyncPersonalFolders_OnChange", "Update.2");
                                else
                                {
                                    // The folder has moved. Its node is detached and appended at
                                    // the end of the new parent's children, and the parent path is
                                    // created first when it is missing; the node keeps its
                                    // subtree.
                                    if (folder.ParentFolder.Id != parentNode.Name)
                                    {
                                        TreeNode newParentNode = FindPersonalNode(folder.ParentFolder.Id);

                                        if (newParentNode == null)
                                            newParentNode = AddNode(folder.ParentFolder, true);

                                        node.Remove();
                                        newParentNode.Nodes.Add(node);

                                        parentNode = newParentNode;
                                    }

                                    // Name, icon and enabled state are refreshed because a rename
                                    // or a content change can alter the image key, and with it
                                    // whether the folder may be picked.
                                    node.Text = folder.DisplayName;
                                    node.ImageKey = FolderImageKey(folder);
                                    node.SelectedImageKey = node.ImageKey;

                                    node.Text = folder.DisplayName;

                                    // The check box is shown or hidden to match the folder's new
                                    // enabled state.
                                    if (tree.CheckBoxes)
                                        ShowNodeCheckBox(tree, node, IsFolderEnabled(folder));

                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception oEx)
            {
                Log.Error("CtlFolderTree.SyncPersonalFolders_OnChange", oEx);
            }
        }

        #endregion
        //
        #endregion

        #region Controls Init & Dispose
        //
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit Dispose, not on the finalizer path.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tree = new System.Windows.Forms.TreeView();
            this.SuspendLayout();
            // 
            // tree
            // 
            this.tree.HideSelection = false;
            this.tree.Location = new System.Drawing.Point(0, 0);
            this.tree.Name = "tree";
            this.tree.Size = new System.Drawing.Size(271, 271);
            this.tree.TabIndex = 1;
            // 
            // CtlFolderTree
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tree);
            this.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.Name = "CtlFolderTree";
            this.Size = new System.Drawing.Size(317, 292);
            this.ResumeLayout(false);
        }

        #endregion
        //
        #endregion
    }
}
