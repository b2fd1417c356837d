/*
 * Lets the user build a list of vCard files, each with a check mark, by picking files or a folder,
 * and returns the list as path-and-check records. PickFilesItemVM wraps one file, reads its name,
 * creation time and size once, and raises CheckedStateChanged when its mark changes singly.
 * PickFilesVM subscribes to that event on each item that passes AddItem_ and answers with
 * UpdateControls, which refreshes the tri-state all-checked box and the Ok button. Adding many
 * files runs inside a loading state that disables the browse, folder, Ok and list controls, and
 * closing the window cancels it. Sorting is applied to the view source passed in at construction,
 * not to the collection itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

using CardConverter4Team;

using MVVM;
using MVVM.ViewModels;
using MVVM.Commands;

namespace vCardWizard
{
    /// <summary>
    /// 
    /// </summary>
    public class PickFilesItem
    {
        //
        public string FilePath;
        public bool IsChecked;
    }


    /// <summary>
    /// 
    /// </summary>
    public class PickFilesItemVM : MVVM.ViewModels.ViewModel
    {
        #region Delegates
        /// <summary>
        /// 
        /// </summary>
        public event Action CheckedStateChanged;
        #endregion // Delegates



        #region Props
        /// <summary>
        /// 
        /// </summary>
        public string FilePath
        {
            get { return m_sFilePath; }
            // Clearing the cached display folder makes DisplayDir recompute it from the new path
            // on its next read.
            set { m_sFilePath = value; m_sDisplayDir = null; }
        }
        string m_sFilePath;

        public bool IsChecked
        {
            get { return m_bChecked; }
            // Goes through SetCheckedEx with its defaults, so any set raises PropertyChanged and
            // CheckedStateChanged, even when the value is unchanged.
            set { SetCheckedEx(value); }
        }
        bool m_bChecked;

        public string NameExt { get; set; }

        public string DisplayDir
        {
            get 
            {
                // Computed once per path and cached; the FilePath setter resets the cache to null
                // to force a recompute.
                if (m_sDisplayDir == null)
                {
                    m_sDisplayDir = Globals.GetDisplayPath(Path.GetDirectoryName(m_sFilePath));
                }
                return m_sDisplayDir;
            }
        }
        string m_sDisplayDir;

        public DateTime DateCreated { get; set; }
        public Int64 Size { get; set; }
        /// <summary>
        /// Sequence number handed out by PickFilesVM.AddItem_ in insertion order; the sort
        /// descriptions built in PickFilesVM.Sort do not include it.
        /// </summary>
        public int Order { get; set; }
        #endregion // Props



        #region Utils
        /// <summary>
        /// 
        /// </summary>
        /// <param name="item"></param>
        public PickFilesItemVM(PickFilesItem item)
            : this(item.FilePath, item.IsChecked)
        {
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="sFilePath"></param>
        public PickFilesItemVM(string sFilePath, bool bChecked = true)
        {
            // Defaults are set first so that if FileInfo throws on a bad path the item still has
            // non-null text, the current time and a zero size; a failure part-way through the try
            // leaves the fields assigned before it and the defaults after it.
            FilePath = string.Empty;
            NameExt = string.Empty;
            DateCreated = DateTime.Now;
            Size = 0;

            // Set before any handler is attached, so the CheckedStateChanged raised here reaches
            // no subscriber.
            IsChecked = bChecked;
            try
            {
                FileInfo fi = new FileInfo(sFilePath);
                FilePath = fi.FullName;
                NameExt = fi.Name;
                DateCreated = fi.CreationTime;
                Size = fi.Length;
            }
            catch {}
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public PickFilesItem ToItem()
        {
            // Only the path and check mark survive the round trip; name, date and size are read
            // from disk again when an item is rebuilt through the PickFilesItem constructor.
            return new PickFilesItem
            {
                FilePath = FilePath,
                IsChecked = IsChecked
            };
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="bChecked"></param>
        /// <param name="bOnPropChanged"></param>
        public void SetCheckedEx(bool bChecked, bool bRiseEvent = true, bool bOnPropChanged = true)
        {
            // No equality check, so PropertyChanged is raised on every call. Callers that change
            // many items pass bRiseEvent false and call UpdateControls once afterwards instead of
            // once per item.
            m_bChecked = bChecked;
            OnPropertyChanged("IsChecked");

            if (bRiseEvent)
            {
                OnCheckStateChanged();
            }
        }


        /// <summary>
        /// 
        /// </summary>
        protected void OnCheckStateChanged()
        {
            // PickFilesVM.AddItem_ attaches itemVM_OnCheckedStateChanged here, which runs
            // UpdateControls.
            if (CheckedStateChanged != null)
            {
                CheckedStateChanged();
            }
        }
        #endregion // Utils
    }



    /// <summary>
    /// 
    /// </summary>
    class PickFilesVM : WindowExVM
    {
        const string MODULENAME = "PickFilesVM";
        /// <summary>
        /// Section under which GetTEXT looks up every caption in Globals.Lang.
        /// </summary>
        const string LANG_SECTION = "PickFilesWnd";



        #region Commands
        /// <summary>
        /// Command to bind to.
        /// Browse button
        /// </summary>
        public RelayCommand BrowseCommand { get; private set; }

        /// <summary>
        /// Command to bind to.
        /// Add Folder button
        /// </summary>
        public RelayCommand AddFolderCommand { get; private set; }

        /// <summary>
        /// Command to bind to.
        /// Help button
        /// </summary>
        public RelayCommand HelpCommand { get; private set; }

        /// <summary>
        /// Command to bind to.
        /// Ok button
        /// </summary>
        public RelayCommand OkCommand { get; private set; }

        /// <summary>
        /// Command to bind to.
        /// Cancel button
        /// </summary>
        public RelayCommand CancelCommand { get; private set; }
        #endregion // Commands



        #region Controls Behavior
        /// <summary>
        /// Progress overlay visibility
        /// </summary>
        public System.Windows.Visibility Progress_Visibility
        {
            get
            {
                // The overlay shows in any busy state, including CancelLoading, and
                // lvFiles_Visibility is always its exact opposite.
                if (ProgressState == EProgressState.None)
                {
                    return System.Windows.Visibility.Collapsed;
                }
                else
                {
                    return System.Windows.Visibility.Visible;
                }
            }
        }


        /// <summary>
        /// lvFiles visibility
        /// </summary>
        public System.Windows.Visibility lvFiles_Visibility
        {
            get
            {
                return (ProgressState == EProgressState.None) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }


        /// <summary>
        /// lvFiles IsEnabled state
        /// </summary>
        public bool lvFiles_IsEnabled
        {
            get
            {
                return (ProgressState == EProgressState.None);
            }
        }



        /// <summary>
        /// Browse IsEnabled state
        /// </summary>
        public bool BrowseEnabled
        {
            get
            {
                return (ProgressState == EProgressState.None);
            }
        }



        /// <summary>
        /// AddFolder IsEnabled state
        /// </summary>
        public bool AddFolderEnabled
        {
            get
            {
                return (ProgressState == EProgressState.None);
            }
        }



        /// <summary>
        /// Ok IsEnabled state
        /// </summary>
        public bool OkEnabled
        {
            get
            {
                if (ProgressState != EProgressState.None)
                {
                    return false;
                }
                else
                {
                    // An empty list leaves Ok enabled; Ok then shows the select-files message,
                    // because ItemsVM_AnyChecked is false for an empty list. With items, at least
                    // one must be checked.
                    return
                        m_itemsVM.Count == 0 ||
                        ItemsVM_AnyChecked();
                }
            }
        }



        /// <summary>
        /// Cancel IsEnabled state
        /// </summary>
        public bool CancelEnabled
        {
            get
            {
                // Cancel stays enabled during a load so the user can ask to stop; it goes disabled
                // only once a cancel is already pending.
                return (ProgressState != EProgressState.CancelLoading);
            }
        }
        #endregion // Controls Behaviour Props


        #region Visualization Props
        /// <summary>
        /// 
        /// </summary>
        public ObservableCollection<PickFilesItemVM> ItemsVM
        {
            get
            {
                return m_itemsVM;
            }
        }
        #endregion // Visualization Props



        #region Language Texts
        public string TEXT_TITLE
        {
            get { return GetTEXT("LID_TITLE"); }
        }
        public string TEXT_LBL_TOP
        {
            get { return GetTEXT("LID_LBL_TOP"); }
        }
        public string TEXT_BTN_ADD_FILES
        {
            get { return GetTEXT("LID_BTN_ADD_FILES"); }
        }
        public string TEXT_OFD_VCF
        {
            get { return GetTEXT("LID_OFD_VCF"); }
        }
        public string TEXT_OFD_ALL_FILES
        {
            get { return GetTEXT("LID_OFD_ALL_FILES"); }
        }
        public string TEXT_BTN_ADD_FOLDER
        {
            get { return GetTEXT("LID_BTN_ADD_FOLDER"); }
        }
        public string TEXT_LBL_PLEASE_WAIT
        {
            get { return GetTEXT("LID_LBL_PLEASE_WAIT"); }
        }
        public string TEXT_COL_NAME_EXT
        {
            get { return GetTEXT("LID_COL_NAME_EXT"); }
        }
        public string TEXT_COL_CREATED
        {
            get { return GetTEXT("LID_COL_CREATED"); }
        }
        public string TEXT_COL_SIZE
        {
            get { return GetTEXT("LID_COL_SIZE"); }
        }
        public string TEXT_COL_DISPLAY_DIR
        {
            get { return GetTEXT("LID_COL_DISPLAY_DIR"); }
        }
        public string TEXT_BTN_OK
        {
            get { return GetTEXT("LID_BTN_OK"); }
        }
        public string TEXT_BTN_CANCEL
        {
            get { return GetTEXT("LID_BTN_CANCEL"); }
        }
        public string TEXT_BTN_HELP
        {
            get { return GetTEXT("LID_BTN_HELP"); }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sLID"></param>
        /// <returns></returns>
        string GetTEXT(string sLID)
        {
            return Globals.Lang.GetFormText(LANG_SECTION, sLID);
        }
        #endregion // Language Texts



        #region State members
        /// <summary>
        /// ProgressState
        /// </summary>
        EProgressState ProgressState
        {
            get { return m_eProgressState; }
            set 
            {
                // Setting the same state again raises no notifications.
                if (m_eProgressState == value)
                {
                    return;
                }

                // Notifications are grouped by bit: the Loading bit drives the busy-related
                // properties and the _Cancel bit drives CancelEnabled. For example, Loading to
                // CancelLoading keeps the Loading bit, so only CancelEnabled is raised;
                // CancelLoading to None flips both bits and raises all of them.
                bool bProcessingChanged = ((m_eProgressState & EProgressState.Loading) != (value & EProgressState.Loading));
                bool bCancelStateChanged = ((m_eProgressState & EProgressState._Cancel) != (value & EProgressState._Cancel));

                m_eProgressState = value;
                if (bProcessingChanged)
                {
                    OnPropertyChanged("BrowseEnabled");
                    OnPropertyChanged("AddFolderEnabled");
                    OnPropertyChanged("OkEnabled");

                    //
                    if (m_eProgressState == EProgressState.None)
                    {
                        OnPropertyChanged("Progress_Visibility");
                        OnPropertyChanged("lvFiles_Visibility");
                    }
                    else
                    {
                        // Entering a busy state goes through the delayed notifier with 500, while
                        // returning to None notifies at once, so this setter never holds back
                        // removing the overlay.
                        OnPropertyChangedDelayed("Progress_Visibility", 500);
                        OnPropertyChangedDelayed("lvFiles_Visibility", 500);
                    }
                }

                if (bCancelStateChanged)
                {
                    OnPropertyChanged("CancelEnabled");
                }
            }
        }
        EProgressState m_eProgressState;
        #endregion // State members



        #region Members
        /// <summary>
        /// Replaced wholesale by SetItems; ItemsVM returns whichever instance is current.
        /// </summary>
        ObservableCollection<PickFilesItemVM> m_itemsVM;
        /// <summary>
        /// Sort writes its SortDescriptions here, so ordering happens in the view the window binds
        /// to while m_itemsVM keeps insertion order.
        /// </summary>
        CollectionViewSource m_viewSource;

        string m_sLastBrowserFolder;
        bool m_bAllCheckedEnabled;
        int m_nOrder;

        /// <summary>
        /// Last value returned by the IsAllChecked getter; UpdateControls compares it with a fresh
        /// calculation to decide whether IsAllChecked needs a change notification.
        /// </summary>
        System.Nullable<bool> m_pbAllChecked_ = false;

        ListSortDirection m_eSortingDirection;
        /// <summary>
        /// Current sort key and direction; the empty initial key matches no column, so the first
        /// Sort call always applies.
        /// </summary>
        string m_sSortingProp = "";

        /// <summary>
        /// 
        /// </summary>
        public Action OkAction;
        #endregion // Members



        #region Creation
        /// <summary>
        /// 
        /// </summary>
        internal PickFilesVM(CollectionViewSource viewSource)
        {
            m_itemsVM = new ObservableCollection<PickFilesItemVM>();
            // m_viewSource must be set before the Sort call at the end of the constructor, which
            // writes to it; that call puts checked files first.
            m_viewSource = viewSource;

            this.BrowseCommand = new RelayCommand(Browse);
            this.AddFolderCommand = new RelayCommand(AddFolder);
            this.HelpCommand = new RelayCommand(Help);
            this.OkCommand = new RelayCommand(Ok);
            this.CancelCommand = new RelayCommand(Cancel);

            //
            Sort("IsChecked", ListSortDirection.Descending);
        }
        #endregion // Creation



        #region SortingArrows Visibility
        /// <summary>
        /// 
        /// </summary>
        public System.Windows.Visibility colIsChecked_SortingArrowUpVisibility
        {
            get { return col_SortingArrowVisibility("IsChecked", true); }
        }
        public System.Windows.Visibility colIsChecked_SortingArrowDnVisibility
        {
            get { return col_SortingArrowVisibility("IsChecked", false); }
        }

        /// <summary>
        /// 
        /// </summary>
        public System.Windows.Visibility colNameExt_SortingArrowUpVisibility
        {
            get { return col_SortingArrowVisibility("NameExt", true); }
        }
        public System.Windows.Visibility colNameExt_SortingArrowDnVisibility
        {
            get { return col_SortingArrowVisibility("NameExt", false); }
        }

        /// <summary>
        /// 
        /// </summary>
        public System.Windows.Visibility colDateCreated_SortingArrowUpVisibility
        {
            get { return col_SortingArrowVisibility("DateCreated", true); }
        }
        public System.Windows.Visibility colDateCreated_SortingArrowDnVisibility
        {
            get { return col_SortingArrowVisibility("DateCreated", false); }
        }

        /// <summary>
        /// 
        /// </summary>
        public System.Windows.Visibility colSize_SortingArrowUpVisibility
        {
            get { return col_SortingArrowVisibility("Size", true); }
        }
        public System.Windows.Visibility colSize_SortingArrowDnVisibility
        {
            get { return col_SortingArrowVisibility("Size", false); }
        }

        /// <summary>
        /// 
        /// </summary>
        public System.Windows.Visibility colDisplayDir_SortingArrowUpVisibility
        {
            get { return col_SortingArrowVisibility("DisplayDir", true); }
        }
        public System.Windows.Visibility colDisplayDir_SortingArrowDnVisibility
        {
            get { return col_SortingArrowVisibility("DisplayDir", false); }
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="sProp"></param>
        /// <param name="bUp"></param>
        /// <returns></returns>
        System.Windows.Visibility col_SortingArrowVisibility(string sProp, bool bUp)
        {
            // A column that is not the sort key shows neither arrow, but its up arrow is Hidden
            // and keeps its layout space while the down arrow is Collapsed. On the sort column the
            // arrow matching the direction is Visible and the other Collapsed; for example Size
            // descending gives Dn Visible and Up Collapsed.
            if (m_sSortingProp != sProp)
            {
                return bUp ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Collapsed;
            }
            else
            {
                return ((m_eSortingDirection == (bUp ? ListSortDirection.Ascending : ListSortDirection.Descending))) ? System.Windows.Visibility.Visible :  System.Windows.Visibility.Collapsed;
            }
        }
        #endregion // SortingArrows Visibility



        #region Sorting
        /// <summary>
        /// 
        /// </summary>
        /// <param name="sSortingProp"></param>
        /// <param name="eSortingDirection"></param>
        public void Sort(string sSortingProp, ListSortDirection? peSortingDirection = null)
        {
            // Definitions
            ListSortDirection eSortingDirection = (peSortingDirection == null) ? ListSortDirection.Ascending : peSortingDirection.Value;
            // A null key falls back to NameExt.
            if (sSortingProp == null)
            {
                sSortingProp = "NameExt";
            }

            // In case direction is null
            if (peSortingDirection == null && m_sSortingProp == sSortingProp)
            {
                // With no direction given, clicking the column that is already sorted flips its
                // direction, while a new column starts Ascending. For example, two clicks on the
                // Size header give Size ascending, then Size descending.
                eSortingDirection = (m_eSortingDirection == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending;
            }

            // Check if something really changed
            if (m_sSortingProp != sSortingProp || m_eSortingDirection != eSortingDirection)
            {
                // Save "old" values
                string sOldSortingProp = m_sSortingProp;

                // ReSort
                m_viewSource.SortDescriptions.Clear();
                // The chosen key comes first, then NameExt, DisplayDir and DateCreated ascending
                // as tie-breakers, skipping whichever of them is the key; sorting by Size gives
                // Size, NameExt, DisplayDir, DateCreated.
                m_viewSource.SortDescriptions.Add(new SortDescription(sSortingProp, eSortingDirection));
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

                // Chnage sorting state
                m_sSortingProp = sSortingProp;
                // State is stored before the notifications so the arrow getters read the new key
                // and direction.
                m_eSortingDirection = eSortingDirection;

                // call Notify
                OnPropertyChanged(string.Format("col{0}_SortingArrowUpVisibility", sOldSortingProp));
                OnPropertyChanged(string.Format("col{0}_SortingArrowDnVisibility", sOldSortingProp));
                // The old column's arrows are always refreshed, which also covers a direction flip
                // on the same column; the new column's arrows are refreshed only when the key
                // moved.
                if (m_sSortingProp != sOldSortingProp)
                {
                    OnPropertyChanged(string.Format("col{0}_SortingArrowUpVisibility", m_sSortingProp));
                    OnPropertyChanged(string.Format("col{0}_SortingArrowDnVisibility", m_sSortingProp));
                }
            }
        }
        #endregion // Sorting



        #region Items
        /// <summary>
        /// Get/Set files items
        /// </summary>
        public PickFilesItem[] Items
        {
            get
            {
                PickFilesItem[] sa = null;
                // An empty list yields null rather than an empty array; entries follow collection
                // (insertion) order, not the sorted view.
                if (m_itemsVM.Count > 0)
                {
                    sa = new PickFilesItem[m_itemsVM.Count];
                    int ndx = 0;
                    foreach (PickFilesItemVM pFil in m_itemsVM)
                    {
                        sa[ndx] = pFil.ToItem();
                        ndx++;
                    }
                }
                return sa;
            }
            set
            {
                SetItems(value);
            }
        }




        /// <summary>
        /// 
        /// </summary>
        /// <param name="sFilePath"></param>
        /// <returns></returns>
        PickFilesItemVM FindItem(string sFilePath)
        {
            // Matches the whole stored full path ignoring case, so adding a listed file again with
            // different casing finds the existing item; returns null when nothing matches.
            return m_itemsVM.FirstOrDefault((f) => { return (string.Compare(sFilePath, f.FilePath, ignoreCase: true) == 0); });
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="arItems"></param>
        void SetItems(PickFilesItem[] arItems)
        {
            // Loaded items skip vCard verification and per-item updates; UpdateControls runs once
            // after the loop, also for a null or empty array.
            m_itemsVM = new ObservableCollection<PickFilesItemVM>();
            if (arItems != null && arItems.GetLength(0) > 0)
            {
                foreach (PickFilesItem it in arItems)
                {
                    AddItem_(new PickFilesItemVM(it), EAddFlags.DontVerify, false);
                }
            }

            UpdateControls();
        }
        #endregion // Items



        #region AddItem
        /// <summary>
        /// 
        /// </summary>
        /// <param name="arFilenames"></param>
        void AddItems(string[] arFilenames)
        {
            // One file and many files take different paths: a single file is verified with a
            // message box on failure, while a batch runs in the loading state, verifies silently
            // and logs skipped files.
            int nCount = arFilenames.GetLength(0);
            if (nCount <= 0)
            {
                return;
            }
            else if (nCount == 1)
            {
                // Single Add
                string sFilePath = arFilenames[0];
                // A listed file is not added twice, only re-checked; the IsChecked setter raises
                // CheckedStateChanged, which updates the controls through
                // itemVM_OnCheckedStateChanged.
                PickFilesItemVM itemVM = FindItem(sFilePath);
                if (itemVM == null)
                {
                    AddItem_(new PickFilesItemVM(sFilePath, true), EAddFlags.Verify);
                }
                else
                {
                    if (!itemVM.IsChecked)
                    {
                        itemVM.IsChecked = true;
                    }
                }
            }
            else
            {
                //
                ProgressState = EProgressState.Loading;

                // Multi Select - Add files
                PickFilesItemVM itemVM;
                foreach (string sFilePath in arFilenames)
                {
                    // Find
                    itemVM = FindItem(sFilePath);
                    if (itemVM == null)
                    {
                        // Passing false here and calling SetCheckedEx with the event off avoids
                        // one UpdateControls per file; a single call follows the loop.
                        AddItem_(new PickFilesItemVM(sFilePath, true), EAddFlags.VerifySilent, false);
                    }
                    else
                    {
                        if (!itemVM.IsChecked)
                        {
                            itemVM.SetCheckedEx(true, false);
                        }
                    }
                    // Pumps pending window messages so the overlay and a close request are handled
                    // during the loop; OnWindowClosing turns a close while busy into
                    // CancelLoading.
                    System.Windows.Forms.Application.DoEvents();

                    //
                    if (ProgressState == EProgressState.CancelLoading)
                    {
                        // Returning to None before Close lets the second close pass
                        // OnWindowClosing instead of being refused again. Files added before the
                        // cancel stay in the list.
                        ProgressState = EProgressState.None;
                        Close();
                        break;
                    }
                }

                //
                UpdateControls();

                //
                ProgressState = EProgressState.None;
            }
        }


        /// <summary>
        /// AddItem_ does not verify IsChecked state eg. it call UpdateControls.
        /// </summary>
        /// <param name="itemVM"></param>
        /// <param name="nAddFlags"></param>
        /// <param name="bUpdateControls"></param>
        void AddItem_(PickFilesItemVM itemVM, EAddFlags eFlags, bool bUpdateControls = true)
        {
            //
            bool bVerifyVcard = ((eFlags & EAddFlags.Verify) == EAddFlags.Verify);
            // VerifySilent is 3 and contains the Verify bit, so both flags turn verification on
            // and only VerifySilent replaces the message box with a log entry; with DontVerify
            // both are false and the item is always added.
            bool bVerifySilent = ((eFlags & EAddFlags.VerifySilent) == EAddFlags.VerifySilent);

            // Verify vCard
            bool bValidVCard = true;
            try
            {
                if (bVerifyVcard)
                {
                    bValidVCard = Globals.CardConverter.IsCardFileValid(itemVM.FilePath);
                }
            }
            catch (Exception ex)
            {
                Globals.Log.Error("PickFilesVM.AddItem_", ex);
                // An exception from the validator counts as an invalid file and is then reported
                // or logged like any other rejection.
                bValidVCard = false;
            }
            if (bVerifyVcard && !bValidVCard)
            {
                if (!bVerifySilent)
                {
                    MessageBox.Show(Globals.Lang.TEXT_MSGBOX_VCARD_FILE_BAD, Globals.Lang.TEXT_APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    Globals.Log.InfoFormat("PickFilesVM.AddItem_", "Skipping invalid vcard file({0})", itemVM.FilePath);
                }
                // Rejected items return before being subscribed, numbered or added. Accepted items
                // get the next m_nOrder value, which keeps counting across SetItems calls.
                return;
            }

            //
            itemVM.CheckedStateChanged += new Action( itemVM_OnCheckedStateChanged );


            // Order
            itemVM.Order = m_nOrder++;

            
            // Add
            m_itemsVM.Add(itemVM);
            if (bUpdateControls)
            {
                UpdateControls();
            }
        }
        #endregion // AddItem



        #region All Check
        /// <summary>
        /// 
        /// </summary>
        public bool IsAllCheckedEnabled
        {
            get { return m_bAllCheckedEnabled; }
            set 
            {
                // Raises PropertyChanged only on a real change; UpdateControls sets it to true
                // whenever the list has items.
                if (m_bAllCheckedEnabled != value)
                {
                    m_bAllCheckedEnabled = value;
                    OnPropertyChanged("IsAllCheckedEnabled");
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public System.Nullable<bool> IsAllChecked
        {
            get 
            {
                // Each read recalculates and stores the result in m_pbAllChecked_, which
                // UpdateControls treats as the value last shown.
                m_pbAllChecked_ = CalcIsAllChecked();
                return m_pbAllChecked_;
            }
            set
            {
                bool bCheckAll;
                if (value == null)
                {
                    bCheckAll = false;
                }
                else if (!value.Value)
                {
                    bCheckAll = true;
                }
                else // (value.Value)
                {
                    bCheckAll = true;
                }

                // Items are changed with the event off to avoid one UpdateControls per item, and
                // only items whose mark differs are touched.
                foreach (PickFilesItemVM itemVM in m_itemsVM)
                {
                    if (bCheckAll != itemVM.IsChecked)
                    {
                        itemVM.SetCheckedEx(bCheckAll, bRiseEvent: false);
                    }
                }

                //
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    // Posted to the current dispatcher rather than run inline, so UpdateControls
                    // runs after this setter has returned.
                    UpdateControls();
                }));
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        System.Nullable<bool> CalcIsAllChecked()
        {
            System.Nullable<bool> sn = null;
            // An empty list gives false, all checked gives true, none checked gives false and a
            // mix gives null. For example [checked, unchecked] counts one of each, hits the break
            // and returns null.
            if (m_itemsVM.Count == 0)
            {
                sn = false;
            }
            else
            {
                int nChecked = 0;
                int nUnChecked = 0;
                foreach (PickFilesItemVM itemVM in m_itemsVM)
                {
                    if (itemVM.IsChecked)
                    {
                        nChecked++;
                    }
                    else
                    {
                        nUnChecked++;
                        if (nChecked > 0)
                        {
                            // Once both counts are non-zero the result is settled as null; the
                            // loop only stops early when an unchecked item follows a checked one.
                            break;  // perfomace
                        }
                    }
                }

                // Calc result
                if (nChecked > 0 && nUnChecked > 0)
                {
                    sn = null;
                }
                else
                {
                    sn = (nChecked > 0);
                }
            }

            return sn;
        }
        #endregion // All Check



        #region UpdateControls
        /// <summary>
        /// Peforms controls and members sync.
        /// </summary>
        void UpdateControls()
        {
            // All Check state
            System.Nullable<bool> sn = m_pbAllChecked_;  // old value
            // The cached value is only refreshed by the IsAllChecked getter, so a change is
            // announced once and the binding's re-read updates the cache. OkEnabled is raised
            // every time because any check change may alter it.
            System.Nullable<bool> sn2 = CalcIsAllChecked(); // new vale
            if (sn != sn2)
            {
                OnPropertyChanged("IsAllChecked");
            }
            OnPropertyChanged("OkEnabled");

            // IsAllCheckedEnabled
            IsAllCheckedEnabled = (m_itemsVM.Count > 0);
       }
        #endregion // UpdateControls



        #region Command Handlers
        /// <summary>
        /// 
        /// </summary>
        /// <param name="o"></param>
        void Browse(object o)
        {
            try
            {
                //
                Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
                // Filter entries are caption|pattern pairs; FilterIndex is 1-based, so the vCard
                // filter is the default.
                ofd.Filter = TEXT_OFD_VCF + "|*.vcf|" + TEXT_OFD_ALL_FILES + "|*.*";
                ofd.FilterIndex = 1;
                ofd.Multiselect = true;

                //
                bool? b = ofd.ShowDialog();
                // A closed or cancelled dialog returns false or null, and nothing is added.
                if (b == null || !b.Value)
                {
                    return;
                }

                //
                AddItems(ofd.FileNames);
            }
            catch (System.Exception ex)
            {
                // Any failure while showing the dialog or adding files is logged and the window
                // stays open.
                Globals.Log.Error("PickFilesVM.Browse", ex);
            }
        }



        /// <summary>
        /// Display the folder picker once the window is visible and empty.
        /// </summary>
        /// <param name="wnd"></param>
        public void OnEnter(Window wnd)
        {
            // Opens the folder picker automatically only for an empty list; the window argument is
            // passed through and AddFolder does not use it.
            if (m_itemsVM.Count == 0)
            {
                AddFolder(wnd);
            }
        }



        /// <summary>
        /// 
        /// </summary>
        /// <param name="o"></param>
        void AddFolder(object o)
        {
            try
            {
                System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
                fbd.ShowNewFolderButton = false;
                // Starts in the folder last picked in this view model, otherwise in My Documents.
                fbd.SelectedPath = (!string.IsNullOrEmpty(m_sLastBrowserFolder)) ? m_sLastBrowserFolder : Environment.GetFolderPath( Environment.SpecialFolder.MyDocuments);

                if( fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK )
                {
                    // Save last selected folder
                    m_sLastBrowserFolder = fbd.SelectedPath;
                    
                    // Enum selected folders and add files
                    string [] arFiles = Directory.GetFiles(fbd.SelectedPath);
                    // Directory.GetFiles lists only the folder's own files, not subfolders; only
                    // those whose extension is .vcf, in any letter case, are kept.
                    int nFilesCount = (arFiles == null) ? 0 : arFiles.GetLength(0);
                    List<string> ar = new List<string>();
                    if (nFilesCount > 0)
                    {
                        FileInfo fi;
                        foreach (string sFilepath in arFiles)
                        {
                            fi = new FileInfo(sFilepath);
                            if (fi.Extension.Equals(".vcf", System.StringComparison.InvariantCultureIgnoreCase))
                            {
                                ar.Add(sFilepath);
                            }
                        }

                        // A folder with no vCard files adds nothing; a single match goes through
                        // the single-file path of AddItems, with its message box on an invalid
                        // file.
                        if (ar.Count > 0)
                        {
                            AddItems(ar.ToArray());
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Globals.Log.Error("PickFilesVM.AddFolder", ex);
            }
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="o"></param>
        void Help(object o)
        {
            Globals.Lib4Team.ShowContextHelp(@"Adding_Contacts_to_transfer_from_Outlook_Apple_or_Gmail.htm");
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="o"></param>
        void Ok(object o)
        {
            if (!ItemsVM_AnyChecked())
            {
                // The command parameter becomes the message owner when it is a Window; otherwise o
                // as Window gives null.
                MessageBox.Show(o as Window, Globals.Lang.TEXT_MSGBOX_SELECT_VCARD_FILES);
                return;
            }
            // The window assigns OkAction to set DialogResult to true and close.
            OkAction();
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="o"></param>
        void Cancel(object o)
        {
            // Goes through the window's Closing event, so during a load it requests cancellation
            // instead of closing at once.
            Close();
        }
        #endregion // Command Handlers



        #region Handlers
        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (ProgressState != EProgressState.None)
            {
                // The first close while busy is refused and turned into a cancel request, which
                // the AddItems loop picks up after its next DoEvents.
                e.Cancel = true;
                ProgressState = EProgressState.CancelLoading;
            }
        }


        /// <summary>
        /// 
        /// </summary>
        void itemVM_OnCheckedStateChanged()
        {
            UpdateControls();
        }
        #endregion // Event Handlers



        #region Utils
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        bool ItemsVM_AnyChecked()
        {
            if (m_itemsVM.Count == 0)
            {
                return false;
            }
            return m_itemsVM.Any(f => f.IsChecked);
        }


        /// <summary>
        /// 
        /// </summary>
        enum EAddFlags
        {
            DontVerify = 0x00,
            Verify = 0x01,
            /// <summary>
            /// Equals 3, so a bit test for Verify also succeeds on VerifySilent.
            /// </summary>
            VerifySilent = Verify + 0x02,
        }


        /// <summary>
        /// 
        /// </summary>
        enum EProgressState
        {
            None = 0x00,
            Loading = 0x01,
            _Cancel = 0x02,
            /// <summary>
            /// Equals 3; the ProgressState setter compares the Loading and _Cancel bits separately.
            /// </summary>
            CancelLoading = Loading + _Cancel,
        }
        #endregion // Utils
    }
}
