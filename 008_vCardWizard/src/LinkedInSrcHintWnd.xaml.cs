/*
 * Hint dialog window that wires its view model's Close and CloseDialog callbacks to itself.
 */
using System.Windows;
using System.Windows.Controls;
using CardDav4Team;

namespace vCardWizard
{
    /// <summary> Interaction logic for LinkedInSrcHintWnd.xaml </summary>
    public partial class LinkedInSrcHintWnd : Window
    {
        private readonly LinkedInSrcHintVM m_vm;


        public LinkedInSrcHintWnd()
        {
            InitializeComponent();

            LinkedInSrcHintVM vm = new LinkedInSrcHintVM()
            {
                Close = Close,
                CloseDialog = CloseDialog
            };
            DataContext = m_vm = vm;
        }

        /// <summary>
        /// Setting DialogResult closes a modally shown dialog and becomes the value that ShowDialog
        /// returns.
        /// </summary>
        private void CloseDialog(bool bResult)
        {
            this.DialogResult = bResult;
        }
    }
}
