/*
 * Backs a dialog where the user collects vCard files, from a file dialog or from one folder, and
 * ticks the ones to use. VcfPickerVM keeps one VcfPickerItemVM per file and sorts them through the
 * window's CollectionViewSource. It converts to and from plain VcfPickerItem records through
 * Items. Each item's check change calls back into the view model, which recomputes the select-all
 * tri-state and the OK button state. Adding many files runs a synchronous loop that pumps
 * messages, so closing the window during it is vetoed and turned into a cancel request that the
 * loop checks after each file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.ComponentModel;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using MVVM;
using MVVM.Commands;
using MVVM.ViewModels;
using System.Windows.Data;
using Microsoft.Win32;

namespace vCardWizard
{
    /// <summary>
    /// Row model for one file. It reads name, creation time and size from disk when built, and
    /// reports check changes to its owner through CheckedStateChanged.
    /// </summary>
    public class VcfPickerItemVM : ViewModel
    {
        /// <summary>
        /// Raised by SetCheckedEx unless the caller suppresses it; VcfPickerVM subscribes when it
        /// adds the item so it can refresh its controls.
        /// </summary>
        public event Action CheckedStateChanged;

        /// <summary>
        /// Cached display form of the file's folder; null means it is not computed yet.
        /// </summary>
        private string m_sDisplayDir;

        public string FilePath
        {
            get { return m_sFilePath; }
            set
            {
                m_sFilePath = value;
                // Clears the cache so DisplayDir is rebuilt from the new path on its next read.
                m_sDisplayDir = null;
            }
        }
        private string m_sFilePath;

        public bool IsChecked
        {
            get { return m_bChecked; }
            // Goes through SetCheckedEx with defaults, so a plain assignment both notifies
            // bindings and raises CheckedStateChanged.
            set { this.SetCheckedEx(value); }
        }
        private bool m_bChecked;

        public string NameExt { get; set; }
        public string DisplayDir
        {
            get
            {
                // Computed on first read only, because FilePath is the one input and its setter
                // resets the cache.
                if (m_sDisplayDir == null)
                {
                    m_sDisplayDir = Globals.GetDisplayPath(Path.GetDirectoryName(m_sFilePath));
                }
                return m_sDisplayDir;
            }
        }
        public DateTime DateCreated { get; set; }
        public long Size { get; set; }
        public int Order { get; set; } 
        
        public VcfPickerItemVM(VcfPickerItem item)
            : this(item.FilePath, item.IsChecked)
        {
        }

        /// <summary>
        /// Fields get defaults first, then are overwritten from FileInfo. FileInfo rejects a
        /// malformed path, and its Length throws for a file that does not exist. Either failure
        /// escapes the constructor, so callers wrap it in try/catch and skip the file. IsChecked is
        /// set while nothing is subscribed yet, so no event reaches an owner here.
        /// </summary>
        public VcfPickerItemVM(string sFilePath, bool bChecked=true)
        {
            this.FilePath = string.Empty;
            this.NameExt = string.Empty;
            this.DateCreated = DateTime.Now;
            this.Size = 0;
            this.IsChecked = bChecked;
           
            FileInfo dfi = new FileInfo(sFilePath);
            this.FilePath = dfi.FullName;
            this.NameExt = dfi.Name;
            this.DateCreated = dfi.CreationTime;
            this.Size = dfi.Length;
        }

        public VcfPickerItem ToItem()
        {
            return new VcfPickerItem
            {
                FilePath = this.FilePath,
                IsChecked = this.IsChecked,
            };
        }

        /// <summary>
        /// Always raises PropertyChanged for IsChecked, even when the value is unchanged. Bulk
        /// updates pass bRiseEvent false, which avoids one owner refresh per item; the caller then
        /// refreshes once at the end.
        /// </summary>
        public void SetCheckedEx(bool bChecked, bool bRiseEvent=true, bool bOnPropChanged = true)
        {
            m_bChecked = bChecked;
            this.OnPropertyChanged("IsChecked");
            if(bRiseEvent) OnCheckStateChanged();
        }

        protected void OnCheckStateChanged()
        {
            if(this.CheckedStateChanged != null)
            {
                this.CheckedStateChanged();
            }
        }
    }

    /// <summary>
    /// View model for the picker window. Close and OkAction are delegates supplied by the window,
    /// and m_viewSource is the window's sorted view of ItemsVM.
    /// </summary>
    class VcfPickerVM : WindowExVM
    {
        private const string MODULENAME = "VcfPickerVM";

        private const string LANG_SECTION = "VcfPickerWnd";

        public Action OkAction;

        private ObservableCollection<VcfPickerItemVM> m_itemsVM;
        private CollectionViewSource m_viewSource;
        private string m_sLastBrowserFolder;

        public RelayCommand BrowseCommand { get; private set; }
        public RelayCommand AddFolderCommand { get; private set; }

        public RelayCommand HelpCommand { get; private set; }
        public RelayCommand OkCommand { get; private set; }
        public RelayCommand CancelCommand { get; private set; }
  
        /// <summary>
        /// Bit flags: 0x01 means a bulk add is running and 0x02 marks a cancel request, so
        /// CancelLoading is both bits set. None is idle.
        /// </summary>
        private enum EProgressState { _Cancel = 0x02, None = 0x00, Loading = 0x01, CancelLoading = 0x03 };
        private EProgressState m_eProgressState;
        /// <summary>
        /// The progress panel and the file list swap visibility, and both are driven only by
        /// whether the state is None.
        /// </summary>
        public Visibility Progress_Visibility { get { return (m_eProgressState == EProgressState.None) 
            ? Visibility.Collapsed : Visibility.Visible; } }
        public Visibility lvFiles_Visibility { get { return (m_eProgressState == EProgressState.None) 
            ? Visibility.Visible : Visibility.Collapsed; } }
        public bool lvFiles_IsEnabled { get { return m_eProgressState == EProgressState.None; } }
        public bool BrowseEnabled { get { return m_eProgressState == EProgressState.None; } }
        public bool AddFolderEnabled { get { return m_eProgressState == EProgressState.None; } }
        /// <summary>
        /// OK is enabled when idle and either the list is empty or something is ticked. With an
        /// empty list, Ok then tells the user to select files.
        /// </summary>
        public bool OkEnabled { get { return m_eProgressState == EProgressState.None && (m_itemsVM.Count == 0 || this.ItemsVM_AnyChecked()); } }
        /// <summary>
        /// Cancel stays usable during loading so the user can request a cancel, but it is disabled
        /// once that request is pending.
        /// </summary>
        public bool CancelEnabled { get { return m_eProgressState != EProgressState.CancelLoading; } }

        public ObservableCollection<VcfPickerItemVM> ItemsVM { get { return m_itemsVM; } }

        public string TEXT_TITLE { get { return GetTEXT("LID_TITLE"); } }
        public string TEXT_LBL_TOP { get { return GetTEXT("LID_LBL_TOP"); } }
        public string TEXT_BTN_ADD_FILES{ get { return GetTEXT("LID_BTN_ADD_FILES"); } }
        public string TEXT_OFD_VCF { get { return GetTEXT("LID_OFD_VCF"); } }
        public string TEXT_OFD_ALL_FILES { get { return GetTEXT("LID_OFD_ALL_FILES"); } }
        public string TEXT_BTN_ADD_FOLDER{ get { return GetTEXT("LID_BTN_ADD_FOLDER"); } }
        public string TEXT_LBL_PLEASE_WAIT{ get { return GetTEXT("LID_LBL_PLEASE_WAIT"); } }
        public string TEXT_COL_NAME_EXT { get { return GetTEXT("LID_COL_NAME_EXT"); } }
        public string TEXT_COL_CREATED { get { return GetTEXT("LID_COL_CREATED"); } }
        public string TEXT_COL_SIZE { get { return GetTEXT("LID_COL_SIZE"); } }
        public string TEXT_COL_DISPLAY_DIR { get { return GetTEXT("LID_COL_DISPLAY_DIR"); } }
        public string TEXT_BTN_OK{ get { return GetTEXT("LID_BTN_OK"); } }
        public string TEXT_BTN_CANCEL{ get { return GetTEXT("LID_BTN_CANCEL"); } }
        public string TEXT_BTN_HELP{ get { return GetTEXT("LID_BTN_HELP"); } }

        /// <summary>
        /// Looks up localized UI text for this window's section by its string id.
        /// </summary>
        private string GetTEXT(string sLID)
        {
            return Globals.Lang.GetFormText(LANG_SECTION, sLID);
        }

        private EProgressState ProgressState
        {
            get { return m_eProgressState; }
            set
            {
                if(m_eProgressState == value) return;

                // Compares the old and new value bit by bit, so notifications fire only for the
                // properties that depend on the bit that flipped. For example, going from Loading
                // to CancelLoading changes only the cancel bit, so only CancelEnabled is notified.
                bool bProgressVisibilityChanged = ((m_eProgressState & EProgressState.Loading) != (value & EProgressState.Loading));
                bool bCancelStateChanged = ((m_eProgressState & EProgressState._Cancel) != (value & EProgressState._Cancel));

                m_eProgressState = value;
                if(bProgressVisibilityChanged) 
                {
                    this.OnPropertyChanged("BrowseEnabled");
                    this.OnPropertyChanged("AddFolderEnabled");
                    this.OnPropertyChanged("OkEnabled");
                    // Leaving loading updates visibility at once. Entering loading delays the
                    // visibility notifications by 500 ms; since the getters read the current state
                    // when bindings query them, a short load that has already returned to None
                    // still shows the list.
                    if(m_eProgressState == EProgressState.None)
                    {
                        this.OnPropertyChanged("Progress_Visibility");
                        this.OnPropertyChanged("lvFiles_Visibility");
                    }
                    else
                    {
                        this.OnPropertyChangedDelayed("Progress_Visibility", 500);
                        this.OnPropertyChangedDelayed("lvFiles_Visibility", 500);
                    }
                }
                if(bCancelStateChanged) 
                {
                    this.OnPropertyChanged("CancelEnabled");
                }
            }
        }

        /// <summary>
        /// The view source must be the one the window's list is bound to, because Sort writes its
        /// sort descriptions into it.
        /// </summary>
        internal VcfPickerVM(CollectionViewSource viewSource)
        {
            m_itemsVM = new ObservableCollection<VcfPickerItemVM>();

            m_viewSource = viewSource;
            this.BrowseCommand = new RelayCommand(this.Browse);
            this.AddFolderCommand = new RelayCommand(this.AddFolder);
          
            this.HelpCommand = new RelayCommand(this.Help);
            this.OkCommand = new RelayCommand(this.Ok);
            this.CancelCommand = new RelayCommand(this.Cancel);

            // Starts with ticked files first. Because the current sort property is still "", this
            // call always applies a sort.
            this.Sort("IsChecked", ListSortDirection.Descending);
        }

        /// <summary>
        /// Last tri-state value handed to bindings, so UpdateControls can raise IsAllChecked only
        /// when the computed value differs.
        /// </summary>
        private bool? m_pbAllChecked_ = false;

        public Visibility colIsChecked_SortingArrowUpVisibility { get { return this.col_SortingArrowVisibility("IsChecked", true); } }
        public Visibility colIsChecked_SortingArrowDnVisibility { get { return this.col_SortingArrowVisibility("IsChecked", false); } }
        public Visibility colNameExt_SortingArrowUpVisibility { get { return this.col_SortingArrowVisibility("NameExt", true); } }
        public Visibility colNameExt_SortingArrowDnVisibility { get { return this.col_SortingArrowVisibility("NameExt", false); } }
        public Visibility colDateCreated_SortingArrowUpVisibility { get { return this.col_SortingArrowVisibility("DateCreated", true); } }
        public Visibility colDateCreated_SortingArrowDnVisibility { get { return this.col_SortingArrowVisibility("DateCreated", false); } }
        public Visibility colSize_SortingArrowUpVisibility { get { return this.col_SortingArrowVisibility("Size", true); } }
        public Visibility colSize_SortingArrowDnVisibility { get { return this.col_SortingArrowVisibility("Size", false); } }
        public Visibility colDisplayDir_SortingArrowUpVisibility { get { return this.col_SortingArrowVisibility("DisplayDir", true); } }
        public Visibility colDisplayDir_SortingArrowDnVisibility { get { return this.col_SortingArrowVisibility("DisplayDir", false); } }
        
        private string m_sSortingProp = "";
        /// <summary>
        /// Each column has an up and a down arrow. A column that is not sorted gets a Hidden up
        /// arrow, which keeps its layout space, and a Collapsed down arrow. The sorted column shows
        /// only the arrow matching the direction. For example, when sorting by Size descending,
        /// Size's down arrow is Visible and its up arrow is Collapsed.
        /// </summary>
        private Visibility col_SortingArrowVisibility(string sProp, bool bUp)
        {
            if(m_sSortingProp != sProp) return bUp ? Visibility.Hidden : Visibility.Collapsed;
            if(((bUp) && m_eSortingDirection != ListSortDirection.Ascending) || ((!bUp) && m_eSortingDirection != ListSortDirection.Descending))
            {
                return Visibility.Collapsed;
            } 
            return Visibility.Visible;
        }

        private ListSortDirection m_eSortingDirection;
        public void Sort(string sSortingProp, ListSortDirection? peSortingDirection = null)
        {
            // An explicit direction is used as given. Without one the default is ascending, and a
            // null property falls back to NameExt.
            ListSortDirection eSortingDirection = (peSortingDirection != null) ? ((ListSortDirection)peSortingDirection) : ListSortDirection.Ascending;
            if( sSortingProp == null) sSortingProp = "NameExt";
            
            // Clicking the current column again without a direction flips it. For example, a
            // second Sort("Size") after Size ascending gives Size descending.
            if((peSortingDirection == null) && (m_sSortingProp == sSortingProp))
            {
                eSortingDirection = (m_eSortingDirection == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending;
            }
            
            if(m_sSortingProp != sSortingProp || m_eSortingDirection != eSortingDirection)
            {
                string sCurSortingProp = this.m_sSortingProp;

                m_viewSource.SortDescriptions.Clear(); // Clear the sort description when changing a property, but before adding a new sort description
                m_viewSource.SortDescriptions.Add(new SortDescription(sSortingProp, eSortingDirection));
                // Tie-breakers follow the primary key in a fixed order: name, then folder, then
                // creation date. Any key equal to the primary is skipped. For example,
                // Sort("Size") yields Size, NameExt, DisplayDir, DateCreated, and
                // Sort("DisplayDir") yields DisplayDir, NameExt, DateCreated.
                if (sSortingProp != "NameExt")
                {
                    m_viewSource.SortDescriptions.Add(new SortDescription("NameExt", ListSortDirection.Ascending));
                }
                if (sSortingProp != "DisplayDir")
                {
                    m_viewSource.SortDescriptions.Add(new SortDescription("DisplayDir", ListSortDirection.Ascending));
                }
                if (sSortingProp != "DateCreated")
                {
                    m_viewSource.SortDescriptions.Add(new SortDescription("DateCreated", ListSortDirection.Ascending));
                }
               
                m_sSortingProp = sSortingProp;
                m_eSortingDirection = eSortingDirection;
                // Re-notifies both arrows of the previously sorted column and, if the column
                // changed, of the new one. On the first call the old name is "", which produces
                // property names that no binding uses.
                this.OnPropertyChanged(string.Format("col{0}_SortingArrowUpVisibility", sCurSortingProp));
                this.OnPropertyChanged(string.Format("col{0}_SortingArrowDnVisibility", sCurSortingProp));
                if(m_sSortingProp != sCurSortingProp)
                {
                    this.OnPropertyChanged(string.Format("col{0}_SortingArrowUpVisibility", m_sSortingProp));
                    this.OnPropertyChanged(string.Format("col{0}_SortingArrowDnVisibility", m_sSortingProp));
                }
            }
        }

        /// <summary>
        /// Plain records for storage or handoff. The getter returns null rather than an empty array
        /// when there are no items, and the setter rebuilds the list without checking the files'
        /// contents.
        /// </summary>
        public VcfPickerItem[] Items
        {
            get
            {
                VcfPickerItem[] items = null;
                if (m_itemsVM.Count == 0)
                {
                    return null;
                }
                items = new VcfPickerItem[m_itemsVM.Count];
                for (int i = 0; i < m_itemsVM.Count; i++)
                {
                    items[i] = m_itemsVM[i].ToItem();
                }
                return items;
            }
            set
            {
                this.SetItems(value);
            }
        }

        private VcfPickerItemVM FindItem(string sFilePath)
        {
            // Duplicate detection ignores case when comparing paths, so the same file given with
            // different casing is treated as already present.
            return m_itemsVM.FirstOrDefault(f => string.Compare(sFilePath, f.FilePath, true) == 0);
        }

        private void SetItems(VcfPickerItem[] arItems)
        {
            // Replaces the whole collection rather than clearing it, so items from before the call
            // are dropped.
            m_itemsVM = new ObservableCollection<VcfPickerItemVM>();
            if ((arItems != null) && (arItems.GetLength(0) > 0))
            {
                foreach (VcfPickerItem item in arItems)
                {
                    VcfPickerItemVM itemVM = null;
                    try
                    {
                        // A record whose file can no longer be read is skipped and its IsChecked
                        // is cleared on the caller's array.
                        itemVM = new VcfPickerItemVM(item);
                    }
                    catch { item.IsChecked = false; }
                    if (itemVM != null)
                        AddItem_(itemVM, EAddFlags.DontVerify, false);
                }
            }

            UpdateControls();
        }

        /// <summary>
        /// Verify is bit 0x01; VerifySilent sets that bit plus 0x02, so testing for the Verify bit
        /// also matches VerifySilent.
        /// </summary>
        [Flags]
        private enum EAddFlags { DontVerify = 0x0000, Verify = 0x0001, VerifySilent = 0x0003 }

        private void AddItems(string[] arFilenames)
        {
            int nCount = arFilenames.GetLength(0);
            if (nCount <= 0) return;
            // A single file is handled immediately without the progress state. An existing entry
            // is only re-ticked, and its check event refreshes the controls. A new file is
            // verified with an error box if it is invalid.
            if (nCount <= 1)
            {
                string sFilePath = arFilenames[0];
                VcfPickerItemVM foundItem = FindItem(sFilePath);
                if (foundItem != null)
                {
                    if (!foundItem.IsChecked) { foundItem.IsChecked = true; }
                }
                else
                {
                    // If the file cannot be read, foundItem stays null and nothing is added or
                    // reported.
                    try { foundItem = new VcfPickerItemVM(sFilePath); }
                    catch { }
                    if (foundItem != null)
                    {
                        // If there is only one file, alert invalid file
                        AddItem_(foundItem, EAddFlags.Verify);
                    }
                }
            }
            else
            {
                // Several files are processed with the progress state raised. Invalid files are
                // skipped silently, and the controls are refreshed once after the loop instead of
                // once per item.
                this.ProgressState = EProgressState.Loading;
                foreach (string sFilePath in arFilenames)
                {
                    VcfPickerItemVM foundItem = FindItem(sFilePath);
                    if (foundItem != null)
                    {
                        // Re-ticks a duplicate without raising its event, leaving the refresh for
                        // the end of the loop.
                        if (!foundItem.IsChecked) { foundItem.SetCheckedEx(true, false); }
                    }
                    else
                    {
                        try { foundItem = new VcfPickerItemVM(sFilePath); }
                        catch { }
                        if (foundItem != null)
                        {
                            AddItem_(foundItem, EAddFlags.VerifySilent, false);
                        }
                    }
                    // Pumps pending window messages so a click on Cancel or a window close can run
                    // between files of this synchronous loop.
                    System.Windows.Forms.Application.DoEvents();
                    // A close during loading was vetoed by OnWindowClosing and turned into
                    // CancelLoading. Resetting to None before calling Close again lets this second
                    // close pass the veto.
                    if (this.ProgressState == EProgressState.CancelLoading)
                    {
                        this.ProgressState = EProgressState.None;
                        this.Close();
                        return;
                    }
                }
                this.UpdateControls();
                this.ProgressState = EProgressState.None;
            }
        }

        private void AddItem_(VcfPickerItemVM itemVM, EAddFlags eFlags, bool bUpdateControls = true)
        {
            // The silent flag is only meaningful together with Verify; DontVerify adds the file
            // unchecked.
            bool bVerify = (eFlags & EAddFlags.Verify) == EAddFlags.Verify;
            bool bSilentWhenBad = (eFlags & EAddFlags.VerifySilent) == EAddFlags.VerifySilent;
            bool bVcfValid = true;
            try
            {
                // A converter exception is logged and counted as an invalid file rather than
                // propagated.
                if (bVerify) bVcfValid = Globals.CardConverter.IsCardFileValid(itemVM.FilePath);
            }
            catch (Exception ex)
            {
                Globals.Log.Error("VcfPickerVM.AddItem_", ex);
                bVcfValid = false;
            }

            // An invalid file is never added. Silent mode only logs it, and otherwise an error
            // message box is shown.
            if (bVerify && !bVcfValid)
            {
                if (bSilentWhenBad)
                {
                    Globals.Log.InfoFormat("VcfPickerVM.AddItem_", "Skipping invalid vcard file({0})", itemVM.FilePath);
                    return;
                }
                MessageBox.Show(Globals.Lang.TEXT_MSGBOX_VCARD_FILE_BAD, Globals.Lang.TEXT_APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Subscribes before the item joins the list, so every later check change refreshes the
            // controls.
            itemVM.CheckedStateChanged += this.itemVM_OnCheckedStateChanged;
            // Order is a running counter across all additions, starting at 0, so it records
            // insertion sequence. It is not reset when SetItems replaces the list.
            itemVM.Order = m_nOrder++;
            m_itemsVM.Add(itemVM);
            if (bUpdateControls) this.UpdateControls();
        }

        private void itemVM_OnCheckedStateChanged()
        {
            this.UpdateControls();
        }

        public bool IsAllCheckedEnabled
        {
            get { return m_bAllCheckedEnabled; }
            set
            {
                if (m_bAllCheckedEnabled != value)
                {
                    m_bAllCheckedEnabled = value;
                    this.OnPropertyChanged("IsAllCheckedEnabled");
                }
            }
        }
        private bool m_bAllCheckedEnabled;

        public bool? IsAllChecked
        {
            get
            {
                m_pbAllChecked_ = CalcIsAllChecked();
                return m_pbAllChecked_;
            }
            set
            {
                // A null value unchecks every item, and any non-null value, true or false, checks
                // every item. Per-item events are suppressed to avoid one refresh per row.
                bool bCheckAll = value.HasValue;

                foreach (VcfPickerItemVM itemVM in m_itemsVM)
                {
                    if (bCheckAll != itemVM.IsChecked)
                    {
                        itemVM.SetCheckedEx(bCheckAll, false);
                    }
                }
                // The refresh is queued on the dispatcher instead of run inline, so it runs after
                // the current property set has returned.
                Dispatcher.CurrentDispatcher.BeginInvoke((Action)
                     delegate()
                     {
                         this.UpdateControls();
                     });
            }
        }

        private int m_nOrder;

        /// <summary>
        /// Returns false for an empty list, true if all items are ticked, false if none are, and
        /// null if they are mixed.
        /// </summary>
        private bool? CalcIsAllChecked()
        {
            bool? pb = null;
            if (m_itemsVM.Count == 0)
            {
                pb = false;
            }
            else
            {
                int nCountChecked = 0;
                int nCountUnchecked = 0;
                foreach (VcfPickerItemVM itemVM in m_itemsVM)
                {
                    if (itemVM.IsChecked)
                    {
                        nCountChecked++;
                    }
                    else
                    {
                        nCountUnchecked++;
                        // Stops early once a checked item was followed by an unchecked one. For
                        // example, [ticked, unticked, ticked] stops at the second item with counts
                        // 1 and 1, giving null.
                        if (nCountChecked > 0) break;
                    }
                }
                if ((nCountChecked > 0) && (nCountUnchecked > 0)) pb = null;
                else pb = (nCountChecked > 0);
            }
            return pb;
        }

        private void UpdateControls()
        {
            // Comparing with the cached value avoids redundant IsAllChecked notifications; the
            // getter then stores the new value.
            if (m_pbAllChecked_ != CalcIsAllChecked()) this.OnPropertyChanged("IsAllChecked");
            this.OnPropertyChanged("OkEnabled");
            this.IsAllCheckedEnabled = (m_itemsVM.Count > 0);
        }

        private void Browse(object o)
        {
            try
            {
                OpenFileDialog dlg = new OpenFileDialog();
                // The filter is built as "label|*.vcf|label|*.*". FilterIndex is 1-based, so 1
                // preselects the vCard filter.
                dlg.Filter = String.Format("{0}|*.vcf|{1}|*.*", TEXT_OFD_VCF, TEXT_OFD_ALL_FILES);
                dlg.FilterIndex = 1;
                dlg.Multiselect = true;

                bool? result = dlg.ShowDialog();
                // ShowDialog returns null or false when the user cancels, and then nothing is
                // added.
                if ((result == null) || (result == false))
                    return;

                this.AddItems(dlg.FileNames);
            }
            catch (Exception ex)
            {
                Globals.Log.Error("VcfPickerVM.Browse", ex);
            }
        }

        /// <summary>
        /// Called by the window once it is visible. If the list is still empty, it opens the folder
        /// picker straight away.
        /// </summary>
        public void OnEnter(Window wnd)
        {
            if (m_itemsVM.Count == 0) this.AddFolder(wnd);
        }

        private void AddFolder(object o)
        {
            try
            {
                // The picker starts from the last folder chosen in this dialog, falling back to
                // the user's Personal folder, and asks for read permission checks.
                string sFolder = Globals.PickDirectory(m_sLastBrowserFolder, EPickDirectoryFlags.CheckReadPermissions, Environment.SpecialFolder.Personal);
                if (!string.IsNullOrEmpty(sFolder))
                {
                    m_sLastBrowserFolder = sFolder;
                    // This overload lists only the folder's top level, so subfolders are not
                    // searched.
                    string[] files = Directory.GetFiles(sFolder);
                    int nCount = (files != null) ? files.GetLength(0) : 0;

                    List<string> goodFiles = new List<string>();
                    if (nCount > 0)
                    {
                        foreach (string filepath in files)
                        {
                            FileInfo dfi = new FileInfo(filepath);
                            // Only the extension is checked here, ignoring case. A folder with
                            // exactly one match goes through the single-file path, which shows an
                            // error box if the file is invalid.
                            if (dfi.Extension.Equals(".vcf", StringComparison.InvariantCultureIgnoreCase))
                            {
                                goodFiles.Add(filepath);
                            }
                        }
                        if (goodFiles.Count > 0)
                        {
                            AddItems(goodFiles.ToArray());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.Log.Error("VcfPickerVM.AddFolder", ex);
            }
        }

        /// <summary>
        /// Opens the context help page for adding contacts through Globals.Lib4Team.
        /// </summary>
        private void Help(object o)
        {
            ((JaldaRel.Licensing.Wrapper.CLib4Team)Globals.Lib4Team).ShowContextHelp("Adding_Contacts_to_transfer_from_Outlook_Apple_or_Gmail.htm");
        }

        private void Ok(object o)
        {
            // The command parameter is expected to be the window, which owns the message box.
            if (!this.ItemsVM_AnyChecked())
            {
                System.Windows.MessageBox.Show((o as Window), Globals.Lang.TEXT_MSGBOX_SELECT_VCARD_FILES);
                return;
            }
            // The window sets OkAction to set DialogResult to true and close itself.
            this.OkAction();

        }
        private void Cancel(object o)
        {
            // Goes through the window's Closing handler, so during loading this becomes a cancel
            // request instead of a close.
            this.Close();
        }

        internal void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // Vetoes any close while not idle and marks the load as cancelled. The loop in
            // AddItems sees the mark and performs the real close.
            if (m_eProgressState != EProgressState.None)
            {
                e.Cancel = true;
                this.ProgressState = EProgressState.CancelLoading;
            }
        }

        private bool ItemsVM_AnyChecked()
        {
            // False for an empty list, otherwise true if at least one item is ticked.
            return m_itemsVM.Count > 0 && m_itemsVM.Any(f => f.IsChecked);
        }
    }
}
