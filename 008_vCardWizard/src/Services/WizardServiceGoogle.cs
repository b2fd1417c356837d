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

        protected override IDavAuth Auth => m_auth;
        protected override string RegLogin => REG_LOGIN;
        protected override bool IsAuthSet => !m_auth.IsEmpty();
        protected override string AuthName => m_auth.DisplayInfo;

        /// <summary> Signs in through the browser; kept apart so that the service loads where WPF is missing. </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool ShowLoginWnd(object wndOwner)
        {
            var wnd = new GoogleLoginWnd(m_auth);
            if (wndOwner is System.Windows.Window)
                wnd.Owner = (System.Windows.Window)wndOwner;
            return wnd.ShowDialog() == true;
        }
    }
}
