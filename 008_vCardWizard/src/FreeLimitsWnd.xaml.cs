/*
 * Tells what the free mode doesn't allow: more than WizardService.MAX_CONTACTS_TO_FREE_TRANSFER
 * contacts a transfer, or saving in the card editor. True when the user goes on within the limit,
 * or when a licence was activated.
 */
using System.Windows;
using vCardWizard.Services;

namespace vCardWizard
{
    public partial class FreeLimitsWnd : Window
    {
        private const string LANG_SECTION = "FreeLimitsWnd";

        public FreeLimitsWnd(EFreeLimitsWnd eWhy)
        {
            InitializeComponent();
            DataContext = new ProLimitsVM(eWhy == EFreeLimitsWnd.CardEditor) { Close = OnVMClose };
            bool bLimits5 = eWhy == EFreeLimitsWnd.Limits5;
            Title = GetTEXT("LID_TITLE");
            lblText.Text = bLimits5 ? GetTEXT("LID_LBL_LIMITS5_FORMAT", WizardService.MAX_CONTACTS_TO_FREE_TRANSFER) : GetTEXT("LID_LBL_CARD_EDITOR");
            btnContinue.Content = GetTEXT("LID_BTN_CONTINUE_FORMAT", WizardService.MAX_CONTACTS_TO_FREE_TRANSFER);
            btnContinue.Visibility = bLimits5 ? Visibility.Visible : Visibility.Collapsed;
        }

        private static string GetTEXT(string sLID, params object[] args) { return Globals.Lang.GetFormText(LANG_SECTION, sLID, args); }

        private void OnVMClose()
        {
            if (Globals.Lib4Team.GetRest() == 0)
                DialogResult = true;
            else
                Close();
        }

        private void Continue_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
