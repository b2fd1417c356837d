using System.Windows.Controls;

namespace vCardWizard
{
 /// YahooSrcHintWnd -- simple dialog hinting the user he should use a web interface to export/import
 public partial class YahooSrcHintWnd : System.Windows.Window
    {
        private readonly YahooSrcHintVM m_vm;
        public YahooSrcHintWnd()
        {
            InitializeComponent();
            this.DataContext = m_vm = new YahooSrcHintVM { Close = this.Close, CloseDialog = CloseDialog };
        }
        private void CloseDialog(bool bResult) { this.DialogResult = bResult; }
    }
}
