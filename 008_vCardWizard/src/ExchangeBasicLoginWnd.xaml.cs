/*
 * A WPF dialog for an Exchange login that builds an ExchangeLoginVM as its data context, passing
 * the session and itself as the password source along with delegates for closing and for OK.
 * Password edits, server URL edits typed by the user and window closing are all forwarded to that
 * view model. OK sets DialogResult to true and then closes, so the closing handler still runs and
 * the view model can cancel it.
 */
using System.Windows;
using System.Windows.Controls;

namespace vCardWizard
{
    /// <summary>
    /// Interaction logic for ExchangeBasicLoginWnd.xaml
    /// </summary>
    public partial class ExchangeBasicLoginWnd : Window, IPasswordSource
    {
        readonly ExchangeLoginVM m_vm = null;

        internal ExchangeLoginVM VM { get { return (m_vm); } }

        /// <summary>
        /// The password is read from and written to the PasswordBox directly, and exposed only
        /// through the explicit IPasswordSource implementation the view model receives.
        /// </summary>
        string IPasswordSource.Password { get { return (ctlPassword.Password); } set { ctlPassword.Password = value; } }

        public ExchangeBasicLoginWnd(ZallaVo.Session oSession)
        {
            InitializeComponent();

            this.DataContext = m_vm = new ExchangeLoginVM(oSession, this) { Close = () => this.Close(), OkAction = () => this.OK() };

            ShowInTaskbar = false;
            this.Closing += new System.ComponentModel.CancelEventHandler(OnClosing);
            this.ctlPassword.PasswordChanged += new RoutedEventHandler(ctlPassword_PasswordChanged);
            txtServerUrl.TextChanged += new TextChangedEventHandler(txtServerUrl_TextChanged);
        }

        void txtServerUrl_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only edits made while the box has focus reach the view model, so text set on the box
            // while it lacks focus is not sent back.
            if (this.txtServerUrl.IsFocused)
                this.VM.SetServerUrl(this.txtServerUrl.Text, false);
        }

        void ctlPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            this.VM.OnPasswordChanged();
        }

        void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The view model gets the current Cancel flag by ref and may set it to keep the window
            // open.
            bool bCancel = e.Cancel;

            this.VM.OnClosing(ref bCancel);

            e.Cancel = bCancel;
        }

        private void OK()
        {
            DialogResult = true;
            Close();
        }
    }
}
