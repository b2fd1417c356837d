/*
 * Hosts the Google sign-in view model, wiring its Close and CloseDialog callbacks to this window
 * and passing every close request to it for approval.
 */
using System.Windows;
using System.Windows.Controls;
using CardDav4Team;
using System.ComponentModel;

namespace vCardWizard
{
    /// <summary> Interaction logic for GoogleLoginWnd.xaml </summary>
    public partial class GoogleLoginWnd : Window
    {
        private readonly GoogleLoginVM m_vm;

        public GoogleLoginWnd(GoogleOAuth2Token auth)
        {
            InitializeComponent();

            GoogleLoginVM vm = new GoogleLoginVM(auth)
            {
                Close = Close,
                CloseDialog = CloseDialog
            };
            DataContext = m_vm = vm;

            ShowInTaskbar = false; // INSTEAD of Owner = null;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The current cancel flag is passed by reference so the view model can hold off the
            // close while it aborts its listener.
            bool bCancel = e.Cancel;
            m_vm.OnClosing(ref bCancel);
            e.Cancel = bCancel;
        }

        private void CloseDialog(bool bResult)
        {
            this.DialogResult = bResult;
        }
    }
}
