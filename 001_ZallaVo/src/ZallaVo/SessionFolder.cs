/*
 * Models one Exchange folder as a node in an in-memory tree. The id and an optional well-known
 * name are set at construction; the other properties are filled later through the internal
 * setters, and IsLoaded records that loading happened. AddChildFolder links a child to its parent
 * and keeps siblings ordered by display name. FullPath, DisplayPath and WellKnownRootName all walk
 * up these parent links. The item type is derived lazily from the folder class and cached until
 * the class changes.
 */
using System;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;

namespace ZallaVo
{
    /// <summary>
    /// Folder from EWS session
    /// </summary>
    internal class SessionFolder
    {
        private bool m_bLoaded;
        private string m_sId;
        private WellKnownFolderName? m_peWellKnownFolderName;
        private bool m_bHidden;
        private EffectiveRights m_eEffectiveRights;
        private string m_sFolderClass;
        private EItemType? m_peItemType;
        private string m_sDisplayName;
        private SessionFolder m_fldParent;
        private System.Collections.ObjectModel.Collection<SessionFolder> m_colChildFolders;

        /// <summary>
        /// constructor
        /// </summary>
        internal SessionFolder(string id, WellKnownFolderName? peKnownName = null)
        {
            m_sId = id;
            m_peWellKnownFolderName = peKnownName;
        }

        /// <summary>
        /// true if folder data was loaded
        /// </summary>
        public bool IsLoaded { get { return m_bLoaded; } }
        /// <summary>
        /// CEws: folder inner identifier
        /// </summary>
        public string Id { get { return m_sId; } }
        /// <summary>
        /// CEws: if not null, this is well know folder
        /// </summary>
        public WellKnownFolderName? WellKnownFolderName { get { return m_peWellKnownFolderName; } }
        /// <summary>
        /// WKK name of root of this folder
        /// </summary>
        public WellKnownFolderName? WellKnownRootName { 
            get {
                WellKnownFolderName? peRootKnownName = null;
                // A folder with no parent reports null here, even when it is a well-known folder
                // itself; otherwise the chain is walked to the topmost ancestor.
                if (m_fldParent != null)
                {
                    SessionFolder fldRoot = m_fldParent;
                    while (fldRoot.m_fldParent != null)
                        fldRoot = fldRoot.m_fldParent;
                    peRootKnownName = fldRoot.WellKnownFolderName;
                }
                return peRootKnownName;
            } }
        /// <summary>
        /// true if folder is marked Hidden in EWS
        /// </summary>
        public bool IsHidden { get { return m_bHidden; } }
        /// <summary>
        /// EffectiveRights of current user
        /// </summary>
        public EffectiveRights EffectiveRights { get { return m_eEffectiveRights; } }
        /// <summary>
        /// EWS folder class
        /// </summary>
        public string FolderClass { get { return m_sFolderClass; } } 
        /// <summary>
        /// Card-converter item class depending on FolderClass
        /// </summary>
        public EItemType ItemType { get { return GetItemType(); } }
        /// <summary>
        /// CEws: folder DisplayName OR WellKnown name
        /// </summary>
        public string DisplayName { get { return GetDisplayName(true); } }
        /// <summary>
        /// CEws: folder path for display, without personal folders root
        /// </summary>
        public string DisplayPath { get { return GetDisplayPath(); } }
        /// <summary>
        /// CEws: full folder path from the topmost parent
        /// </summary>
        public string FullPath { get { return (m_fldParent == null ? string.Empty : m_fldParent.FullPath + "\\") + DisplayName; } }
        /// <summary>
        /// CEws: parent folder
        /// </summary>
        public SessionFolder ParentFolder { get { return m_fldParent; } }
        /// <summary>
        /// count of known childs
        /// </summary>
        public int ChildFoldersCount { get { return m_colChildFolders == null ? 0 : m_colChildFolders.Count; } }
        /// <summary>
        /// child folder by index
        /// </summary>
        public SessionFolder ChildFolder(int i) { return m_colChildFolders[i]; }

        internal void SetLoaded(bool value) { m_bLoaded = value; }
        internal void SetWellKnownFolderName(WellKnownFolderName? value) { m_peWellKnownFolderName = value; }
        internal void SetHidden(bool value) { m_bHidden = value; }
        internal void SetEffectiveRights(EffectiveRights value) { m_eEffectiveRights = value; }
        /// <summary>
        /// Clears the cached item type, so the next ItemType read derives it again from the new
        /// class.
        /// </summary>
        internal void SetFolderClass(string value) { m_sFolderClass = value; m_peItemType = null; }
        internal void SetDisplayName(string value) { m_sDisplayName = value; }
        internal void AddChildFolder(SessionFolder oFolder, bool bSortedAdd = true)
        {
            int uiInsertIndex = m_colChildFolders == null ? 0 : m_colChildFolders.Count;
            // Sets the child's parent link but does not remove the child from a previous parent's
            // list.
            oFolder.m_fldParent = this;
            if (m_colChildFolders == null)
                m_colChildFolders = new System.Collections.ObjectModel.Collection<SessionFolder>();
            // The sorted insert assumes the siblings are already in order; an unsorted add simply
            // appends to the end.
            if (bSortedAdd)
            {
                string sNewFolderName = oFolder.DisplayName ?? string.Empty;
                uiInsertIndex = 0;
                // Scans from the end for the last sibling whose name sorts strictly before the new
                // one and inserts right after it. Example: siblings A, C with a new B gives index
                // 1 and the order A, B, C. A new name equal to an existing one lands before it.
                for (int i = m_colChildFolders.Count - 1; i >= 0; i--)
                {
                    string sExistingFolderName = m_colChildFolders[i].DisplayName ?? string.Empty;
                    if (string.Compare(sNewFolderName, sExistingFolderName) <= 0)
                        continue;
                    uiInsertIndex = i + 1;
                    break;
                }
            }
            // An index at or past the end appends, which also covers an empty collection.
            if( uiInsertIndex >= m_colChildFolders.Count )
                m_colChildFolders.Add(oFolder);
            else
                m_colChildFolders.Insert(uiInsertIndex, oFolder);
        }
        internal void RemoveChildFolder(string sFolderId)
        {
            // Only the last child with a matching id is removed; having no children or no match
            // does nothing. The removed folder keeps its parent link.
            for (int i = (m_colChildFolders == null ? 0 : m_colChildFolders.Count) - 1; i >= 0; i--)
                if (m_colChildFolders[i].Id == sFolderId)
                {
                    m_colChildFolders.RemoveAt(i);
                    break;
                }
        }

        private string GetDisplayPath()
        {
            // A folder with no parent shows only its own name.
            if (m_fldParent == null)
                return DisplayName;

            //do not show personal folders root
            if (m_fldParent.m_peWellKnownFolderName != null
                && m_fldParent.m_peWellKnownFolderName.Value == Microsoft.Exchange.WebServices.Data.WellKnownFolderName.MsgFolderRoot)
                return DisplayName;

            // Example: Sub under Inbox under the personal root shows as Inbox\Sub, while FullPath
            // gives Personal Folders\Inbox\Sub.
            return m_fldParent.GetDisplayPath() + "\\" + DisplayName;
        }
        private string GetDisplayName(bool bUseWellknownNameIfNone)
        {
            // An explicit display name always wins, even if it is empty.
            if (m_sDisplayName != null)
                return m_sDisplayName;

            if (!bUseWellknownNameIfNone)
                return null;

            // With no name and no well-known name the result is null, and callers such as FullPath
            // then treat it as empty.
            if (!m_peWellKnownFolderName.HasValue)
                return null;

            string sName = null;
            // Both roots get readable labels; any other well-known folder uses its enum member
            // name.
            switch (m_peWellKnownFolderName.Value)
            {
                case Microsoft.Exchange.WebServices.Data.WellKnownFolderName.MsgFolderRoot:
                    sName = "Personal Folders";
                    break;
                case Microsoft.Exchange.WebServices.Data.WellKnownFolderName.PublicFoldersRoot:
                    sName = "Public Folders";
                    break;
                default:
                    sName = m_peWellKnownFolderName.Value.ToString();
                    break;
            }

            return sName;
        }

        private EItemType GetItemType()
        {
            // Derived on first read and cached; SetFolderClass resets the cache.
            if (!m_peItemType.HasValue)
                m_peItemType = Tools.FolderClass2ItemType(m_sFolderClass);
            return m_peItemType.Value;
        }

        /// <summary>
        /// returns debug representation
        /// </summary>
        public string ToDebugString(bool bRecursive = true, string sTab = null)
        {
            string s = (sTab ?? string.Empty) + (DisplayName ?? string.Empty);
            // Each line reads rights, a tab, the indent and then the name; children follow on new
            // lines, each level indented by one more tab.
            s = m_eEffectiveRights.ToString() + "\t" + s;
            if (bRecursive && m_colChildFolders != null && m_colChildFolders.Count > 0)
            {
                string sNextTab = (sTab ?? string.Empty) + "\t";
                foreach (SessionFolder oFolder in m_colChildFolders)
                    s += "\n" + oFolder.ToDebugString(true, sNextTab);
            }
            return s;
        }
    }
}
