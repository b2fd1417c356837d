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
        private const string MODULENAME = "WizardServiceCloud";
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

        protected override bool LoginExec(object wndOwner, ELoginFlags eFlags)
        {
            bool bResult = false;
            try
            {
                bool bSaved = false;
                bool bShow = (eFlags & ELoginFlags._FlagShow) != 0;
                if ((eFlags & ELoginFlags._FlagInit) != 0 && m_auth.IsRegSaved(Globals.Options.RegPath, REG_LOGIN))
                {
                    m_auth.RegLoad(Globals.Options.RegPath, REG_LOGIN);
                    bSaved = !string.IsNullOrEmpty(m_auth.UserName);
                }
                if (bShow && bSaved && (eFlags & ELoginFlags._FlagIfEmpty) != 0)
                    bShow = false;
                if (bShow)
                {
                    bResult = ShowLoginWnd(wndOwner);
                    if (bResult)
                        m_auth.RegSave(Globals.Options.RegPath, REG_LOGIN);
                }
                else
                    bResult = bSaved;
                if (bResult)
                    SetLoginName(m_auth.UserName, null);
            }
            catch (Exception e)
            {
                Globals.Log.Error(MODULENAME + ".LoginExec", e);
                bResult = false;
            }
            return bResult;
        }

        /// <summary> Asks for the account and password; kept apart so that the service loads where WPF is missing. </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ShowLoginWnd(object wndOwner)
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

        protected override void LogoutExec()
        {
            try
            {
                m_auth.Clear();
                if (m_auth.IsRegSaved(Globals.Options.RegPath, REG_LOGIN))
                    m_auth.RegSave(Globals.Options.RegPath, REG_LOGIN);
            }
            catch (Exception e)
            {
                Globals.Log.Error(MODULENAME + ".LogoutExec", e);
            }
        }
    }
}
