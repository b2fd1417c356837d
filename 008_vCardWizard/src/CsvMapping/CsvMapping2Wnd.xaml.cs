using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using CardConverter4Team;

namespace vCardWizard.CsvMapping
{
    /// <summary>
    /// csv2vcard.mapping (step 2 of 3) - csv headers to vcard headers mapping
    /// </summary>
    public partial class CsvMapping2Wnd : Window
    {
        private const string MODULENAME = "CsvMapping2Wnd";
        private CsvMappingData m_data;

        internal static CsvMapping2Wnd Instance { get; private set; }
        internal CsvMapping2VM VM { get; private set; }

        internal CsvMapping2Wnd(CsvMappingData data)
        {
            InitializeComponent();
            //
            m_data = data;
            VM = new CsvMapping2VM(data, (CollectionViewSource)this.Resources["ItemsSource"]);//main (MVVM) object
            VM.Close = new Action(Close);
            this.DataContext = VM;//VM is a data context for our data binding
            //
            Instance = this;//do not let user to open multiply instances of our window
            this.Closed += OnClosed;
        }
        private void OnClosed(object sender, EventArgs e)
        {
            Instance = null;
            if (VM != null)
                VM.DetachEvents();
            if (CsvMapping1Wnd.Instance != null)
                CsvMapping1Wnd.Instance.Close();
            //
            if (m_data.ActiveWizardPage == 2)
            {
                if (m_data.OpenMainWizardAfterClose)
                {
                    //reopen main window
                    // - WE SHOULDN'T CALL IT FROM LISTVIEW'S 'MouseDoubleClick' EVENT HANDLER!!! - it will crash main window
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                    {
                        Globals.ShowWizard(EWizardStartupMode.Default);//REOPEN main wizard
                    }));
                }
                else
                {
                    //close app 
                    GC.Collect();
                    Globals.ShutdownIfNotUsed(true);
                }
            }
        }

        private void lvItems_ColumnHeaderClick(object sender, RoutedEventArgs e)
        {
            ListView lv = sender as ListView;
            GridViewColumnHeader columnHeader = e.OriginalSource as GridViewColumnHeader;
            GridViewColumn column = (columnHeader == null) ? null : columnHeader.Column;
            //
            if (lv != null && columnHeader != null && columnHeader.Role != GridViewColumnHeaderRole.Padding)
            {
                //
                if (column == this.colSrcHeader)
                {
                    this.VM.Sort("SrcHeader_Name");
                }
                else if (column == this.colSrcCell)
                {
                    this.VM.Sort("SrcCell");
                }
                else if (column == this.colDstHeader)
                {
                    this.VM.Sort("DstHeader_SortingKey");
                }
                else
                {
                    Globals.Log.Assert(false, "CsvMapping2Wnd.lvFiles_ColumnHeaderClick", "column");//Have you set column.IsClickable="True" ?
                }
            }
        }
    }
}
