/*
 * Google contacts over CardDAV with OAuth2. The token is taken from the registry when saved there,
 * else from the GoogleLoginWnd sign-in in the browser, and saved after it. Each transfer starts by
 * refreshing the access token, which lasts an hour. The client is registered by the settings
 * Google.ClientID and Google.ClientSecret of the options; the server, sign-in and token addresses
 * are the CardDav4Team settings GoogleCardDavURL, GoogleAuthURL and GoogleTokenURL.
 */
using System;
using System.Runtime.CompilerServices;
using CardDav4Team;

namespace vCardWizard.Services
{
    class WizardServiceGoogle : WizardServiceCardDav
    {
        private const string MODULENAME = "WizardServiceGoogle";
        internal const string REG_LOGIN = "Google.Login";

        private GoogleOAuth2Token m_auth;

        public WizardServiceGoogle()
        {
            m_auth = Globals.CardDav.CreateDavAuthGoogle(Globals.Options.ReadStringOptionCU("Google.ClientID", string.Empty),
                                                         Globals.Options.ReadStringOptionCU("Google.ClientSecret", string.Empty));
        }

        protected override void EnsureReader()
        {
            if (m_reader == null)
            {
                RefreshToken();
                m_reader = Globals.CardDav.CreateCardDavReader(Settings.Get(Settings.GoogleCardDavURL), m_auth);
            }
        }

        protected override void EnsureWriter()
        {
            if (m_writer == null)
            {
                RefreshToken();
                m_writer = Globals.CardDav.CreateCardDavWriter(Settings.Get(Settings.GoogleCardDavURL), m_auth);
            }
        }

        private void RefreshToken()
        {
            m_auth.QueryRefresh(null);
            m_auth.RegSave(Globals.Options.RegPath, REG_LOGIN);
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
                    bSaved = !m_auth.IsEmpty();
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
                    SetLoginName(m_auth.DisplayInfo, null);
            }
            catch (Exception e)
            {
                Globals.Log.Error(MODULENAME + ".LoginExec", e);
                bResult = false;
            }
            return bResult;
        }

        /// <summary> Signs in through the browser; kept apart so that the service loads where WPF is missing. </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ShowLoginWnd(object wndOwner)
        {
            var wnd = new GoogleLoginWnd(m_auth);
            if (wndOwner is System.Windows.Window)
                wnd.Owner = (System.Windows.Window)wndOwner;
            return wnd.ShowDialog() == true;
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
