/*
 * Lists the contacts of the checked sources with a check box each; see ContactPickerVM.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using vCardWizard.ServicesVM;

namespace vCardWizard
{
    public partial class ContactPickerWnd : Window
    {
        internal ContactPickerVM VM { get; private set; }

        internal ContactPickerWnd(ObservableCollection<WizardServiceVM> services)
        {
            InitializeComponent();
            DataContext = VM = new ContactPickerVM(services) { Close = Close, OkAction = OK };
            ShowInTaskbar = false;
        }

        private void OK()
        {
            DialogResult = true;
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            VM.OnClosed();
        }
    }
}
