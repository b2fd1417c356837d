/*
 * Lets the user pick files from a list, keeping the list state and sorting in a view model built
 * around the "LVSource" collection view. The constructor gives the VM delegates for closing the
 * window and for confirming with a true DialogResult, and it forwards the Closing event to the VM.
 * Once the native handle exists, a 100 ms timer waits for the window to become visible and then
 * calls the VM's OnEnter once. Clicking a column header sorts by that column's property, and Space
 * toggles the check marks of the selected rows.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;

namespace vCardWizard
{
	/// <summary>
	/// Interaction logic for CsvPickerWnd.xaml
	/// </summary>
	public partial class CsvPickerWnd : Window {
		private const string MODULENAME = "CsvPickerWnd";

		#region properties
		internal CsvPickerVM VM {
			get { return DataContext as CsvPickerVM; }
		}
		#endregion properties

		private System.Windows.Threading.DispatcherTimer m_tmrOnEnter;

		#region construction/destruction
		/// <summary>
		/// Uses the default CsvPickerVM; the other constructor lets a caller supply its own VM
		/// factory.
		/// </summary>
		public CsvPickerWnd() : this(source => new CsvPickerVM(source)) { }

		/// <summary> XlsPickerWnd lists Excel files in this window with its own VM. </summary>
		internal CsvPickerWnd(Func<CollectionViewSource, CsvPickerVM> createVM) {
			InitializeComponent();
			AdustWindowSizeToFitScreenWorkArea();
			DataContext = createVM((CollectionViewSource)Resources["LVSource"]);
			VM.Close = Close;
			VM.OkAction = Ok;

			Closing += VM.OnWindowClosing;

			this.ShowInTaskbar = false;
		}

		private void AdustWindowSizeToFitScreenWorkArea() {
			var rectWork = Globals.GetScreenWorkArea();

			// If the designed size exceeds the screen work area, the window shrinks the directory
			// column to 245 and falls back to its minimum size.
			if(Width > rectWork.Width || Height > rectWork.Height) {
				this.colDisplayDir.Width = 245;

				Width = MinWidth;
				Height = MinHeight;
			}
		}

		protected override void OnSourceInitialized(EventArgs e) {
			base.OnSourceInitialized(e);
			// disable minimize button
			JaldaRel.WinapiTools.SetMinimizeButton(new WindowInteropHelper(this).Handle, false);

			m_tmrOnEnter = new System.Windows.Threading.DispatcherTimer();
			m_tmrOnEnter.Tick += m_tmrOnEnter_Tick;
			// The interval is 100 ms, since a millisecond is 10,000 ticks.
			m_tmrOnEnter.Interval = new TimeSpan(100 * TimeSpan.TicksPerMillisecond);
			m_tmrOnEnter.Start();
		}

		/// <summary>
		/// Ticks until the window is visible, then stops, so OnEnter runs once after the window is
		/// shown.
		/// </summary>
		private void m_tmrOnEnter_Tick(object sender, EventArgs e) {
			if(this.IsVisible) {
				m_tmrOnEnter.Stop();

				if(null != VM)
					VM.OnEnter(this);
			}
		}

		private void Ok() {
			DialogResult = true;
			Close();
		}

		protected override void OnClosed(EventArgs e) {
			base.OnClosed(e);

			// Covers the case where the window closes before it ever became visible.
			if(null != m_tmrOnEnter && m_tmrOnEnter.IsEnabled)
				m_tmrOnEnter.Stop();
		}
		#endregion construction/destruction

		#region event handlers
		private void lvFiles_ColumnHeaderClick(object sender, RoutedEventArgs e) {
			var lv = sender as ListView;
			var header = e.OriginalSource as GridViewColumnHeader;
			var column = header == null ? null : header.Column;
			string propname = null;

			if(lv == null || header == null || header.Role == GridViewColumnHeaderRole.Padding)
				return;

			// The checkbox column has no DisplayMemberBinding, so its property name is set
			// directly.
			if(column == colIsChecked)
				propname = "IsChecked";
			else {
				var binding = column.DisplayMemberBinding as Binding;

				if(binding != null && binding.Path != null)
					propname = binding.Path.Path;
			}

			if(string.IsNullOrEmpty(propname)) {
				Globals.Log.Assert(false, $"{MODULENAME}.lvFiles_ColumnHeaderClick", "sPropName");
				return;
			}

			VM.Sort(propname);
		}

		private void lvFiles_PreviewKeyDown(System.Object sender, System.Windows.Input.KeyEventArgs e) {
			if(e.Key == Key.Space) {
				var items = lvFiles.SelectedItems;

				if(items != null) {
					// The loop stops as soon as both states are seen. If any selected row is
					// unchecked, all selected rows become checked, otherwise all are cleared. For
					// example, 2 checked and 1 unchecked gives all checked.
					int iChecked = 0, iUnChecked = 0;

					foreach(var next in items) {
						if(((CsvPickerFileVM)next).IsChecked) {
							++iChecked;

							if(iUnChecked > 0)
								break;
						}
						else {
							++iUnChecked;

							if(iChecked > 0)
								break;
						}
					}
					
					foreach(CsvPickerFileVM next in items)
						next.IsChecked = iUnChecked > 0;
				}

				// Marks Space as handled so the ListView does not process it as well.
				e.Handled = true;
			}
		}
		#endregion event handlers

	}
}
