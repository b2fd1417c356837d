/*
 * Runs an interactive OAuth2 sign-in for an Exchange session through the Microsoft Identity Client
 * library, then logs the session in with the access token it receives. The window calls StartAuth,
 * which starts the token request and registers OnAuthCompleted to run when it finishes.
 * OnAuthCompleted stores the token in the session credentials, attempts Login and ends through
 * CloseEx. The shared m_result field holds InProgress from the start of the request until CloseEx
 * sets Fail or Success. While it holds InProgress, OnClosing refuses to let the window close, and
 * ResultAsBool turns the final state into a nullable dialog result.
 */
using System;
using System.ComponentModel;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows;
using CardDav4Team;
using ZallaVo;
using Microsoft.Identity.Client;
using MVVM.Commands;

namespace vCardWizard
{
    /// <summary> ViewModel class of the ExchangeOAuth2LoginWnd dialog. </summary>
    internal class ExchangeOAuth2LoginVM : MVVM.WindowVM
    {
        private const string MODULENAME = "ExchangeOAuth2LoginVM";
        private const string LANG_SECTION = "ExchangeOAuth2LoginWnd";

        // Data of the app id and tenant id (options Microsoft365.ClientId, Microsoft365.TenantId):
        private static string             VCARDWIZARD_APPLICATION_ID => Globals.Options.ReadStringOptionCU("Microsoft365.ClientId", "YOUR_APPLICATION_ID");
        private static string             VCARDWIZARD_DIRECTORY_ID   => Globals.Options.ReadStringOptionCU("Microsoft365.TenantId", "YOUR_DIRECTORY_ID");

        private ZallaVo.Session m_session;
        private Task<AuthenticationResult> m_authTask;
        private EResult m_result;


        #region language

        public string TEXT_TITLE { get { return GetTEXT("LID_TITLE"); } }

        public string TEXT_LBL_PLEASE_WAIT { get { return GetTEXT("LID_LBL_PLEASE_WAIT"); } }

        #endregion


        /// <summary>
        /// Get Language String from own Language section
        /// </summary>
        /// <param name="sLID">Label-ID</param>
        /// <returns></returns>
        private static string GetTEXT(string sLID)
        {
            return Globals.Lang.GetFormText(LANG_SECTION, sLID);
        }


        public EResult Result { get { return m_result; } }


        /// <summary> Constructor initializes ViewModel for ExchangeOAuth2LoginWnd </summary>
        public ExchangeOAuth2LoginVM(ZallaVo.Session session)
        {
            m_session = session;

            // A null session is rejected at construction because OnAuthCompleted later writes into
            // its credentials.
            if (m_session == null)
                throw new ArgumentException();
        }

        public void StartAuth()
        {
            try
            {
                PublicClientApplicationOptions appOptions = new PublicClientApplicationOptions();
                appOptions.ClientId = VCARDWIZARD_APPLICATION_ID;
                appOptions.TenantId = VCARDWIZARD_DIRECTORY_ID;

                IPublicClientApplication clientApp = PublicClientApplicationBuilder.CreateWithApplicationOptions(appOptions).Build();
                string[] scopes = new string[] { "https://outlook.office365.com/EWS.AccessAsUser.All" }; // See: https://docs.microsoft.com/en-us/exchange/client-developer/exchange-web-services/how-to-authenticate-an-ews-application-by-using-oauth
                // This is set before the request starts, so a close attempt during the interactive
                // sign-in is cancelled by OnClosing.
                m_result = EResult.InProgress;
                m_authTask = clientApp.AcquireTokenInteractive(scopes).ExecuteAsync();

                // The awaiter's OnCompleted resumes on the captured synchronization context. Here
                // that is the WPF dispatcher, since the window queues StartAuth there, so
                // OnAuthCompleted can close the window directly.
                m_authTask.GetAwaiter().OnCompleted(OnAuthCompleted);
            }
            catch (Exception err)
            {
                Globals.Log.Error("ExchangeOAuth2LoginVM.StartAuth", err);
                CloseEx(EResult.Fail);
            }
        }

        private void OnAuthCompleted()
        {
            try
            {
                // A faulted or cancelled request, such as an aborted interactive sign-in, ends as
                // Fail without reading Result, which would throw for it.
                if (m_authTask.Status != TaskStatus.RanToCompletion)
                {
                    CloseEx(EResult.Fail);
                    return;
                }

                string sToken = m_authTask.Result.AccessToken;

                m_session.Credentials.eType = SessionCredentials.EType.OAuth2;
                m_session.Credentials.IsRememberCredentials = true;
                m_session.Credentials.OAuth2Token = sToken;

                // Login is attempted only with the token just stored, and a false OK ends the
                // dialog as Fail.
                bool isAuthenticated = m_session.Login(null).OK;
                if (!isAuthenticated)
                {
                    CloseEx(EResult.Fail);
                    return;
                }

                CloseEx(EResult.Success);
            }
            catch (Exception err)
            {
                Globals.Log.Error("ExchangeOAuth2LoginVM.OnAuthCompleted", err);
                CloseEx(EResult.Fail);
            }
        }

        private void CloseEx(EResult result)
        {
            // InProgress is rejected because storing it would make OnClosing cancel the very Close
            // that follows, leaving the window open.
            if (result == EResult.InProgress)
                throw new ArgumentException();

            // m_result must be set before Close so that OnClosing sees a final state and lets the
            // close go through.
            m_result = result;
            Close();
        }


        internal void OnClosing(CancelEventArgs e)
        {
            // Closing is blocked only while a sign-in is pending; None, Fail and Success all allow
            // it.
            e.Cancel = (m_result == EResult.InProgress);
        }


        public bool? ResultAsBool
        {
            get
            {
                // None and InProgress map to null, Fail maps to false and Success maps to true.
                switch (m_result)
                {
                    case EResult.None:
                        return null;

                    case EResult.InProgress:
                        return null;

                    case EResult.Fail:
                        return false;

                    case EResult.Success: 
                        return true;

                    default:
                        Globals.Log.Assert(false, "ExchangeOAuth2LoginVM.Result2Bool", "Result");
                        return false;
                }
            }
        }


        public enum EResult
        {
            None = 0,
            InProgress,
            Fail,
            Success
        }
    }
}
