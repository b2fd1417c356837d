/*
 * Dialog code-behind that creates a CsvSettingsVM, binds it as DataContext and gives it delegates
 * to close the window or confirm it.
 */
using System.Windows;
using System.Windows.Controls;

namespace vCardWizard
{
    /// <summary>
    /// Логика взаимодействия для CsvSettingsWnd.xaml
    /// </summary>
    public partial class CsvSettingsWnd : Window
    {
        internal CsvSettingsVM VM { get; private set; }
        internal CsvSettingsWnd(WizardVM wizard = null)
        {
            InitializeComponent();
            VM = new CsvSettingsVM(wizard)
            {
                Close = Close,
                actOK = OK
            };
            DataContext = VM;
            ShowInTaskbar = false;
        }

        private void OK()
        {
            // A true DialogResult lets ShowDialog report confirmation, while the plain Close
            // delegate leaves it unset.
            DialogResult = true;
            Close();
        }
    }
}
