using Microsoft.Win32;
using PickFolder4Team;
using Redemption;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using WinFormTools;

using System;
using System.ComponentModel;
using System.Windows.Controls;
using vCardWizard;

namespace vCardWizardApp
{
    /// <summary> The wizard window: one page at a time, Back/Next/Cancel below. </summary>
    public partial class MainWindow : Window, vCardStdAttachments4Team.Wizard.IWizardCallBacks
    {
        private readonly WizardVM m_wizard;

        internal MainWindow(EWizardStartupMode eMode, CSize szResize = null)
        {
            InitializeComponent();
            WizardWnd.Instance = this;
            DataContext = m_wizard = new WizardVM(eMode, szResize);
            if (szResize != null)
            {
                Width += szResize.cx;
                Height += szResize.cy;
            }
            m_wizard.CurrentPage = m_wizard.Pages[EWizardPage.Source];
        }

        /// <summary> Scrolls the page's service list as the page asks, and lets it show its checked services. </summary>
        private void ServiceList_Loaded(object sender, RoutedEventArgs e)
        {
            var list = (ListBox)sender;
            WizardPageVM.ActionEnsureVisibleListItem ensureVisible = i => { if (i >= 0 && i < list.Items.Count) list.ScrollIntoView(list.Items[i]); };
            if (list.DataContext is WizardPageSourceVM src)
            {
                src.EnsureVisibleListItem = i => ensureVisible(i);
                src.OnViewLoaded();
            }
            else if (list.DataContext is WizardPageDestVM dst)
            {
                dst.EnsureVisibleListItem = ensureVisible;
                dst.OnViewLoaded();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (m_wizard.CurrentPage != null && !m_wizard.CurrentPage.CanClose())
                e.Cancel = true;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (WizardWnd.Instance == this)
                WizardWnd.Instance = null;
            Globals.ShutdownIfNotUsed(true);
        }

        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary> The free mode's limits and the way to the licence; the pages follow a new licence state. </summary>
        private void Pro_Click(object sender, RoutedEventArgs e)
        {
            new ProLimitsWnd() { Owner = this }.ShowDialog();
            RefreshTrialControls();
        }

        public void RefreshTrialControls()
        {
            m_wizard.RefreshTrialControls();
        }
    }
}

namespace vCardStdAttachments4Team.Wizard
{
    /// <summary> Calls an attachment module can make on the wizard that hosts it; none is used yet. </summary>
    public interface IWizardCallBacks
    {
    }
}
