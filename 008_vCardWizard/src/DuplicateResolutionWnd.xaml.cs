/*
 * Asks what the transfer does with duplicates; VM.DR holds the choice after OK.
 */
using System.Windows;

namespace vCardWizard
{
    public partial class DuplicateResolutionWnd : Window
    {
        internal DuplicateResolutionVM VM { get; private set; }

        internal DuplicateResolutionWnd(EDuplicateResolution eDR, EWizardService eDstService)
        {
            InitializeComponent();
            DataContext = VM = new DuplicateResolutionVM(eDR, eDstService) { Close = Close, OkAction = OK };
            ShowInTaskbar = false;
        }

        private void OK()
        {
            DialogResult = true;
            Close();
        }
    }
}
