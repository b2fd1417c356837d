using System.Windows;

namespace vCardWizard
{
	public partial class CardSettingsWnd : Window
	{
		internal CardSettingsVM VM { get; private set; }

		public CardSettingsWnd()
		{
			InitializeComponent();
			VM = new CardSettingsVM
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
