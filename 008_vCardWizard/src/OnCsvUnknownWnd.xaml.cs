/*
 * Shows the prompt for unrecognised spreadsheet columns. The VM's Yes sets DialogResult true and
 * closes; No only closes.
 */
using System;
using System.Windows;

namespace vCardWizard
{
	public partial class OnCsvUnknownWnd : Window
	{
		internal OnCsvUnknownVM VM { get; private set; }

		internal OnCsvUnknownWnd(OnCsvUnknownVM.EFile eFile, OnCsvUnknownVM.ECase eCase)
		{
			InitializeComponent();

			var vm = new OnCsvUnknownVM(eFile, eCase) {
				Close = new Action(Close),
				YesAction = new Action(Yes) };
			DataContext = VM = vm;
		}

		private void Yes()
		{
			DialogResult = true;
			Close();
		}

		protected override void OnClosed(EventArgs e)
		{
		}
	}
}
