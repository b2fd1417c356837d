/*
 * Hosts the OnRemapVM dialog, wiring the view model's Close and YesAction to this window so Yes
 * closes with DialogResult true and No closes without setting it.
 */
using CardConverter4Team;
using System.Windows;
using System.Windows.Controls;

namespace vCardWizard.CsvMapping
{
    public partial class OnRemapWnd : Window
    {
        internal OnRemapVM VM
        {
            get;
            private set;
        }
        public OnRemapWnd()
        {
            this.InitializeComponent();

            var vm = new OnRemapVM
            {
                Close = this.Close,
                YesAction = this.Yes
            };
            this.DataContext = vm;
            this.VM = vm;
        }
        private void Yes()
        {
            this.DialogResult = true;
            this.Close();
        }
    }
}
