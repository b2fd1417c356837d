/*
 * Step 2 of the CSV mapping wizard: one row per source column with an example cell and the
 * destination header it goes to (the profile's own pairs, else the header of the same code). OK
 * writes the destination file through CsvMappingWriter, then asks whether to open its folder and
 * to keep the mapping as a user profile. The free version writes the first
 * WizardService.MAX_CONTACTS_TO_FREE_TRANSFER contacts only, and says so when the step opens.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Data;
using Microsoft.Win32;
using MVVM.Commands;
using vCardWizard.Services;

namespace vCardWizard.CsvMapping
{
    class CsvMapping2VM : CsvMapping1VM
    {
        private const string MODULENAME = "CsvMapping2VM";
        private const string LANG_SECTION = "CsvMapping2Wnd";
        private const string TIMER_SHOW_LIMITS = "ShowLimitsII";

        private static string GetTEXT(string sLID, params object[] args) { return Globals.Lang.GetFormText(LANG_SECTION, sLID, args); }

        /// <summary> One source column and the destination header it is mapped to (null: not written). </summary>
        public class Item : MVVM.ViewModels.ViewModel
        {
            public enum ESrcCell { Value, Empty, Example }

            private CsvHeaderVM m_dstHeader;

            public int SrcColumn { get; private set; }
            public string SrcHeader_Name { get; private set; }
            public string SrcCell { get; private set; }
            public ESrcCell eSrcCell { get; private set; }
            /// <summary> The column's own name, its destination in a new layout. </summary>
            public string DstName { get; set; }
            public CsvHeadersVM DstHeaders { get; private set; }
            /// <summary> Leaves the column out of the destination. </summary>
            public RelayCommand ClearCommand { get; private set; }

            public CsvHeaderVM DstHeader
            {
                get { return m_dstHeader; }
                set
                {
                    m_dstHeader = value;
                    OnPropertyChanged("DstHeader");
                    OnPropertyChanged("DstHeader_SortingKey");
                }
            }

            /// <summary> Mapped columns by their destination name, the others after them. </summary>
            public string DstHeader_SortingKey { get { return m_dstHeader != null ? "0" + m_dstHeader.DisplayName : DstName != null ? "0" + DstName : "1"; } }

            public Item(CsvCells cells, CsvHeaderVM srcHeader, CsvHeadersVM dstHeaders)
            {
                ESrcCell eCell = ESrcCell.Empty;
                SrcColumn = srcHeader.ColumnIndex;
                SrcHeader_Name = srcHeader.DisplayName;
                SrcCell = cells.Rows > 1 ? cells.CellDisplayValue(1, SrcColumn, out eCell) : null;
                eSrcCell = eCell;
                DstHeaders = dstHeaders;
                ClearCommand = new RelayCommand(o => { DstName = null; DstHeader = null; OnPropertyChanged("DstName"); });
            }
        }

        private readonly CollectionViewSource m_itemsSource;
        private ListSortDirection m_eSortDirection = ListSortDirection.Ascending;
        private string m_sSortProperty;

        public ObservableCollection<Item> Items { get; private set; }
        public RelayCommand BackCommand { get; private set; }
        public RelayCommand SettingsCommand { get; private set; }
        public string BackText { get { return GetTEXT("LID_BTN_BACK"); } }
        public string SettingsText { get { return GetTEXT("LID_BTN_SETTINGS"); } }
        public string ColSrcHeaderText { get { return GetTEXT("LID_COL_SRC_HEADER"); } }
        public string ColSrcCellText { get { return GetTEXT("LID_COL_SRC_CELL"); } }
        public string ColDstHeaderText { get { return GetTEXT("LID_COL_DST_HEADER"); } }

        /// <summary> Separator and code page are settings of a CSV destination only. </summary>
        public bool SettingsIsVisible { get { return !DstFileExt_IsExcel; } }

        internal CsvMapping2VM(CsvMappingData data, CollectionViewSource itemsSource) : base(data)
        {
            m_itemsSource = itemsSource;
            WindowTitle = GetTEXT("LID_TITLE");
            TopLabel = GetTEXT("LID_TOP_LABEL");
            OKText = GetTEXT("LID_BTN_OK");
            BackCommand = new RelayCommand(Back);
            SettingsCommand = new RelayCommand(Settings);
            Items = new ObservableCollection<Item>();
            m_itemsSource.Source = Items;
            BuildItems();
        }

        /// <summary> One row per source column, mapped as the profile maps it. </summary>
        private void BuildItems()
        {
            Items.Clear();
            if (!m_data.IsSrc)
                return;
            CsvProfileUser map = CsvMappingWriter.DefaultMapping(m_data);
            foreach (CsvHeaderVM src in SrcHeaders)
            {
                Item item = new Item(SrcCells, src, m_data.DstHeaders);
                foreach (CsvProfileUser.Pair p in map.Pairs)
                    if (p.srcHeaderIndex == item.SrcColumn)
                    {
                        int iDst = p.dstHeaderIndex < 0 ? -1 : m_data.DstHeaders.FindIndex2(p.dstHeaderIndex, p.eMode == EMappingMode.Set);
                        if (iDst >= 0)
                            item.DstHeader = m_data.DstHeaders[iDst];
                        else if (p.dstHeaderIndex < 0)
                            item.DstName = p.dstHeaderName;
                        break;
                    }
                Items.Add(item);
            }
        }

        /// <summary> The mapping the rows show, as a user profile. </summary>
        private CsvProfileUser BuildMapping()
        {
            CsvProfileUser map = CsvMappingWriter.NewMapping(m_data);
            foreach (Item item in Items)
            {
                if (item.DstHeader != null)
                    map.AddPair(item.SrcColumn, item.DstHeader.ColumnIndex, item.DstHeader.MappingMode);
                else if (!string.IsNullOrEmpty(item.DstName))
                    map.AddPair(item.SrcColumn, item.DstName);
            }
            return map;
        }

        protected override void OnSrcLoaded()
        {
            base.OnSrcLoaded();
            BuildItems();
        }

        protected override void OnSetProfile(bool bCustomHeadersLoaded)
        {
            base.OnSetProfile(bCustomHeadersLoaded);
            BuildItems();
        }

        public void Sort(string sProperty)
        {
            m_eSortDirection = sProperty == m_sSortProperty && m_eSortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            m_sSortProperty = sProperty;
            m_itemsSource.SortDescriptions.Clear();
            m_itemsSource.SortDescriptions.Add(new SortDescription(sProperty, m_eSortDirection));
        }

        /// <summary> In the free version, tells after ms milliseconds how many contacts are written. </summary>
        public void ShowLimitsII(int ms)
        {
            if (Globals.Lib4Team.GetRest() != 0)
                StartDispatchTimerOnce(TIMER_SHOW_LIMITS, ms);
        }

        protected override void OnDispatchTimerOnce(string sName)
        {
            if (sName == TIMER_SHOW_LIMITS && CsvMapping2Wnd.Instance != null && CsvMapping2Wnd.Instance.IsVisible)
                new FreeLimitsWnd(EFreeLimitsWnd.Limits5) { Owner = CsvMapping2Wnd.Instance }.ShowDialog();
        }

        private void Back(object o)
        {
            m_data.ActiveWizardPage = 1;
            CsvMapping2Wnd.Instance.Hide();
            CsvMapping1Wnd.Instance.Show();
            CsvMapping1Wnd.Instance.Activate();
        }

        private void Settings(object o)
        {
            try
            {
                SettingsWnd wnd = new SettingsWnd() { Owner = CsvMapping2Wnd.Instance };
                wnd.VM.DstCodepages_InsertSystem();
                if (!string.IsNullOrEmpty(m_data.DstOutlookLID))
                    wnd.VM.DstCodepages_InsertOutlook(m_data.DstOutlookLID);
                wnd.VM.DstSeparator = m_data.DstSeparator;
                wnd.VM.DstCodepage = m_data.DstCodepage;
                if (wnd.ShowDialog() == true)
                {
                    m_data.DstSeparator = wnd.VM.DstSeparator;
                    m_data.DstCodepage = wnd.VM.DstCodepage;
                }
            }
            catch (Exception ex)
            {
                Globals.Log.Error(MODULENAME + ".Settings", ex);
            }
        }

        /// <summary> Writes the destination file, then offers its folder and saving the mapping as a profile. </summary>
        protected override void OK(object o)
        {
            CsvProfileUser map;
            try
            {
                map = BuildMapping();
                int cMax = Globals.Lib4Team.GetRest() != 0 ? WizardService.MAX_CONTACTS_TO_FREE_TRANSFER : -1;
                CsvMappingWriter.WriteFile(m_data.DstFilename, CsvMappingWriter.BuildRows(SrcCells, map, cMax), m_data.DstSeparator, m_data.DstCodepage);
            }
            catch (Exception ex)
            {
                Globals.Log.Error(MODULENAME + ".OK", ex);
                MessageBox.Show(CsvMapping2Wnd.Instance, GetTEXT("LID_MSG_CANT_WRITE_DST", m_data.DstFilename), Globals.Lang.TEXT_APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            OnRemapWnd wnd = new OnRemapWnd() { Owner = CsvMapping2Wnd.Instance };
            if (wnd.ShowDialog() != true)
                return;
            if (wnd.VM.OpenDirectory)
                Globals.ShellExec(Path.GetDirectoryName(m_data.DstFilename));
            if (wnd.VM.SaveAsProfile)
                SaveProfile(map);
        }

        private void SaveProfile(CsvProfileUser map)
        {
            try
            {
                SaveFileDialog sfd = new SaveFileDialog()
                {
                    Filter = GetTEXT("LID_SAVE_PROFILE_DIALOG_DISPLAY_MASK", CsvProfileUser.CSVPROFILE_EXT) + "|" + CsvProfileUser.CSVPROFILE_MASK,
                    InitialDirectory = CsvProfileUser.GetDefaultDirectory(true),
                    FileName = m_data.GenBasename4Profile() + CsvProfileUser.CSVPROFILE_EXT,
                };
                if (sfd.ShowDialog() != true)
                    return;
                map.Save(sfd.FileName);
                int index = m_data.Profiles.User_FindIndex(sfd.FileName);
                if (index < 0)
                    m_data.Profiles.AddUser(map);
                else
                    m_data.Profiles.ReplaceUser(index, map);
            }
            catch (Exception ex)
            {
                Globals.Log.Error(MODULENAME + ".SaveProfile", ex);
                MessageBox.Show(CsvMapping2Wnd.Instance, GetTEXT("LID_MSG_CANT_SAVE_PROFILE"), Globals.Lang.TEXT_APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
