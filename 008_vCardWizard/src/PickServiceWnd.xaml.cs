/*
 * Lets the user add a service to the source or destination list: iCloud, Google, Exchange,
 * Microsoft 365, or ask for one the wizard lacks.
 */
using System.Windows;

namespace vCardWizard
{
    public partial class PickServiceWnd : Window
    {
        internal PickServiceVM VM { get; private set; }

        internal PickServiceWnd(EPickServiceFlags eFlags, EWizardPage eFrom)
        {
            InitializeComponent();
            DataContext = VM = new PickServiceVM(eFlags, eFrom) { Close = Close, OkAction = OK };
        }

        private void OK()
        {
            DialogResult = true;
            Close();
        }
    }
}
