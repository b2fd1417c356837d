/*
 * Hosts the file-picking dialog: it creates PickFilesVM as its data context over the LVSource
 * view, routes the view model's Close and OkAction to the window, and forwards Closing so that a
 * close during a load becomes a cancel request. A 100 ms timer waits until the window is visible
 * and then lets the view model open the folder picker once. Column header clicks become Sort
 * calls, and Space toggles the check marks of all selected rows together.
 */
using System;
using System.IO;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;

using System.Windows.Interop;       // WindowInteropHelper

namespace vCardWizard
{
    /// <summary>
    /// Interaction logic for PickFilesWnd.xaml
    /// </summary>
    public partial class PickFilesWnd : Window
    {
        const string MODULENAME = "PickFilesWnd";

        /// <summary>
        /// Created in OnSourceInitialized and stopped on the first tick that finds the window
        /// visible, or in OnClosed.
        /// </summary>
        DispatcherTimer m_tmrOnEnter = null;



        #region Dependency Properties
        // NOTE: there are no dependency properties here.
        // Instead OnProperChanged event is called and
        // all properties must exist in VM.DataContext.
        #endregion // Dependency Properties



        #region Creation
        /// <summary>
        /// VM (view model)
        /// </summary>
        internal PickFilesVM VM
        {
            get { return DataContext as PickFilesVM; }
        }

        /// <summary>
        /// 
        /// </summary>
        public PickFilesWnd()
        {
            // Must run first, since the sizing check reads colDisplayDir and the view model needs
            // the LVSource resource.
            InitializeComponent();
            //
            AdustWindowSizeToFitScreenWorkArea();
            //
            this.DataContext = new PickFilesVM((CollectionViewSource)this.Resources["LVSource"])
            {
                Close = () => Close(),
                OkAction = () => Ok()   
            };
            //
            this.Closing += VM.OnWindowClosing;
            this.ShowInTaskbar = false;
        }


        /// <summary>
        /// 
        /// </summary>
        void AdustWindowSizeToFitScreenWorkArea()
        {
            Rect rcWorkArea = Globals.GetScreenWorkArea();
            // If the designed size exceeds the screen work area, the window drops to its minimum
            // size and the directory column narrows to 245.
            if (this.Width > rcWorkArea.Width || this.Height > rcWorkArea.Height)
            {
                this.colDisplayDir.Width = 245;
                this.Width = this.MinWidth;
                this.Height = this.MinHeight;
            }
        }
        #endregion // Creation



        #region Event Handlers
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // Disable minimize button
            IntPtr hWnd = new WindowInteropHelper(this).Handle;
            // Needs the native handle, which exists only from OnSourceInitialized onward.
            JaldaRel.WinapiTools.SetMinimizeButton(hWnd, false);

            //
            m_tmrOnEnter = new DispatcherTimer();
            m_tmrOnEnter.Tick += new EventHandler(m_tmrOnEnter_Tick);
            // 100 * TicksPerMillisecond gives a 100 ms interval.
            m_tmrOnEnter.Interval = new TimeSpan(100 * TimeSpan.TicksPerMillisecond);
            m_tmrOnEnter.Start();
        }



        void m_tmrOnEnter_Tick(object sender, EventArgs e)
        {
            if (this.IsVisible)
            {
                // Stopped before OnEnter so that a tick during the modal folder dialog does not
                // open it a second time.
                m_tmrOnEnter.Stop();
                if( VM != null )
                {
                    VM.OnEnter(this);
                }
            }
        }

        private void Ok()
        {
            // Reports acceptance to whoever showed the window as a dialog.
            this.DialogResult = true;
            Close();
        }



        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (m_tmrOnEnter != null && m_tmrOnEnter.IsEnabled)
            {
                m_tmrOnEnter.Stop();
            }
        }


        private void lvFiles_ColumnHeaderClick(object sender, RoutedEventArgs e)
        {
            ListView lv = sender as ListView;
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            GridViewColumn column = (headerClicked == null) ? null : headerClicked.Column;
            string sPropName = null;
            //
            if (lv == null || headerClicked == null || headerClicked.Role == GridViewColumnHeaderRole.Padding)
                return;

            //
            if (object.ReferenceEquals(column, this.colIsChecked))
            {
                // The check-box column is matched by reference; other columns take their sort key
                // from the DisplayMemberBinding path, so a column bound to Size sorts by Size.
                sPropName = "IsChecked";
            }
            else
            {
                Binding binding = column.DisplayMemberBinding as Binding;
                if (binding != null)
                {
                    if (binding.Path != null)
                    {
                        sPropName = binding.Path.Path;
                    }
                }
            }

            if (string.IsNullOrEmpty(sPropName))
            {
                // A column with no usable key is asserted and ignored.
                Globals.Log.Assert(false, "PickFilesWnd.lvFiles_ColumnHeaderClick", "sPropName");
                return;
            }

            // Sorting
            VM.Sort(sPropName);
        }


        /// <summary>
        /// Resolve the problem the event handler is not called when Space is pressed
        /// while item is focused.
        /// http://stackoverflow.com/questions/452929/wpf-listview-with-checkboxes-control-getting-bound-to-checkbox-immediate-or
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lvFiles_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Marking the key handled afterwards keeps the ListView's own Space handling from
            // running.
            if( e.Key == Key.Space )
            {
                // Calculate - select unchecked or checked operation
                IList selColl = lvFiles.SelectedItems;
                if (selColl != null)
                {
                    // If any selected row is unchecked, all selected rows become checked;
                    // otherwise all become unchecked. For example, one checked and one unchecked
                    // row both end up checked. Counting stops as soon as both kinds are seen.
                    int nChecked = 0;
                    int nUnChecked = 0;
                    foreach (PickFilesItemVM itemVM in selColl)
                    {
                        if (itemVM.IsChecked)
                        {
                            nChecked++;
                            if (nUnChecked > 0)
                            {
                                break;
                            }
                        }
                        else
                        {
                            nUnChecked++;
                            if (nChecked > 0)
                            {
                                break;
                            }
                        }
                    }

                    // select unchecked if there are any, 
                    // otherwise select checked operation is assumed.
                    bool bCheck = (nUnChecked > 0);

                    // Check or un-check selected items
                    foreach (PickFilesItemVM itemVM in selColl )
                    {
                        // Each set raises CheckedStateChanged, so the view model runs
                        // UpdateControls once per selected row.
                        itemVM.IsChecked = bCheck;
                    }
                }

                // https://stackoverflow.com/questions/14540417/wpf-preventing-input-focus-scrolling-of-listview/14540533#14540533
                e.Handled = true;
            }
        }
        #endregion // Event Handlers
    }
}
