/*
 * Signs in to Microsoft 365 on top of the Exchange service, keeping m_session credentials in the
 * registry under REG_LOGIN and asking for them through an OAuth2 login window. LoginExec loads
 * saved credentials when _FlagInit is set and shows the window when _FlagShow asks for it.
 * Credentials the window accepts are saved, and a successful sign-in reports the account's display
 * name together with a credential hash.
 */
using System;
using System.Windows;
using vCardWizard.Services;

namespace vCardWizard.Services
{
    class WizardServiceMicrosoft365: WizardServiceExchange
    {
        private const string MODULENAME = "WizardServiceMicrosoft365";
        /// <summary>
        /// Registry key for the saved credentials, read and written by LoginExec.
        /// </summary>
        protected override string             REG_LOGIN         { get { return "Microsoft365.Login"; } }

        public WizardServiceMicrosoft365() : base() { }
        /// <summary>
        /// The finalizer calls Dispose.
        /// </summary>
        ~WizardServiceMicrosoft365()
        {
            Dispose();
        }
        protected override bool LoginExec(object wndOwner, ELoginFlags eFlags)
        {
            bool bResult = false;
            try
            {
                bool? bResultInit = null;
                bool? bResultShow = null;
                bool bShow = false;
                if ((eFlags & ELoginFlags._FlagInit) != 0)
                {
                    m_session.Credentials.RegLoad(Globals.Options.RegPath, REG_LOGIN);
                    bResultInit = m_session.Credentials.IsValid;
                } if ((eFlags & ELoginFlags._FlagShow) != 0)
                {
                    bShow = true;
                    // With _FlagIfEmpty, the window is skipped whenever the credentials are
                    // already valid, whether they were loaded just now or earlier.
                    if ((eFlags & ELoginFlags._FlagIfEmpty) != 0)
                    {
                        bShow = !m_session.Credentials.IsValid;
                    }
                } if (bShow)
                {
                    bResultShow = ShowLoginWnd(wndOwner);
                    if (bResultShow.Value)
                    {
                        m_session.Credentials.RegSave(Globals.Options.RegPath, REG_LOGIN);
                    }
                }
                //Resulting
                if (bResultShow != null)
                { bResult = bResultShow.Value; } 
                else if (bResultInit != null)
                { bResult = bResultInit.Value; }
                else
                { bResult = false; }
                if (bResult)
                {
                    string name = m_session.Credentials.OAuth2AccountDisplayName;
                    // Falls back to a generic signed-in text when the account has no display name.
                    if (string.IsNullOrEmpty(name))
                    {
                        name = Globals.Lang.TEXT_SERVICE_MICROSOFT365_LOGGED;
                    }
                    // Unlike the CardDAV services, a credential hash is passed along with the
                    // name.
                    SetLoginName(name, m_session.Credentials.GetHash());
                }
            }
            catch (Exception ex) { Globals.Log.Error("WizardServiceMicrosoft365.LoginExec", ex); bResult = false; }
            return bResult;
        }
        // The window is shown outside LoginExec, so that the service runs where WPF is missing.
        private bool? ShowLoginWnd(object wndOwner)
        {
            var dlg = new ExchangeOAuth2LoginWnd(wndOwner as Window, m_session, 500);
            dlg.ShowDialog();
            return dlg.Result;
        }
    }
}
