/*
 * Hosts the contact card editor: it builds a CardEditorVM over the window's ItemsSource view,
 * gives it a Close callback, and exposes itself through the static Instance until closed. Once the
 * native handle exists, the minimize button is removed and a 1 ms timer waits for the window to be
 * visible before calling VM.OnInit. On close, the VM is told it is done, and then either the main
 * wizard is reopened or the app may shut down.
 */
using JaldaRel;
using MVVM;
using MVVM.Commands;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Threading;

namespace vCardWizard
{
	public partial class CardEditorWnd : Window
	{
		internal static CardEditorWnd Instance { get; private set; }
		internal CardEditorVM VM { get; private set; }

		internal CardEditorWnd(string[] arSrcFiles = null, CardEditorFlags eFlags = CardEditorFlags._Default)
		{
			InitializeComponent();

			// The CollectionViewSource is a XAML resource, so it can only be looked up after
			// InitializeComponent has run.
			VM = new CardEditorVM(arSrcFiles, eFlags, (CollectionViewSource)Resources["ItemsSource"]);
			VM.Close = new Action(Close);
			DataContext = VM;

			Instance = this;
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			WinapiTools.SetMinimizeButton(
				new WindowInteropHelper(this).Handle,
				false);

			m_tmrOnInit = new DispatcherTimer();
			m_tmrOnInit.Tick += m_tmrOnInit_Tick;
			m_tmrOnInit.Interval = TimeSpan.FromMilliseconds(1);
			m_tmrOnInit.Start();
		}

		private DispatcherTimer m_tmrOnInit = null;
		/// <summary>
		/// Fires every millisecond until IsVisible is true, then stops itself, so VM.OnInit runs at
		/// most once.
		/// </summary>
		private void m_tmrOnInit_Tick(object sender, EventArgs e)
		{
			if (IsVisible)
			{
				m_tmrOnInit.Stop();
				if (VM != null)
				{
					VM.OnInit(this);
				}
			}
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing(e);
			btnCancel.Focus(); // clear textbox focus
			bool cancel;
			VM.OnClosing(out cancel);
			e.Cancel = cancel;
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			if (m_tmrOnInit != null && m_tmrOnInit.IsEnabled)
			{
				m_tmrOnInit.Stop();
			}
			Instance = null;

			VM.Done();

			if (VM.IsShowMainWizardOnClose)
			{
				// Queued on the dispatcher rather than called here, so the wizard opens after this
				// close has finished.
				Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
				{
					Globals.ShowWizard(EWizardStartupMode.Default, null, null);
				}));
			}
			else if (VM.IsShutdownOnClose)
			{
				GC.Collect();
				Globals.ShutdownIfNotUsed(true);
			}
		}

		private const string MODULENAME = "CardEditorWnd";

		private void lvProps_ColumnHeaderClick(object sender, RoutedEventArgs e)
		{
			var lv = sender as ListView;
			var gvh = e.OriginalSource as GridViewColumnHeader;
			GridViewColumn col = gvh?.Column;
			if (lv == null || gvh == null || gvh.Role == GridViewColumnHeaderRole.Padding)
			{
				return;
			}

			// Columns are matched by reference to the named XAML columns, and each sort key is the
			// property that column displays.
			if (object.ReferenceEquals(col, colPropName))
			{
				VM.Sort("Name");
			}
			else if (object.ReferenceEquals(col, colPropValue))
			{
				VM.Sort("ValueAsText");
			}
			else
			{
				Globals.Log.Assert(false, $"{MODULENAME}.lvProps_ColumnHeaderClick", "column");
			}
		}
	} // end of class
} // end of ns
