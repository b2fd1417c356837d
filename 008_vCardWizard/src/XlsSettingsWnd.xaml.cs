using System.Windows;

namespace vCardWizard
{
	public partial class XlsSettingsWnd : Window
	{
		internal XlsSettingsVM VM { get; private set; }

		internal XlsSettingsWnd(WizardVM wizard = null)
		{
			InitializeComponent();
			VM = new XlsSettingsVM(wizard)
			{
				Close = Close,
				actOK = OK
			};
			DataContext = VM;
			ShowInTaskbar = false;
		}

		private void OK()
		{
			DialogResult = true;
			Close();
		}
	}
}
