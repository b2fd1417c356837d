using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Markup;
using MVVM;

namespace vCardWizard
{
    /// <summary>
    /// Interaction logic for ExchangeBasicLoginWndFP.xaml
    /// </summary>
    public class ExchangeBasicLoginWndFP : Window, IComponentConnector
    {
        private readonly ExchangeBasicLoginVMFP m_vm;

        private bool _contentLoaded;

        public ExchangeBasicLoginWndFP()
        {
            this.InitializeComponent();

            var vm = new ExchangeBasicLoginVMFP
            {
                Close = () => Close()
            };

            m_vm = vm;

            DataContext = vm;

            this.ShowInTaskbar = false;
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }

            _contentLoaded = true;

            var resourceLocater = new Uri("/vCardWizardApp;component/exchangebasicloginwndfp.xaml", UriKind.Relative);

            #pragma warning disable 612, 618

            Application.LoadComponent(this, resourceLocater);

            #pragma warning restore 612, 618
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, Object target)
        {
            _contentLoaded = true;
        }
    }
}
