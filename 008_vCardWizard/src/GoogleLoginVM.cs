/*
 * Runs a Google OAuth2 sign-in in the system browser and receives the browser's return on a local
 * loopback HTTP listener. The constructor opens the listener on a free port, launches the request
 * URL built by the token object and enters the Listen state. The listener callback runs off the UI
 * thread: it reads code, scope and error from the query string, answers the browser with a short
 * HTML page and posts the outcome to the dispatcher captured at construction. There, a granted
 * code is exchanged through the token object, and each posted outcome ends in CloseDialog.
 * m_eState is shared by the callback, SetState and OnClosing, and it decides whether a close must
 * wait until the listener has been aborted.
 */
using System;
using System.Collections.Specialized;
using System.Net.Sockets;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Net;

using CardDav4Team;
using MVVM;
using MVVM.Commands;

namespace vCardWizard
{
    /// <summary> DataContext class of the GoogleLoginWnd dialog. </summary>
    internal class GoogleLoginVM : MVVM.WindowVM
    {
        private const string MODULENAME = "GoogleLoginVM";
        private const string LANG_SECTION = "GoogleLoginWnd";

        /// <summary>
        /// Supplied by the window; the true or false passed to it becomes the window's dialog
        /// result.
        /// </summary>
        public Action<bool> CloseDialog;

        /// <summary>
        /// The token object builds the request URL and exchanges the granted code, and it has
        /// DisplayInfo set after a successful exchange.
        /// </summary>
        public GoogleOAuth2Token m_auth;
        private EProgressState m_eState;
        private string m_sInfo;
        private string m_sCancel;
        private EIcon m_eIcon;
        private int m_nLocalPort;
        private string m_sLocalHost;
        private HttpListener m_httpListener;
        /// <summary>
        /// Handle of the pending BeginGetContext. OnClosing checks its IsCompleted to know whether
        /// a request is still awaited, and Done clears it.
        /// </summary>
        private IAsyncResult m_httpListenerResult;
        /// <summary>
        /// Dispatcher of the thread that created this view model, which the window does in its own
        /// constructor. The listener callback posts its outcome here.
        /// </summary>
        private System.Windows.Threading.Dispatcher m_mainDispatcher;


        #region language

        public string TEXT_TITLE { get { return GetTEXT("LID_TITLE"); } }

        public string TEXT_LBL__PROCESS_ERROR { get { return GetTEXT("LID_LBL__PROCESS_ERROR"); } }
        public string TEXT_LBL__LOCAL_HOST_ERROR { get { return GetTEXT("LID_LBL__LOCAL_HOST_ERROR"); } }
        public string TEXT_LBL__LISTEN { get { return GetTEXT("LID_LBL__LISTEN"); } }

        public string TEXT_BTN_CANCEL { get { return GetTEXT("LID_BTN_CANCEL"); } }
        public string TEXT_BTN_CLOSE { get { return GetTEXT("LID_BTN_CLOSE"); } }


        private string HTML_TITLE_SUCCESS { get { return GetTEXT("LID_HTML_TITLE_SUCCESS"); } }
        private string HTML_TITLE_FAILURE { get { return GetTEXT("LID_HTML_TITLE_FAILURE"); } }
        private string HTML_SUPPORT { get { return GetTEXT("LID_HTML_SUPPORT"); } }

        private string HTML_BODY_SUCCESS { get { return GetTEXT("LID_HTML_BODY_SUCCESS"); } }
        private string HTML_BODY_FAILURE { get { return GetTEXT("LID_HTML_BODY_FAILURE"); } }

        #endregion


        private static string GetTEXT(string sLID, params object[] args)
        {
            return Globals.Lang.GetFormText(LANG_SECTION, sLID, args);
        }


        public string lblInfo_Text { get { return m_sInfo; } set { m_sInfo = value; this.OnPropertyChanged("lblInfo_Text"); } }
        public string btnCancel_Text { get { return m_sCancel; } set { m_sCancel = value; this.OnPropertyChanged("btnCancel_Text"); } }

        public Visibility InfoIcon_Visibility
        {
            get
            {
                return ((m_eIcon == EIcon.Info) ? Visibility.Visible : Visibility.Collapsed);
            }
        }
        public Visibility ErrorIcon_Visibility
        {
            get
            {
                return ((m_eIcon == EIcon.Error) ? Visibility.Visible : Visibility.Collapsed);
            }
        }

        /// <summary>
        /// Setting the icon raises change notifications for both visibility properties, since each
        /// is derived from this one value.
        /// </summary>
        private EIcon eIcon { get { return m_eIcon; } set { m_eIcon = value; OnPropertyChanged("InfoIcon_Visibility"); OnPropertyChanged("ErrorIcon_Visibility"); } }

        private bool m_bCancelEnabled = true;
        public bool btnCancel_IsEnabled { get { return m_bCancelEnabled; } set { m_bCancelEnabled = value; this.OnPropertyChanged("btnCancel_IsEnabled"); } }

        public RelayCommand cmdCancel { get; private set; }


        /// <summary> Constructor initializes ViewModel for GoogleLoginWnd dialog </summary>
        public GoogleLoginVM(GoogleOAuth2Token auth)
        {
            m_auth = auth;

            cmdCancel = new RelayCommand(Cancel);

            // Captured before the listener starts, because the listener callback arrives on
            // another thread and must post its results back here.
            m_mainDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;


            // If the listener cannot be set up, the error state is shown and Done releases
            // whatever was opened. The dialog stays open with its button now reading Close.
            if (!m_httpListener_Init())
            {
                SetState(EProgressState.ErrorLocalHost, true);
                Done();
                return;
            }

            // The requested scopes are combined flags, and m_sLocalHost is passed along with them.
            // If the browser cannot be launched, Done closes the listener while the state is
            // ErrorShellExec, so its callback posts nothing.
            if (!Globals.ShellExec(m_auth.GetRequestURL2((EGoogleOAuth2Scope.goasCardDAV | EGoogleOAuth2Scope.scope_userinfo_email), m_sLocalHost), null))
            {
                SetState(EProgressState.ErrorShellExec, true);
                Done();
                return;
            }

            SetState(EProgressState.Listen, true);
        }

        /// <summary>
        /// Releases the listener and can be called repeatedly: close errors are ignored, and both
        /// fields are cleared so later calls and the OnClosing checks find nothing pending.
        /// </summary>
        private void Done()
        {
            if (m_httpListener != null)
            {
                try
                {
                    m_httpListener.Close();
                }
                catch (Exception
                )
                {
                }
                m_httpListener = null;
            }
            m_httpListenerResult = null;
        }

        private bool m_httpListener_Init()
        {
            // Port 0 lets the OS pick a free loopback port, which is read back from the endpoint.
            // The TcpListener is stopped in finally so the port is free again; for example, a
            // picked port 50123 becomes the port in m_sLocalHost and in the HttpListener prefix.
            var tmpListener = new TcpListener(IPAddress.Loopback, 0);

            try
            {
                tmpListener.Start();
                m_nLocalPort = ((IPEndPoint)tmpListener.LocalEndpoint).Port;
            }
            catch (Exception err)
            {
                Globals.Log.Error("GoogleLoginVM.m_httpListener_Init", err, "port");
                return false;
            }
            finally
            {
                tmpListener.Stop();
            }

            m_sLocalHost = string.Format("http://localhost:{0}/vCardWizard/", m_nLocalPort);

            try
            {
                m_httpListener = new HttpListener();
                m_httpListener.Prefixes.Add(m_sLocalHost);
                m_httpListener.Start();

                // Only one request is awaited, because the callback never calls BeginGetContext
                // again.
                m_httpListenerResult = m_httpListener.BeginGetContext(m_httpListener_OnGetContext, null);
            }
            catch (Exception err)
            {
                Globals.Log.Error("GoogleLoginVM.m_httpListener_Init", err, "httpListener");
                return false;
            }

            return true;
        }

        private void m_httpListener_OnGetContext(IAsyncResult result)
        {
            string sCode = null;
            string sScope = null;
            string sError = null;
            bool bCanceled = false;
            // In the ErrorShellExec state, Done has already closed the listener and the dialog
            // shows its own error, so the callback posts nothing.
            if (m_eState != EProgressState.ErrorShellExec)
            {
                // ListenCanceling means OnClosing aborted the listener, so EndGetContext is
                // skipped and the outcome is a cancel.
                if (m_eState == EProgressState.ListenCanceling)
                {
                    bCanceled = true;
                }
                else
                {
                    try
                    {
                        // A failure here is logged and leaves sCode null, so the outcome becomes a
                        // denial.
                        var context = m_httpListener.EndGetContext(result);

                        // Get the OAuth2 code and state from url parameters
                        NameValueCollection keyValCol = context.Request.QueryString;
                        sCode = keyValCol["code"];
                        sScope = keyValCol["scope"];
                        sError = keyValCol["error"];

                        // Build a display html to close the window
                        var response = context.Response;
                        var output = response.OutputStream;
                        try
                        {
                            // The success page is chosen by a non-empty code alone, the same test
                            // used below to pick OnUserCodeGranted.
                            var responseHtml = GetResponseHtml(!String.IsNullOrEmpty(sCode));
                            var buffer = Encoding.UTF8.GetBytes(responseHtml);

                            // ContentLength64 is the UTF-8 byte count, not the string length.
                            // Closing the output stream in finally completes the response even if
                            // the write fails.
                            response.ContentLength64 = buffer.Length;
                            output.Write(buffer, 0, buffer.Length);
                        }
                        finally
                        {
                            output.Close();
                        }
                    }
                    catch (Exception err)
                    {
                        Globals.Log.Error("GoogleLoginVM.m_httpListener_OnGetContext", err);
                    }
                }

                m_mainDispatcher.BeginInvoke(new Action(() =>
                {
                    // Priority order: a code means granted; otherwise the cancel flag means
                    // cancelled; otherwise the outcome is denied, with an error parameter that may
                    // be null.
                    if (!String.IsNullOrEmpty(sCode))
                        OnUserCodeGranted(sCode, sScope);
                    else if (!bCanceled)
                        OnUserCodeDenied(sError);
                    else
                        OnUserCodeCanceled();
                }));
            }
        }

        private void OnUserCodeCanceled()
        {
            SetState(EProgressState.Done, false);

            CloseDialog(false);
        }

        private void OnUserCodeDenied(string sError)
        {
            Globals.Log.Error("GoogleLoginVM.OnUserCodeDenied", "Error = " + (sError ?? String.Empty));

            SetState(EProgressState.Done, false);

            CloseDialog(false);
        }

        /// <summary>
        /// Runs on the dispatcher thread, so both queries block the UI until they return.
        /// </summary>
        private void OnUserCodeGranted(string sCode, string sScope)
        {
            bool bOk = false;
            string sAction = null;

            sAction = "auth.QueryCreateEx";
            Globals.Log.TimingStart();
            try
            {
                // The same local prefix that went into the request URL is passed here with the
                // code. DisplayInfo is set only if this call does not throw.
                m_auth.QueryCreateEx(sCode, m_sLocalHost, null);
                m_auth.DisplayInfo = "Logged";
                bOk = true;
            }
            catch (Exception err)
            {
                Globals.Log.Error("GoogleLoginVM.OnUserCodeGranted", err, sAction);
                bOk = false;
            }
            Globals.Log.TimingEnd2("GoogleLoginVM.OnUserCodeGranted", sAction);


            if (bOk)
            {
                sAction = "auth.QueryDisplayInfoFromCardDAV";
                Globals.Log.TimingStart();
                if (bOk)
                {
                    try
                    {
                        // A failure of this follow-up query is only logged, so bOk stays true.
                        m_auth.QueryDisplayInfoFromCardDAV(null);
                    }
                    catch (Exception err)
                    {
                        Globals.Log.Error("GoogleLoginVM.OnUserCodeGranted", err, sAction);
                        // not treated as an error
                    }
                }
                Globals.Log.TimingEnd2("GoogleLoginVM.OnUserCodeGranted", sAction);
            }


            SetState(EProgressState.Done, false);

            // CloseDialog sets the window's DialogResult, which closes it. OnClosing then sees the
            // Done state and releases the listener.
            CloseDialog(bOk);
        }


        /// <summary>
        /// Applies the icon, info text and cancel button for a new state; without bForce, an
        /// unchanged state changes nothing. ListenCanceling only disables the button, and Done
        /// leaves the display as it is.
        /// </summary>
        private void SetState(EProgressState eState, bool bForce = false)
        {
            if ((m_eState != eState) || bForce)
            {
                m_eState = eState;
                switch (m_eState)
                {
                    case EProgressState.ErrorShellExec:
                        eIcon = EIcon.Error;
                        lblInfo_Text = TEXT_LBL__PROCESS_ERROR;
                        btnCancel_Text = TEXT_BTN_CLOSE;
                        btnCancel_IsEnabled = true;
                        break;

                    case EProgressState.ErrorLocalHost:
                        eIcon = EIcon.Error;
                        lblInfo_Text = TEXT_LBL__LOCAL_HOST_ERROR;
                        btnCancel_Text = TEXT_BTN_CLOSE;
                        btnCancel_IsEnabled = true;
                        break;

                    case EProgressState.Listen:
                        eIcon = EIcon.Info;
                        lblInfo_Text = TEXT_LBL__LISTEN;
                        btnCancel_Text = TEXT_BTN_CANCEL;
                        btnCancel_IsEnabled = true;
                        break;
                    case EProgressState.ListenCanceling:
                        btnCancel_IsEnabled = false;
                        break;

                    case EProgressState.Done:
                        break;

                    default:
                        Globals.Log.Assert(false, "GoogleLoginVM.SetState", "m_eState");
                        break;
                }
            }
        }

        /// <summary>
        /// Only asks for a false dialog result; OnClosing decides whether the close proceeds or
        /// waits for the listener abort.
        /// </summary>
        private void Cancel(object o)
        {
            CloseDialog(false);
        }

        /// <summary>
        /// Close handshake: in Listen with a request still awaited, the listener is aborted, the
        /// close is cancelled and the state becomes ListenCanceling. The abort completes the
        /// pending callback, which sees ListenCanceling and posts OnUserCodeCanceled to close the
        /// dialog for real. Further close attempts during ListenCanceling stay cancelled. If Abort
        /// throws, the close proceeds; in states other than Listen and ListenCanceling, the close
        /// also proceeds and Done releases the listener.
        /// </summary>
        public void OnClosing(ref bool bCancelClose)
        {
            if (m_eState == EProgressState.ListenCanceling)
            {
                bCancelClose = true;
            }
            else if (m_eState == EProgressState.Listen)
            {
                try
                {
                    if ((m_httpListenerResult != null) && !m_httpListenerResult.IsCompleted)
                    {
                        m_httpListener.Abort();
                        bCancelClose = true;
                        m_eState = EProgressState.ListenCanceling;
                    }
                }
                catch (Exception err)
                {
                    Globals.Log.Error("GoogleLoginVM.OnClosing", err, "httpListener.Abort");
                    bCancelClose = false;
                    m_eState = EProgressState.Done;
                    Done();
                }
            }
            else
            {
                Done();
            }
        }


        private string GetResponseHtml(bool bSuccess)
        {
            // Fills %TITLE% and %BODY% in a fixed page template with localized texts, and the
            // support text is appended to either body.
            string result =
@"<!doctype html>
<html>
<head>
    <meta http-equiv='X-UA-Compatible' content='IE=edge'>
    <meta http-equiv='cache-control' content='max-age=0' />
    <meta http-equiv='cache-control' content='no-cache' />
    <meta http-equiv='expires' content='0' />
    <meta http-equiv='expires' content='Tue, 01 Jan 1980 1:00:00 GMT' />
    <meta http-equiv='pragma' content='no-cache' />
    <title>%TITLE%</title>
    <link href='http://fonts.googleapis.com/css?family=Roboto:400,500' rel='stylesheet' type='text/css'>
    <style>
		body {
			font-family: 'Roboto', sans-serif;
			box-sizing: border-box;
			font-size: 11pt;
			font-weight: lighter;
			line-height: 1.5;
			-webkit-user-select: none;
			-moz-user-select: none;
			-ms-user-select: none;
			user-select: none;
			margin: 0;
			padding: 0;
			cursor: default;
			color: #666;
		}
		.container {
			margin: 80px auto 0;
			max-width: 550px;
		}
		img {
			margin: 0;
		}
		p {
			margin: 28px 0;
			font-size: 19px;
			font-weight: 400;
		}
		p.first {
			margin-top: 0;
		}
		a {
		    background-color: #41b1e1;
		    color: white;
		    font-weight: 500;
		    font-size: 15px;
		    width: 120px;
		    border-radius: 3px;
		    box-shadow: 0 2pt 8pt rgba(0,0,0,0.2);
		    padding: 7px 20px;
		    margin: 10px 0;
		    text-transform: uppercase;
		    text-decoration: none;
		    display: block;
		    text-align: center;
		    transition: background-color 0.4s;
		    border: none;
		    outline: none;
		}
		a.bigger {
			width: 150px;
		}
		a:hover {
		    background-color: #3797BF;
		}
    </style>
</head>
<body>
    <div class='container'>
        <img src='http://www.cardtool.example/i/logo_sm.png' alt='vCardWizard'>
        %BODY%
    </div>
</body>
</html>"
            .Replace("%TITLE%", (bSuccess ? HTML_TITLE_SUCCESS : HTML_TITLE_FAILURE))
            .Replace("%BODY%", (bSuccess ? HTML_BODY_SUCCESS : HTML_BODY_FAILURE) + HTML_SUPPORT);
        return result;
        }

        private enum EIcon
        {
            Info = 0,
            Error
        }

        /// <summary>
        /// The negative values are error states, set only from the constructor.
        /// </summary>
        private enum EProgressState
        {
            ErrorLocalHost = -2,
            ErrorShellExec = -1,
            Listen = 1,
            ListenCanceling,
            Done
        }
    }
}
