/*
 * Shows the remapping option dialog. OK sets DialogResult true and closes, Cancel only closes, and
 * callers read VM.Value.
 */
using System;
using System.Windows;

namespace vCardWizard
{
	public partial class SummaryRemapWnd : Window
	{
		internal SummaryRemapVM VM { get; private set; }

		public SummaryRemapWnd()
		{
			InitializeComponent();

			var vm = new SummaryRemapVM() {
				Close = new Action(Close),
				OkAction = new Action(Ok) };
			DataContext = VM = vm;
		}

		private void Ok()
		{
			DialogResult = true;
			Close();
		}
	}
}
