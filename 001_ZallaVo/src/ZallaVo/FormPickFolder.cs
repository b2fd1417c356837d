/*
 * The folder picker dialog of Session.PickFolders: a CtlFolderTree over the session's personal
 * folders with OK and Cancel, and, as the flags ask, New (creates a contact folder below the
 * selected one) and Refresh (syncs the folders again). On OK the picked folders are handed back
 * as folder ID strings and display paths.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using JaldaRel.IO;
using Microsoft.Exchange.WebServices.Data;

namespace ZallaVo
{
    internal class FormPickFolder : Form
    {
        private readonly Session m_session;
        private readonly EPickFolderFlags m_eFlags;
        private readonly List<string> m_lstInFolderID;

        private CtlFolderTree ctlTree;
        private Button btnNew;
        private Button btnRefresh;
        private Button btnOK;
        private Button btnCancel;

        public List<string> SelFolderIDs { get; private set; }
        public List<string> SelFolderPaths { get; private set; }

        private Lang Lang { get { return m_session.Lib.Lang; } }

        public FormPickFolder(Session session, EPickFolderFlags eFlags, List<string> lstInFolderID)
        {
            m_session = session;
            m_eFlags = eFlags;
            m_lstInFolderID = lstInFolderID;
            InitializeComponent();
            btnNew.Visible = (eFlags & EPickFolderFlags.ShowNewButton) == EPickFolderFlags.ShowNewButton;
            btnRefresh.Visible = (eFlags & EPickFolderFlags.ShowRefreshButton) == EPickFolderFlags.ShowRefreshButton;
        }

        /// <summary>
        /// Syncs and shows the folders, then waits for the user. The sync's failure (errUnauthorized
        /// among them) is returned without showing the dialog.
        /// </summary>
        public HResult ShowDialog(IntPtr hwndParent)
        {
            List<SessionFolderID> lstSelIDs = new List<SessionFolderID>();
            if (m_lstInFolderID != null)
                foreach (string sID in m_lstInFolderID)
                {
                    SessionFolderID id = SessionFolderID.FromString(sID);
                    if (id != null)
                        lstSelIDs.Add(id);
                }

            HResult hr = ctlTree.Init(m_session, m_eFlags, lstSelIDs, null);
            if (hr != HResult.OK)
            {
                ctlTree.Done();
                return hr;
            }

            Lang.LocalizeForm(this);
            DialogResult dr = hwndParent == IntPtr.Zero ? ShowDialog() : ShowDialog(new NativeOwner(hwndParent));
            ctlTree.Done();
            return dr == DialogResult.OK ? HResult.OK : HResult.Cancel;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            List<SessionFolder> folders = ctlTree.GetSelectedFolders();
            if (folders.Count == 0)
                return;

            SelFolderIDs = new List<string>();
            SelFolderPaths = new List<string>();
            foreach (SessionFolder f in folders)
            {
                SelFolderIDs.Add(new SessionFolderID(f.Id, f.WellKnownFolderName, f.WellKnownRootName).ToString());
                SelFolderPaths.Add(f.DisplayPath);
            }
            DialogResult = DialogResult.OK;
        }

        private void btnNew_Click(object sender, EventArgs e)
        {
            SessionFolder parent = ctlTree.SelectedFolder ?? m_session.CachedFolders.PesonalRoot;
            if (parent == null)
                return;
            if ((parent.EffectiveRights & EffectiveRights.CreateHierarchy) != EffectiveRights.CreateHierarchy)
            {
                MessageBox.Show(this, Lang["LID_NEWFOLDER_NO_RIGHTS"], Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            string sName = AskFolderName();
            if (string.IsNullOrEmpty(sName))
                return;

            FolderId id = m_session.CreateFolder(new SessionFolderID(parent.Id, parent.WellKnownFolderName, parent.WellKnownRootName), sName, EItemType.Contact);
            if (id == null)
            {
                MessageBox.Show(this, Lang["LID_NEWFOLDER_FAILED", sName], Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            ctlTree.SyncPersonalFolders(null);
            ctlTree.SelectedFolderID = new SessionFolderID(id.UniqueId, null, WellKnownFolderName.MsgFolderRoot);
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            ctlTree.SyncPersonalFolders(null);
        }

        /// <summary>
        /// Asks for the new folder's name; null when cancelled.
        /// </summary>
        private string AskFolderName()
        {
            using (Form frm = new Form())
            {
                TextBox txtName = new TextBox { Name = "txtName", Location = new Point(12, 32), Width = 296, Text = Lang["LID_NEWFOLDER_DEFAULT"] };
                Button btnOK = new Button { Name = "btnOK", Text = this.btnOK.Text, DialogResult = DialogResult.OK, Location = new Point(152, 64) };
                Button btnCancel = new Button { Name = "btnCancel", Text = this.btnCancel.Text, DialogResult = DialogResult.Cancel, Location = new Point(233, 64) };
                frm.Name = "FormNewFolder";
                frm.Text = btnNew.Text;
                frm.FormBorderStyle = FormBorderStyle.FixedDialog;
                frm.StartPosition = FormStartPosition.CenterParent;
                frm.MinimizeBox = frm.MaximizeBox = frm.ShowInTaskbar = false;
                frm.ClientSize = new Size(320, 100);
                frm.Controls.Add(new Label { Text = Lang["LID_NEWFOLDER_PROMPT"], Location = new Point(12, 10), AutoSize = true });
                frm.Controls.AddRange(new Control[] { txtName, btnOK, btnCancel });
                frm.AcceptButton = btnOK;
                frm.CancelButton = btnCancel;
                return frm.ShowDialog(this) == DialogResult.OK ? txtName.Text.Trim() : null;
            }
        }

        private void InitializeComponent()
        {
            ctlTree = new CtlFolderTree();
            btnNew = new Button();
            btnRefresh = new Button();
            btnOK = new Button();
            btnCancel = new Button();
            SuspendLayout();

            ctlTree.Name = "ctlTree";
            ctlTree.Location = new Point(12, 12);
            ctlTree.Size = new Size(336, 300);
            ctlTree.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            btnNew.Name = "btnNew";
            btnNew.Text = "New...";
            btnNew.Location = new Point(12, 324);
            btnNew.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnNew.Click += btnNew_Click;

            btnRefresh.Name = "btnRefresh";
            btnRefresh.Text = "Refresh";
            btnRefresh.Location = new Point(93, 324);
            btnRefresh.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnRefresh.Click += btnRefresh_Click;

            btnOK.Name = "btnOK";
            btnOK.Text = "OK";
            btnOK.Location = new Point(192, 324);
            btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnOK.Click += btnOK_Click;

            btnCancel.Name = "btnCancel";
            btnCancel.Text = "Cancel";
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(273, 324);
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            Name = "FormPickFolder";
            Text = "Pick folder";
            ClientSize = new Size(360, 360);
            MinimumSize = new Size(300, 300);
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            ShowInTaskbar = false;
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            Controls.AddRange(new Control[] { ctlTree, btnNew, btnRefresh, btnOK, btnCancel });
            ResumeLayout(false);
        }

        /// <summary>
        /// A window of another program (given by its handle) as the dialog's owner.
        /// </summary>
        private class NativeOwner : IWin32Window
        {
            public NativeOwner(IntPtr hwnd) { Handle = hwnd; }
            public IntPtr Handle { get; private set; }
        }
    }
}
