/*
 * iCloud contacts over CardDAV with Basic sign-in. The account and its app-specific password are
 * taken from the registry when saved there, else from the iCloudLogin window, and saved after it.
 * The server address is the CardDav4Team setting CloudURL.
 */
using System;
using System.Runtime.CompilerServices;
using CardDav4Team;

namespace vCardWizard.Services
{
    class WizardServiceCloud : WizardServiceCardDav
    {
        internal const string REG_LOGIN = "iCloud.Login";

        private DavAuthClass m_auth;

        public WizardServiceCloud()
        {
            m_auth = (DavAuthClass)Globals.CardDav.CreateDavAuth();
        }

        protected override void EnsureReader()
        {
            if (m_reader == null)
                m_reader = Globals.CardDav.CreateCardDavReader(Settings.Get(Settings.CloudURL), m_auth);
        }

        protected override void EnsureWriter()
        {
            if (m_writer == null)
                m_writer = Globals.CardDav.CreateCardDavWriter(Settings.Get(Settings.CloudURL), m_auth);
        }

        protected override void ClearSelection()
        {
        }

        protected override IDavAuth Auth => m_auth;
        protected override string RegLogin => REG_LOGIN;
        protected override bool IsAuthSet => !string.IsNullOrEmpty(m_auth.UserName);
        protected override string AuthName => m_auth.UserName;

        /// <summary> Asks for the account and password; kept apart so that the service loads where WPF is missing. </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool ShowLoginWnd(object wndOwner)
        {
            var wnd = new Wizard.iCloudLogin();
            if (wndOwner is System.Windows.Window)
                wnd.Owner = (System.Windows.Window)wndOwner;
            wnd.LoginName.Text = m_auth.UserName ?? string.Empty;
            if (wnd.ShowDialog() != true)
                return false;
            m_auth.UserName = wnd.LoginName.Text.Trim();
            m_auth.Password = wnd.ctlPassword.Password;
            return true;
        }
    }
}
