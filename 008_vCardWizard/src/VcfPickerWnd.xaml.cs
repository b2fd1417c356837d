/*
 * Window that hosts the picker view model. It builds the view model with the list's
 * CollectionViewSource and lets the view model close it and run the OK handler. Vetoing closes
 * during loading is delegated to the view model. After the window becomes visible, a short timer
 * triggers the view model's startup folder prompt. Column header clicks and the Space key are
 * translated into sorting and bulk check changes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.IO;

namespace vCardWizard
{
    public partial class VcfPickerWnd : Window
    {
        private const string MODULENAME = "VcfPickerWnd";

        /// <summary>
        /// Polls until the window is visible so OnEnter runs only after the window is actually
        /// shown; it is stopped after the first run or on close.
        /// </summary>
        private DispatcherTimer m_tmrOnEnter;

        internal VcfPickerVM VM { get { return DataContext as VcfPickerVM; } }
  
        public VcfPickerWnd()
        {
            this.InitializeComponent();
            this.AdustWindowSizeToFitScreenWorkArea();
            // The "LVSource" resource is the view source the list is bound to, so the view model's
            // sort descriptions reorder the list.
            this.DataContext = new VcfPickerVM( (CollectionViewSource)this.Resources["LVSource"] )
            {
                Close = this.Close,
                OkAction = this.Ok,
            };
            // Routes every close attempt through the view model so a close during bulk loading
            // becomes a cancel.
            this.Closing += VM.OnWindowClosing;
            this.ShowInTaskbar = false;
        }

        private void AdustWindowSizeToFitScreenWorkArea()
        {
            Rect rcWorkArea = Globals.GetScreenWorkArea();
            // If the designed size does not fit the screen work area, the window falls back to its
            // minimum size and the folder column is narrowed to 245.
            if (this.Width > rcWorkArea.Width || this.Height > rcWorkArea.Height)
            {
                this.colDisplayDir.Width = 245;
                this.Width = this.MinWidth;
                this.Height = this.MinHeight;
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The minimize button is removed through the native window handle, which exists once
            // the source is initialized.
            JaldaRel.WinapiTools.SetMinimizeButton(
                new System.Windows.Interop.WindowInteropHelper(this).Handle,
                false);

            m_tmrOnEnter = new DispatcherTimer();
            m_tmrOnEnter.Tick += m_tmrOnEnter_Tick;
            // The interval is 100 ms, with TicksPerMillisecond converting it to TimeSpan ticks.
            m_tmrOnEnter.Interval = new TimeSpan(100 * TimeSpan.TicksPerMillisecond);
            m_tmrOnEnter.Start();
        }

        private void m_tmrOnEnter_Tick(object sender, System.EventArgs e)
        {
            if(this.IsVisible)
            {
                m_tmrOnEnter.Stop();
                if(VM != null)
                {
                    VM.OnEnter(this);
                }
            }
        }

        private void Ok()
        {
            // Setting DialogResult to true makes ShowDialog return true to the caller.
            this.DialogResult = true;
            this.Close();
        }

        protected override void OnClosed(EventArgs e) 
        {
            base.OnClosed(e);
            if((m_tmrOnEnter != null) && m_tmrOnEnter.IsEnabled)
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
             
            // Padding is the filler header past the last column and has no column to sort by.
            if((lv == null) || (headerClicked == null) || (headerClicked.Role == GridViewColumnHeaderRole.Padding))
            {
                return; // Column header got clicked, but it is padding or the sender is not a ListView
            }

            // The checkbox column shows a template rather than a display binding, so its sort
            // property is named explicitly.
            if (column == colIsChecked)
            {
                sPropName = "IsChecked"; // 'IsChecked' property has no binding (the checkbox 'IsChecked' property has binding)
            }
            else
            {
                // Other columns sort by the path of their display binding, for example NameExt or
                // Size.
                Binding b = column.DisplayMemberBinding as Binding;
                if ((b != null) && (b.Path != null)) sPropName = b.Path.Path;
            }

            if(string.IsNullOrEmpty(sPropName))
            {
                Globals.Log.Assert(false, "VcfPickerWnd.lvFiles_ColumnHeaderClick", "sPropName");
                return;
            }

            // No direction is passed, so clicking the same header again flips the sort order.
            VM.Sort(sPropName);
        }

        private void lvFiles_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Space)
            {
                System.Collections.IList selectedItems = this.lvFiles.SelectedItems;
                if(selectedItems != null)
                {
                    int nCheckedCount = 0;
                    int nUncheckedCount = 0;
                    // Counts stop once both states are seen, since one unchecked item is enough to
                    // decide the outcome.
                    foreach (VcfPickerItemVM item in selectedItems)
                    {
                        if (item.IsChecked)
                        {
                            nCheckedCount++;
                            if (nUncheckedCount > 0) break;
                        }
                        else
                        {
                            nUncheckedCount++;
                            if (nCheckedCount > 0) break;
                        }
                    }
                    foreach (VcfPickerItemVM item in selectedItems)
                    {
                        // If any selected item is unchecked, all selected items become checked;
                        // otherwise all become unchecked. Each assignment raises the item's event,
                        // which refreshes the view model's controls.
                        item.IsChecked = (nUncheckedCount > 0);
                    }
                }
                // Marked handled so the list does not also act on the Space press.
                e.Handled = true;
            }

        }
    }

}
