/*
 * Shows the CSV output settings dialog, wiring a new SettingsVM's OK and Close callbacks to this
 * window and binding it as DataContext.
 */
using System;
using System.Windows;

namespace vCardWizard.CsvMapping
{
    /// <summary> Interaction logic for SettingsWnd.xaml </summary>
    public partial class SettingsWnd : Window
    {
        internal SettingsVM VM { get; private set; }

        public SettingsWnd()
        {
            InitializeComponent();

            SettingsVM vm = new SettingsVM()
            {
                OKAction = new Action(OK),
                Close =new Action(Close)
            };

            VM = vm;
            DataContext = vm;
        }
        private void OK()
        {
            // Tells a ShowDialog caller that the settings were accepted.
            DialogResult = true;
            Close();
        }

    }
}
