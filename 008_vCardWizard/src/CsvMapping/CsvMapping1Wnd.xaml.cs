/*
 * Drives the first page of a CSV mapping wizard. On this page the user picks a CSV or Excel source
 * file and its sheet, a conversion profile (a locale sub-list appears for the Outlook profile), an
 * optional custom-headers file and sheet, and a destination file. The view model keeps no data of
 * its own beyond combo-box indices and overrides. It reads and writes the shared CsvMappingData
 * and listens to three of its events, re-raising property-change notifications so bindings
 * re-read. OK hides this window and shows or reuses the second-page window. Closing this window
 * detaches those events, closes page two, and, if page one was still active, either reopens the
 * main wizard or lets the application shut down.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;
using MVVM;
using MVVM.Commands;
using MVVM.ViewModels;
using System.Resources;
using System.Windows.Markup;
using System.IO;
using System.Linq.Expressions;
using Microsoft.Win32;
using System.Windows.Threading;

namespace vCardWizard.CsvMapping
{
    #region CsvMapping1VM
    /// <summary>
    /// Bindable view model for page one. Several index setters commit to CsvMappingData and, when
    /// that fails, queue a revert on the dispatcher instead of undoing the change inside the
    /// setter.
    /// </summary>
    class CsvMapping1VM : WindowExVM
    {
        #region Routines

        const string MODULENAME = "CsvMapping1VM";
        const string LANG_SECTION = "CsvMapping1Wnd";
        const bool ALWAYS_SHOW_CUSTOM_HEADERS = false;

        /// <summary>
        /// Looks up a localized string by its ID in the LANG_SECTION section and formats it with
        /// args.
        /// </summary>
        static string GetTEXT(string sLID, params object[] args) { return Globals.Lang.GetFormText(LANG_SECTION, sLID, args); }

        /// <summary>
        /// Builds a destination path next to the source, naming it with the localized template
        /// applied to the source name without extension. For "D:\x\book.xlsm", it returns
        /// D:\x\&lt;template(book)&gt;.xlsx, or &lt;template(book)&gt;[1].xlsx, [2] and so on if
        /// that file already exists. It returns null for a null or empty source.
        /// </summary>
        public static string GenerateDstFilename(string sSrcFilename)
        {
            if (string.IsNullOrEmpty(sSrcFilename))
                return null;
            string sDir = Path.GetDirectoryName(sSrcFilename);
            string sNameBase = GetTEXT("LID_DST_FILENAME_TEMPLATE", Path.GetFileNameWithoutExtension(sSrcFilename));
            string sExt = Path.GetExtension(sSrcFilename) ?? string.Empty;
            string sFileName = null;
            // Extension comparisons ignore case. .csv, .xls and .xlsx are kept; .xlsm becomes
            // .xlsx; any other extension, or none, becomes .csv.
            if (string.Compare(sExt, ".csv", true) == 0 || string.Compare(sExt, ".xls", true) == 0 || string.Compare(sExt, ".xlsx", true) == 0)
                sFileName = sNameBase + sExt;
            else if (string.Compare(sExt, ".xlsm", true) == 0)
                sFileName = sNameBase + ".xlsx";
            else
                sFileName = sNameBase + ".csv";

            // The probe starts at [1] and stops at the first free name, with no upper bound. The
            // numbered name keeps the extension chosen above.
            if (File.Exists(Path.Combine(sDir, sFileName)))
            {
                string sDstExt = Path.GetExtension(sFileName);
                for (int n = 1; ; n++)
                {
                    sFileName = string.Format("{0}[{1}]{2}", sNameBase, n, sDstExt);
                    if (!File.Exists(Path.Combine(sDir, sFileName)))
                        break;
                }
            }
            return Path.Combine(sDir, sFileName);
        }

        #endregion

        #region Types of members

        protected CsvMappingData m_data;

        #endregion

        #region Construction

        /// <summary>
        /// Throws on null data. Cached sheet indices and custom-header state are seeded from the
        /// data before the event subscriptions are made. Those subscriptions stay until
        /// DetachEvents runs, which the window does in OnClosed.
        /// </summary>
        internal CsvMapping1VM(CsvMappingData data)
        {
            if (data == null)
                throw new ArgumentNullException();

            m_data = data;
            m_iSrcSheet = data.SrcSheetIndex;
            CustomHeaders_IsVisible = m_data.Profile_IsToCustom;
            CustomHeaders_IsEnabled = m_data.Profile_IsToCustom;
            m_iCustomHeadersSheets = m_data.CustomHeadersSheets_Index;

            WindowTitle = GetTEXT("LID_TITLE");
            TopLabel = GetTEXT("LID_TOP_LABEL");
            OKText = GetTEXT("LID_BTN_OK");
            CancelText = GetTEXT("LID_BTN_CANCEL");
            HelpText = GetTEXT("LID_BTN_HELP");

            SrcFilePickCommand = new RelayCommand(PickSrcFile);
            LoadProfileCommand = new RelayCommand(LoadProfile);
            CustomHeaders_PickCommand = new RelayCommand(PickCustomHeaders);
            DstFilePickCommand = new RelayCommand(PickDstFile);
            OKCommand = new RelayCommand(OK);
            CancelCommand = new RelayCommand(Cancel);
            HelpCommand = new RelayCommand(Help);

            // These handlers keep the view model reachable from m_data until DetachEvents removes
            // them.
            m_data.OnSrcLoaded += OnSrcLoaded;
            m_data.OnSetProfile += OnSetProfile;
            m_data.OnProfilesChanged += OnProfilesChanged;
        }

        public void DetachEvents()
        {
            m_data.OnSrcLoaded -= OnSrcLoaded;
            m_data.OnSetProfile -= OnSetProfile;
            m_data.OnProfilesChanged -= OnProfilesChanged;
        }

        /// <summary>
        /// Raised after a source file or sheet loads. The cached sheet index is refreshed from the
        /// data before its change is raised, so the binding reads the new value rather than the old
        /// one.
        /// </summary>
        protected virtual void OnSrcLoaded()
        {
            OnPropertyChanged("IsSrc");
            OnPropertyChanged("SrcFilename");
            OnPropertyChanged("SrcDisplayFilename");
            OnPropertyChanged("SrcDisplayInfo");

            OnPropertyChanged("SrcFileSheet_IsVisible");
            OnPropertyChanged("SrcFileSheet_Items");
            m_iSrcSheet = m_data.SrcSheetIndex;
            OnPropertyChanged("SrcFileSheet_Index");

            OnPropertyChanged("DstTypeIsGoogle");

            OnPropertyChanged("DstFilename");
            OnPropertyChanged("DstDisplayFilename");
        }

        /// <summary>
        /// Custom-header controls are shown and enabled exactly when the profile converts to custom
        /// headers. The header sheet list and its index are only refreshed in that case, while the
        /// profile selectors are refreshed every time.
        /// </summary>
        protected virtual void OnSetProfile(bool bCustomHeadersLoaded)
        {
            bool bCustom = m_data.Profile_IsToCustom;
            CustomHeaders_IsVisible = bCustom;
            CustomHeaders_IsEnabled = bCustom;
            if (bCustom)
            {
                OnPropertyChanged("CustomHeaders_DisplayFilename");
                OnPropertyChanged("CustomHeadersSheets");
                m_iCustomHeadersSheets = m_data.CustomHeadersSheets_Index;
                OnPropertyChanged("CustomHeadersSheets_Index");
            }

            OnPropertyChanged("CustomHeadersSheets_IsVisible");
            OnPropertyChanged("Profile_Index");
            OnPropertyChanged("ProfileLID_Index");
            OnPropertyChanged("ProfileLID_IsVisible");

            OnPropertyChanged("CustomHeaders_Filename");
            OnPropertyChanged("CustomHeaders_DisplayFilename");
            OnPropertyChanged("DstTypeIsGoogle");
        }

        /// <summary>
        /// A changed profile list can change both the profile combo items and the destination type.
        /// </summary>
        protected virtual void OnProfilesChanged()
        {
            OnPropertyChanged("Profile_Items");
            OnPropertyChanged("DstTypeIsGoogle");
        }

        public bool IsMappingConflict { get { return false; } }
        #endregion

        #region Properties

        #region Источник
        public string SrcFileLabel { get { return GetTEXT("LID_SRC_FILE_LABEL"); } }
        public string SrcFileWatermark { get { return GetTEXT("LID_SRC_FILE_WATERMARK"); } }
        public string SrcFilePickLabel { get { return GetTEXT("LID_SRC_FILE_PICK"); } }
        public RelayCommand SrcFilePickCommand { get; private set; }

        public string SrcFileSheet_Label { get { return GetTEXT("LID_SRC_FILE_SHEET_LABEL"); } }
        /// <summary>
        /// The sheet picker appears only when the source has two or more sheets.
        /// </summary>
        public bool SrcFileSheet_IsVisible { get { return m_data.SrcSheetCount >= 2; } }
        public List<XlsSheetInfo> SrcFileSheet_Items { get { return m_data.SrcSheetList; } }
        private int m_iSrcSheet = -1;
        public int SrcFileSheet_Index
        {
            get { return m_iSrcSheet; }
            set { SrcFileSheet_Index_set(value); }
        }

        public bool IsSrc { get { return m_data.IsSrc; } }
        public string SrcFilename { get { return m_data.SrcFilename; } }
        public string SrcDisplayFilename { get { return Globals.GetDisplayPath(m_data.SrcFilename); } }
        /// <summary>
        /// Shows the source cell info only in debug mode and only once a source is loaded;
        /// otherwise it is empty.
        /// </summary>
        public string SrcDisplayInfo { get { return m_data.IsSrc && Globals.Options.IsDebug ? "//" + m_data.SrcCells.FileInfo.ToString() : string.Empty; } }

        protected CsvCells SrcCells { get { return m_data.SrcCells; } }
        internal CsvHeadersVM SrcHeaders { get { return m_data.SrcHeaders; } }

        #endregion

        #region Профиль
        public string ProfileLabel { get { return GetTEXT("LID_PROFILE_LABEL"); } }

        /// <summary>
        /// Последний элемент в списке - пункт "Загрузить профиль..."
        /// </summary>
        public bool Profile_Items_IsLastIsLoadProfile { get { return true; } }

        /// <summary>
        /// When the collection holds exactly AllNoLID_Count entries, the load-profile label is
        /// appended to it. The count check keeps a repeated read of the same collection from
        /// appending the label a second time.
        /// </summary>
        public ObservableCollection<string> Profile_Items
        {
            get
            {
                ObservableCollection<string> res = m_data.Profile_Items;
                if (Profile_Items_IsLastIsLoadProfile && res.Count == m_data.Profiles.AllNoLID_Count)
                    res.Add(LoadProfileLabel);
                return res;
            }
        }
        /// <summary>
        /// While SetProfile or Profile_Index_set holds a temporary override, the binding sees that
        /// value instead of the data's index.
        /// </summary>
        public int Profile_Index
        {
            get
            {
                if (m_pnProfileIndexTmp != null)
                    return m_pnProfileIndexTmp.Value;
                return m_data.Profile_Index;
            }
            set { Profile_Index_set(value); }
        }

        public ObservableCollection<string> ProfileLID_Items { get { return m_data.ProfileLID_Items; } }
        /// <summary>
        /// Index 0 selects the base Outlook profile, and any n &gt; 0 selects locale profile n - 1;
        /// for example, 3 selects ToOutlookLID_SafeGet(2). The getter honors the temporary override
        /// as well.
        /// </summary>
        public int ProfileLID_Index
        {
            get
            {
                if (m_pnProfileLIDIndexTmp != null)
                    return m_pnProfileLIDIndexTmp.Value;
                return m_data.ProfileLID_Index;
            }
            set
            {
                if (value == 0)
                    SetProfile(m_data.Profiles.ToOutlook);
                else
                    SetProfile(m_data.Profiles.ToOutlookLID_SafeGet(value - 1));
            }
        }

        /// <summary>
        /// An override, when set, wins. Otherwise the locale row shows only for a "To" profile that
        /// has a locale or that is the base Outlook profile itself.
        /// </summary>
        public bool ProfileLID_IsVisible
        {
            get
            {
                CsvProfileTo profileTo = m_data.Profile as CsvProfileTo;
                if (m_pbProfileLIDVisible != null)
                    return m_pbProfileLIDVisible.Value;
                return profileTo != null && (profileTo.Locale != null || profileTo == m_data.Profiles.ToOutlook);
            }
        }

        public string LoadProfileLabel { get { return GetTEXT("LID_LOAD_PROFILE"); } }
        public RelayCommand LoadProfileCommand { get; private set; }

        /// <summary>
        /// Null means no override. SetProfile and Profile_Index_set set these briefly, raise the
        /// change, and then clear them.
        /// </summary>
        private Nullable<int> m_pnProfileIndexTmp = null;
        private Nullable<int> m_pnProfileLIDIndexTmp = null;
        private Nullable<bool> m_pbProfileLIDVisible = null;

        #endregion

        #region Заголовки

        // Custom headers source file
        private bool m_bCustomHeadersVisible = false;
        /// <summary>
        /// Changing visibility also raises CustomHeaders_Visibility, because the view can bind to
        /// either form.
        /// </summary>
        public bool CustomHeaders_IsVisible
        {
            get { return m_bCustomHeadersVisible; }
            set
            {
                if (m_bCustomHeadersVisible != value)
                {
                    m_bCustomHeadersVisible = value;
                    OnPropertyChanged("CustomHeaders_IsVisible");
                    OnPropertyChanged("CustomHeaders_Visibility");
                }
            }
        }

        public Visibility CustomHeaders_Visibility { get { return (CustomHeaders_IsVisible ? Visibility.Visible : Visibility.Collapsed); } }

        private bool m_bCustomHeadersEnabled = false;
        public bool CustomHeaders_IsEnabled
        {
            get { return m_bCustomHeadersEnabled; }
            set
            {
                if (m_bCustomHeadersEnabled != value)
                {
                    m_bCustomHeadersEnabled = value;
                    OnPropertyChanged("CustomHeaders_IsEnabled");
                }
            }
        }

        public string CustomHeaders_Filename { get { return m_data.CustomHeadersFilename; } }
        public string CustomHeaders_DisplayFilename { get { return Globals.GetDisplayPath(m_data.CustomHeadersFilename); } }
        public string CustomHeaders_Watermark { get { return GetTEXT("LID_CUSTOM_HEADERS_WATERMARK"); } }

        /// <summary>
        /// The header sheet picker needs custom headers to be visible and at least two sheets in
        /// the headers file.
        /// </summary>
        public bool CustomHeadersSheets_IsVisible { get { return CustomHeaders_IsVisible && (m_data.CustomHeadersSheets_Count >= 2); } }
        public List<CsvMappingData.CustomHeadersSheet> CustomHeadersSheets { get { return m_data.CustomHeadersSheets; } }

        /// <summary>
        /// -1 means no sheet has been chosen yet; the constructor and OnSetProfile overwrite it
        /// from the data.
        /// </summary>
        int m_iCustomHeadersSheets = -1;
        public int CustomHeadersSheets_Index
        {
            get { return CustomHeadersSheets_GetIndex(); }
            set { CustomHeadersSheets_SetIndex(value); }
        }

        public string CustomHeaders_PickLabel { get { return GetTEXT("LID_CUSTOM_HEADERS_PICK"); } }
        public RelayCommand CustomHeaders_PickCommand { get; private set; }

        #endregion

        #region Получатель
        public bool IsDstHeaders { get { return m_data.IsDstHeaders; } }
        public bool DstTypeIsGoogle { get { return m_data.DstTypeIsGoogle; } }
        public CsvHeadersVM DstHeaders { get { return m_data.DstHeaders; } }
        public string DstFileLabel { get { return GetTEXT("LID_DST_FILE_LABEL"); } }
        /// <summary>
        /// Writes straight through to the shared data, and the display form is refreshed along with
        /// the raw path.
        /// </summary>
        public string DstFilename
        {
            get { return m_data.DstFilename; }
            set
            {
                if (m_data.DstFilename != value)
                {
                    m_data.DstFilename = value;
                    OnPropertyChanged("DstFilename");
                    OnPropertyChanged("DstDisplayFilename");
                }
            }
        }
        /// <summary>
        /// Empty when there is no destination; otherwise the extension including the dot, such as
        /// ".xlsx".
        /// </summary>
        public string DstFileExt { get { return (!string.IsNullOrEmpty(DstFilename) ? Path.GetExtension(DstFilename) : string.Empty); } }
        /// <summary>
        /// True only for .xlsx or .xls, compared without case; .csv and an empty name give false.
        /// </summary>
        public bool DstFileExt_IsExcel
        {
            get
            {
                string sExt = DstFileExt;
                return !string.IsNullOrEmpty(sExt) && (string.Compare(sExt, ".xlsx", true) == 0 || string.Compare(sExt, ".xls", true) == 0);
            }
        }
        public string DstDisplayFilename { get { return Globals.GetDisplayPath(m_data.DstFilename); } }
        public string DstFileWatermark { get { return GetTEXT("LID_DST_FILE_WATERMARK"); } }
        public string DstFilePickLabel { get { return GetTEXT("LID_DST_FILE_PICK"); } }
        public RelayCommand DstFilePickCommand { get; private set; }

        #endregion

        #region Кнопки

        public string OKText { get; protected set; }
        public RelayCommand OKCommand { get; private set; }

        private bool m_bOKEnabled = true;
        public bool OKEnabled
        {
            get { return m_bOKEnabled; }
            set
            {
                if (m_bOKEnabled != value)
                {
                    m_bOKEnabled = value;
                    OnPropertyChanged("OKEnabled");
                }
            }
        }

        public string CancelText { get; protected set; }
        public RelayCommand CancelCommand { get; private set; }

        public string HelpText { get; protected set; }
        public RelayCommand HelpCommand { get; private set; }

        #endregion

        #region Прочее

        public string WindowTitle { get; protected set; }
        public string TopLabel { get; protected set; }

        private int m_iDemoStep = 0;
        public int DemoStep
        {
            get { return m_iDemoStep; }
            set
            {
                if (m_iDemoStep != value)
                {
                    m_iDemoStep = value;
                    OnPropertyChanged("DemoStep");
                }
            }
        }
        public bool IsDebug { get { return Globals.Options.IsDebug; } }
        #endregion

        #endregion

        #region Commands

        #region Src file

        /// <summary>
        /// Opens the dialog in the current source's folder with its name preselected, and loads the
        /// chosen file through the shared data. LoadSrcFile raises OnSrcLoaded, which refreshes the
        /// bindings. Exceptions are logged, not rethrown.
        /// </summary>
        protected void PickSrcFile(object o)
        {
            try
            {
                string sFileName = null;
                string sDir = null;
                if (!string.IsNullOrEmpty(SrcFilename))
                {
                    sDir = Path.GetDirectoryName(SrcFilename);
                    sFileName = Path.GetFileName(SrcFilename);
                }

                // Filter index 1 is the combined entry covering .csv, .xls, .xlsx and .xlsm.
                OpenFileDialog ofd = new OpenFileDialog()
                {
                    Title = GetTEXT("LID_SRC_FILE_PICK_OFD"),
                    Filter = GetTEXT("LID_SRC_FILE_PICK_OFD_ALL_SUPPORTED") + "|*.csv; *.xls; *.xlsx; *.xlsm|" + GetTEXT("LID_SRC_FILE_PICK_OFD_CSV") + "|*.csv|" + GetTEXT("LID_SRC_FILE_PICK_OFD_EXCEL") + "|*.xls; *.xlsx; *.xlsm",
                    FilterIndex = 1,
                    InitialDirectory = sDir,
                    FileName = sFileName,
                    Multiselect = false,
                };
                bool? bResODlg = ofd.ShowDialog();
                // ShowDialog returns null or false on cancel; only true loads the file.
                if (bResODlg.HasValue && bResODlg.Value)
                    m_data.LoadSrcFile(ofd.FileName);
            }
            catch (Exception ex)
            {
                Globals.Log.Error(MODULENAME + ".PickSrcFile", ex);
            }
        }

        /// <summary>
        /// Reloads the source only when both the old and new indices are valid. Moving from the
        /// initial -1, or clearing to -1, just updates the cached value. If the reload fails, the
        /// old index is restored through the dispatcher so the revert runs after the current
        /// binding update has finished.
        /// </summary>
        private void SrcFileSheet_Index_set(int indexNew)
        {
            int indexPrev = m_iSrcSheet;
            if (indexNew != indexPrev)
            {
                m_iSrcSheet = indexNew;
                OnPropertyChanged("SrcFileSheet_Index");
                if (indexNew >= 0 && indexPrev >= 0)
                {
                    if (!m_data.LoadSrcFile(SrcFilename, iSheet: m_iSrcSheet))
                    {
                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            m_iSrcSheet = indexPrev;
                            OnPropertyChanged("SrcFileSheet_Index");
                        }));
                    }
                }
            }
        }
        #endregion

        #region Custom headers

        /// <summary>
        /// Logs every read, and the setter logs every write, as "old -&gt; new".
        /// </summary>
        private int CustomHeadersSheets_GetIndex()
        {
            Globals.Log.Info1("CustomHeadersSheets_GetIndex", m_iCustomHeadersSheets.ToString());
            return m_iCustomHeadersSheets;
        }

        /// <summary>
        /// Unlike the source sheet, this commits whenever the new index is valid, even if the
        /// previous one was -1. The data's own index change runs with its second argument set to
        /// true. On failure, the previous index is restored on a later dispatcher turn.
        /// </summary>
        private void CustomHeadersSheets_SetIndex(int indexNew)
        {
            int indexPrev = m_iCustomHeadersSheets;
            Globals.Log.Info1("CustomHeadersSheets_SetIndex", string.Format("{0} -> {1}", indexPrev, indexNew.ToString()));
            if (indexNew != indexPrev)
            {
                m_iCustomHeadersSheets = indexNew;
                OnPropertyChanged("CustomHeadersSheets_Index");
                if (indexNew >= 0)
                {
                    if (!m_data.CustomHeadersSheets_SetIndex(indexNew, true))
                    {
                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            m_iCustomHeadersSheets = indexPrev;
                            OnPropertyChanged("CustomHeadersSheets_Index");
                        }));
                    }
                }
            }
        }
        #endregion

        #region Profile

        /// <summary>
        /// With four profiles plus the appended label, selecting index 4 (the last) opens the load
        /// dialog, and any other index selects AllNoLID_SafeGet(value). For the label, the override
        /// briefly reports that index and then clears it. This makes the combo re-read the real
        /// profile index before the dialog opens, so the label does not stay selected.
        /// </summary>
        private void Profile_Index_set(int value)
        {
            try
            {
                if (!Profile_Items_IsLastIsLoadProfile || value != (Profile_Items.Count - 1))
                    SetProfile(m_data.Profiles.AllNoLID_SafeGet(value));
                else
                {
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        m_pnProfileIndexTmp = value;
                        OnPropertyChanged("Profile_Index");
                        m_pnProfileIndexTmp = null;
                        OnPropertyChanged("Profile_Index");
                        LoadProfile(null);
                    }));
                }
            }
            catch (Exception ex)
            {
                Globals.Log.Error(MODULENAME + ".Profile_Index.set", ex);
            }
        }

        /// <summary>
        /// Looks the chosen path up among user profiles. A known profile whose file's last-write
        /// time still matches is reused as it is. A changed one is reloaded and replaces the old
        /// entry, and an unknown one is loaded and added. On any load failure, a message is shown
        /// and nothing is selected; a sharing violation gets its own text.
        /// </summary>
        protected void LoadProfile(object o)
        {
            try
            {
                OpenFileDialog ofd = new OpenFileDialog()
                {
                    Title = GetTEXT("LID_LOAD_PROFILE_DIALOG_TITLE"),
                    Filter = GetTEXT("LID_LOAD_PROFILE_DIALOG_DISPLAY_MASK", CsvProfileUser.CSVPROFILE_EXT) + string.Format("|*{0}|", CsvProfileUser.CSVPROFILE_EXT) + Globals.Lang.GetFormText("CsvPickerWnd", "LID_OFD_ALL_FILES") + "|*.*",
                    FilterIndex = 1,
                    InitialDirectory = CsvProfileUser.GetDefaultDirectory(true),
                    Multiselect = false,
                };
                bool? bResODlg = ofd.ShowDialog();
                if (!bResODlg.HasValue || !bResODlg.Value)
                    return;
                string sFileName = Path.GetDirectoryName(ofd.FileName);
                int index = m_data.Profiles.User_FindIndex(ofd.FileName);
                CsvProfileUser prevProfile = index < 0 ? null : m_data.Profiles.User(index);
                // The null-conditional operator gives lmt a null value when the profile is new, so
                // bUpdate is then false.
                DateTime? lmt = prevProfile?.ReadFileLMT();
                bool bUpdate = lmt != null && lmt.Value != prevProfile.FileLMT;
                CsvProfileUser newProfile = null;
                CsvProfileUser.ELoadResult eRes = CsvProfileUser.ELoadResult.errUnknown;
                if (prevProfile == null || bUpdate)
                {
                    newProfile = new CsvProfileUser();
                    eRes = newProfile.Load(ofd.FileName);
                }
                else
                {
                    eRes = CsvProfileUser.ELoadResult.OK;
                    newProfile = prevProfile;
                }
                if (eRes != CsvProfileUser.ELoadResult.OK)
                {
                    System.Windows.MessageBox.Show(GetTEXT((eRes == CsvProfileUser.ELoadResult.errSharingViolation) ? "LID_MSG_CANT_LOAD_PROFILE_SHARING_VIOLATION" : "LID_MSG_CANT_LOAD_PROFILE"), Globals.Lang.TEXT_APP_TITLE, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    return;
                }
                // Only newly loaded profiles change the list, and the list change then raises
                // OnProfilesChanged.
                if (prevProfile == null)
                    m_data.Profiles.AddUser(newProfile);
                else if (bUpdate)
                    m_data.Profiles.ReplaceUser(index, newProfile);
                SetProfile(newProfile);
            }
            catch (Exception ex)
            {
                Globals.Log.Error(MODULENAME + ".LoadProfile", ex);
                System.Windows.MessageBox.Show(GetTEXT("LID_MSG_CANT_LOAD_PROFILE"), Globals.Lang.TEXT_APP_TITLE, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Runs on a later dispatcher turn. It first maps the profile to combo positions. For the
        /// base Outlook profile, that is its own main index with locale 0. A localized "To" profile
        /// maps to the Outlook main index with its locale index + 1. Any other profile uses its own
        /// main index, and a null profile uses -1.
        /// </summary>
        protected void SetProfile(CsvProfileBase profile)
        {
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    int indexAllNoLID = -1, indexLIDTmp = ProfileLID_Index;
                    if (profile != null)
                    {
                        if (profile == m_data.Profiles.ToOutlook)
                        {
                            indexAllNoLID = m_data.Profiles.AllNoLID_FindIndex(m_data.Profiles.ToOutlook);
                            indexLIDTmp = 0;
                        }
                        else if (profile.eCsvProfile == ECsvProfile.To && ((CsvProfileTo)profile).Locale != null)
                        {
                            indexAllNoLID = m_data.Profiles.AllNoLID_FindIndex(m_data.Profiles.ToOutlook);
                            indexLIDTmp = m_data.Profiles.ToOutlookLID_FindIndex(profile) + 1;
                        }
                        else
                        {
                            indexAllNoLID = m_data.Profiles.AllNoLID_FindIndex(profile);
                        }
                    }
                    // When the main selection is about to change, the locale row is hidden. This
                    // stops it from showing stale state while the data switches profiles.
                    if (this.Profile_Index != indexAllNoLID)
                    {
                        m_pbProfileLIDVisible = false;
                        OnPropertyChanged("ProfileLID_IsVisible");
                    }
                    // When the data rejects the profile, both combos are shown the computed
                    // indices through the overrides and then re-read the data's own values once
                    // the overrides are cleared.
                    if (!m_data.SetProfile(profile, false))
                    {
                        m_pnProfileIndexTmp = indexAllNoLID; OnPropertyChanged("Profile_Index");
                        m_pnProfileLIDIndexTmp = indexLIDTmp; OnPropertyChanged("ProfileLID_Index");
                        m_pnProfileIndexTmp = null; OnPropertyChanged("Profile_Index");
                        m_pnProfileLIDIndexTmp = null; OnPropertyChanged("ProfileLID_Index");
                    }
                    // Drops the visibility override so the locale row follows the profile now in
                    // the data.
                    m_pbProfileLIDVisible = null;
                    OnPropertyChanged("ProfileLID_IsVisible");
                }
                catch (Exception ex)
                {
                    Globals.Log.Error(MODULENAME + ".Profile_Set", ex);
                }
            }));
        }

        #endregion

        #region Custom headers

        /// <summary>
        /// An empty or null result from the picker leaves everything unchanged. Otherwise the
        /// header file is applied through the data's SetProfile overload that takes a filename.
        /// </summary>
        protected void PickCustomHeaders(object o)
        {
            string sFilename = m_data.PickCustomHeadersFilename(o);
            if (!string.IsNullOrEmpty(sFilename))
                m_data.SetProfile(sFilename, false);
        }

        #endregion

        #region DstFile

        /// <summary>
        /// Offers three formats in the fixed order .csv, .xlsx and .xls. The dialog starts from the
        /// current destination, or else from a name generated from the source. The filter entry is
        /// preselected to match that name's extension.
        /// </summary>
        protected void PickDstFile(object o)
        {
            try
            {
                string sFileName = null;
                string sDir = null;
                List<string> dstExt = new List<string>() { ".csv", ".xlsx", ".xls" };
                Dictionary<string, int> dstExtIndex = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                string sFilter = string.Empty;
                int iFilterIndex = 1;
                for (int n = 0; n < dstExt.Count; n++)
                {
                    string ext = dstExt[n];
                    // Label keys are built from the upper-cased extension, such as
                    // LID_DST_FILE_PICK_SFD_XLSX. The result reads
                    // "labelCsv|*.csv|labelXlsx|*.xlsx|labelXls|*.xls", and dstExtIndex maps
                    // .csv→1, .xlsx→2 and .xls→3.
                    sFilter += string.Format("{0}{1}|*{2}", sFilter.Length == 0 ? "" : "|", GetTEXT("LID_DST_FILE_PICK_SFD_" + ext.Substring(1).ToUpper()), ext);
                    dstExtIndex[ext] = n + 1;
                }

                if (!string.IsNullOrEmpty(DstFilename))
                {
                    sDir = Path.GetDirectoryName(DstFilename);
                    sFileName = Path.GetFileName(DstFilename);
                    iFilterIndex = 1;
                }
                else if (!string.IsNullOrEmpty(SrcFilename))
                {
                    string sDstFilename = GenerateDstFilename(SrcFilename);
                    sDir = Path.GetDirectoryName(sDstFilename);
                    sFileName = Path.GetFileName(sDstFilename);
                    iFilterIndex = 1;
                }
                else
                {
                    iFilterIndex = 1;
                }

                string sExt1;
                int iFilterIndex1;
                if (!string.IsNullOrEmpty(sFileName))
                {
                    sExt1 = Path.GetExtension(sFileName);
                    // The lookup ignores case, so "a.XLSX" selects filter 2. An extension not in
                    // the list, such as .txt, falls back to filter 1.
                    if (!dstExtIndex.TryGetValue(sExt1, out iFilterIndex1))
                        iFilterIndex1 = 1;
                }
                else
                {
                    iFilterIndex1 = 1;
                }

                SaveFileDialog sfd = new SaveFileDialog()
                {
                    Title = GetTEXT("LID_DST_FILE_PICK_SFD"),
                    Filter = sFilter,
                    FilterIndex = iFilterIndex1,
                    InitialDirectory = sDir,
                    FileName = sFileName,
                };
                bool? bResODlg = sfd.ShowDialog();
                // Assigning through the property also raises the display-name change.
                if (bResODlg.HasValue && bResODlg.Value)
                    DstFilename = sfd.FileName;
            }
            catch (Exception ex)
            {
                Globals.Log.Error(MODULENAME + ".PickDstFile", ex);
            }
        }
        #endregion

        #region Help

        protected virtual void Help(object o)
        {
            Globals.Lib4Team.ShowContextHelp("CsvMappingWizard.htm");
        }
        #endregion

        #region Cancel

        /// <summary>
        /// Close is assigned by the window after construction, so this calls the window's own
        /// Close.
        /// </summary>
        protected virtual void Cancel(object o)
        {
            Close.Invoke();
        }
        #endregion

        #region OK

        protected virtual void OK(object o)
        {
            Next(o);
        }

        /// <summary>
        /// Before moving on, it asks for any missing source or destination through the same pickers
        /// the buttons use. If the user cancels, the wizard stays on page one.
        /// </summary>
        private void Next(object o)
        {
            try
            {
                if (!IsSrc)
                {
                    PickSrcFile(o);
                    if (!IsSrc)
                        return;
                }
                if (string.IsNullOrEmpty(DstFilename))
                {
                    PickDstFile(o);
                    if (string.IsNullOrEmpty(DstFilename))
                        return;
                }
            }
            catch (Exception ex)
            {
                Globals.Log.Error(MODULENAME + ".Next.Validate", ex);
            }

            // The page number is set to 2 before page one can close, so closing it from page two
            // skips the reopen-or-shutdown step in OnClosed. An existing page-two window is
            // reused: it is shown, restored from minimized and activated. On any failure, the
            // error is logged and this window closes.
            try
            {
                CsvMapping1Wnd wnd1 = CsvMapping1Wnd.Instance;
                CsvMapping2Wnd wnd = CsvMapping2Wnd.Instance;

                wnd1.Hide();
                m_data.ActiveWizardPage = 2;

                if (wnd == null)
                {
                    wnd = new CsvMapping2Wnd(m_data);
                    wnd.Show();
                }
                else
                {
                    // Makes the reused page re-read its settings visibility, since the shared data
                    // may have changed while page one was active.
                    wnd.VM.OnPropertyChanged("SettingsIsVisible");
                    if (!wnd.IsVisible)
                        wnd.Show();
                    if (wnd.WindowState == WindowState.Minimized)
                        wnd.WindowState = WindowState.Normal;
                    wnd.Activate();
                }

                wnd.VM.ShowLimitsII(200);
            }
            catch (Exception ex)
            {
                Globals.Log.Error(MODULENAME + ".Next", ex);
                Close.Invoke();
            }
        }
        #endregion


        #endregion

    }
    #endregion

    /// <summary>
    /// Interaction logic for CsvMapping1Wnd.xaml
    /// </summary>
    public partial class CsvMapping1Wnd : Window
    {
        #region Construction

        /// <summary>
        /// Kept so OnClosed can read the wizard page and the close behavior after the view model
        /// has let go of its events.
        /// </summary>
        private CsvMappingData m_data;

        /// <summary>
        /// Set by the constructor and cleared in OnClosed. Next reads it to find the window to
        /// hide.
        /// </summary>
        internal static CsvMapping1Wnd Instance { get; private set; }
        internal CsvMapping1VM VM { get; private set; }

        internal CsvMapping1Wnd(CsvMappingData data)
        {
            InitializeComponent();

            m_data = data;

            VM = new CsvMapping1VM(data);
            // Gives the view model a way to close this window, used by Cancel and by the failure
            // path in Next.
            VM.Close = Close;
            DataContext = VM;
            Instance = this;
            Closed += OnClosed;
        }

        /// <summary>
        /// Clears the static instance and unsubscribes the view model from the shared data. Closing
        /// this window always closes page two as well.
        /// </summary>
        private void OnClosed(object sender, EventArgs e)
        {
            Instance = null;
            if (VM != null)
                VM.DetachEvents();
            if (CsvMapping2Wnd.Instance != null)
                CsvMapping2Wnd.Instance.Close();
            // Runs only when page one was still active. After Next has switched to page two,
            // closing this window does nothing more here.
            if (m_data.ActiveWizardPage == 1)
            {
                if (m_data.OpenMainWizardAfterClose)
                {
                    // NOTE: Dispatcher.BeginInvoke(...) is used to avoid the wait cursor by introducing a small latency.
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        Globals.ShowWizard(EWizardStartupMode.Default);
                    }));
                }
                else
                {
                    // Collects garbage, then asks the application to shut down if nothing else is
                    // using it.
                    GC.Collect();
                    Globals.ShutdownIfNotUsed(true);
                }
            }
        }

        #endregion
    }
}
