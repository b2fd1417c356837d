/*
 * Runs the login dialog. It collects a user name, a password and an optional manual server
 * address, writes them into the Session's credentials, and then logs in either against that
 * address or by autodiscovery. The window creates the view model, passes itself in as the password
 * source, and supplies the Close and OkAction delegates. Property change notices keep the OK and
 * Cancel buttons, the progress label and the two error labels in step. One private progress state
 * controls the flow: Running during a login call, Cancelling when the window is closed during that
 * call, then Cancelled (close), Error (OnError picks a message) or Done (OkAction). The nested
 * CServerUrl turns typed text into an https address that ends in the default service path, and
 * shows it back without that path.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows;
using System.Net.Sockets;
using JaldaRel.Licensing.Wrapper;
using ZallaVo;
using Team.Net;
using MVVM.Commands;
using MVVM;
using System.Windows.Controls;

namespace vCardWizard
{
    /// <summary>
    /// The session's two login calls receive this object as their progress argument. Its explicit
    /// member reports whether a cancel has been requested.
    /// </summary>
    internal class ExchangeLoginVM : WindowVM, ICardEwsProgressBase
    {
        private const string MODULENAME = "ExchangeLoginVM";
        private const string LANG_SECTION = "ExchangeLoginWnd";
  
        /// <summary>
        /// The window sets this. The ProgressState setter calls it when the state becomes Done, so
        /// it must be assigned before OK starts a login.
        /// </summary>
        public Action OkAction;

        private string                    m_sUserName   = string.Empty;
        /// <summary>
        /// Holds the parsed server address. Its display form feeds the text box, and its full form
        /// goes into the credentials.
        /// </summary>
        private CServerUrl                m_oServerUrl  = new CServerUrl(); // 0.8.4.7
        private Session                   m_oSession;
        /// <summary>
        /// This is the window itself, which reads and writes its password box. This class keeps no
        /// copy of the password.
        /// </summary>
        private IPasswordSource           m_oPassword;
        private string                    m_sLoginError;
        private bool                      m_bRememberMe;
        private bool                      m_bUseServerUrl;
        private string                    m_sServerError;
        private EProgressState            m_eProgressState;
        /// <summary>
        /// Records which login path OK took, so that a successful autodiscovery can copy the
        /// address it found back into the server field.
        /// </summary>
        private EProgressFunc             m_eProgressFunc;

        public RelayCommand HelpCommand         { get; private set; }
        public RelayCommand OkCommand           { get; private set; }
        public RelayCommand CancelCommand       { get; private set; }
        public RelayCommand ForgotPasswordCommand { get; private set; }

        // Configuration and setup dialog Labels
        public string TEXT_TITLE                 { get { return GetTEXT("LID_TITLE"); } }
        public string TEXT_LBL_PROGRESS          { get { return GetTEXT("LID_LBL_PROGRESS"); } }
        public string TEXT_LBL_PROGRESS_ABORTING { get { return GetTEXT("LID_LBL_PROGRESS_ABORTING"); } }
        public string TEXT_LBL_TOP               { get { return GetTEXT("LID_LBL_TOP"); } }
        public string TEXT_TXT_USERNAME_TT       { get { return GetTEXT("LID_TXT_USERNAME_TT"); } }
        public string TEXT_TXT_PASSWORD_TT       { get { return GetTEXT("LID_TXT_PASSWORD_TT"); } }
        public string TEXT_CHK_REMEMBER_ME       { get { return GetTEXT("LID_CHK_REMEMBER_ME"); } }
        public string TEXT_LNK_FORGOT_PASSWORD   { get { return GetTEXT("LID_LNK_FORGOT_PASSWORD"); } }
        public string TEXT_CHK_SERVER_URL        { get { return GetTEXT("LID_CHK_SERVER_URL");}  }
        public string TEXT_TXT_SERVER_URL_TT     { get { return GetTEXT("LID_TXT_SERVER_URL_TT");} }
        private string TEXT_LBL_BAD_SERVER       { get { return GetTEXT("LID_LBL_BAD_SERVER"); } }

        public string TEXT_BTN_HELP              { get { return GetTEXT("LID_BTN_HELP"); } }
        public string TEXT_BTN_OK                { get { return GetTEXT("LID_BTN_OK"); } }
        public string TEXT_BTN_CANCEL            { get { return GetTEXT("LID_BTN_CANCEL"); } }

        public string TEXT_ERR_UNAUTHORIZED      { get { return GetTEXT("LID_ERR_UNAUTHORIZED"); } }
        public string TEXT_ERR_AUTODISCOVER      { get { return GetTEXT("LID_ERR_AUTODISCOVER"); } }
        public string TEXT_ERR_NO_INTERNET       { get { return GetTEXT("LID_ERR_NO_INTERNET"); } }
        public string TEXT_ERR_BAD_SERVER_URL    { get { return GetTEXT("LID_ERR_BAD_SERVER_URL"); } }

        /// <summary>
        /// Password caption text, loaded once in the constructor from LID_PASSWORD.
        /// </summary>
        public string PasswordText               { get; set; }

        /// <summary>
        /// Looks up a localized string by its id in this dialog's language section. The text
        /// properties call it on every read instead of caching the result.
        /// </summary>
        private static string GetTEXT(string sLID)
        {
            return Globals.Lang.GetFormText(LANG_SECTION, sLID);
        }

        public string UserName
        {
            get
            {
                return this.m_sUserName;
            }
            set
            {
                this.m_sUserName = value;
                // Any edit re-evaluates IsOkEnabled and clears both error messages left from the
                // last attempt.
                OnPropertyChanged("UserName");
                OnPropertyChanged("IsOkEnabled");
                ClearError();
            }
        }

        /// <summary>
        /// The window calls this on every password box change, because the password is not data
        /// bound. It re-evaluates the OK button and clears old errors.
        /// </summary>
        public void OnPasswordChanged()
        {
            OnPropertyChanged("IsOkEnabled");
            ClearError();
        }

        /// <summary>
        /// Result of the latest login attempt. OnError reads it to choose a message, and each OK
        /// run replaces it in both login paths.
        /// </summary>
        private Session.LoginResult LoginResult { get; set; }

        /// <summary>
        /// Both setters raise change notices, so the error labels hide at once.
        /// </summary>
        private void ClearError()
        {
            LoginErrorText = null;
            ServerErrorText = null;
        }

        public bool LoginErrorVisible
        {
            get
            {
                return !string.IsNullOrEmpty(this.m_sLoginError);
            }
        }

        public string LoginErrorText
        {
            get { return this.m_sLoginError; }
            set
            {
                // Raises its notices even when the value is unchanged, unlike ServerErrorText.
                this.m_sLoginError = value;
                OnPropertyChanged("LoginErrorText");
                OnPropertyChanged("LoginErrorVisible");
            }
        }

        public bool IsRememberMe
        {
            get { return this.m_bRememberMe; } set { this.m_bRememberMe = value; OnPropertyChanged("IsRememberMe"); }
        }

        public bool UseServerUrl
        {
            get
            {
                return this.m_bUseServerUrl;
            }
            set
            {
                this.m_bUseServerUrl = value;
                // Switching between a manual address and autodiscovery changes what OK requires,
                // so IsOkEnabled is raised again and old errors are cleared.
                OnPropertyChanged("UseServerUrl");
                OnPropertyChanged("IsOkEnabled");
                ClearError();
            }
        }

        /// <summary>
        /// Property for setting the url.
        /// </summary>
        public string ServerUrl
        {
            // Shows host, path without the default service path, and query, or an empty string
            // when nothing was entered.
            get { return this.m_oServerUrl.DisplayValue; }
            set { SetServerUrl(value, true);  }
        }

        // URL without removed server specific path
        public string ServerUrlTT
        {
            // The full address including the default service path, or null when the input did not
            // parse.
            get { return this.m_oServerUrl.ValueAsString; }
        }

        /// <summary>
        /// Sets and notifies the server url.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="bUpdateCtl">Update the url control from code?</param>
        internal void SetServerUrl(string value, bool bUpdateCtl = true)
        {
            // Parsing happens in this setter. Unparsable text is kept as typed and leaves the
            // parsed address null.
            this.m_oServerUrl.DisplayValue = value;

            // The window passes false while the user types, so ServerUrl is not raised and the
            // text box keeps the typed text instead of the normalized form.
            if (bUpdateCtl)
                OnPropertyChanged("ServerUrl");

            ClearError();

            // ClearError has just emptied both labels. The server error returns only for non-empty
            // text that failed to parse, so an empty field shows no error.
            ServerErrorText = (this.m_oServerUrl.IsValid || string.IsNullOrEmpty(m_oServerUrl.DisplayValue)) ? null : TEXT_LBL_BAD_SERVER; // 0.8.4.7

            OnPropertyChanged("ServerUrlTT");
            OnPropertyChanged("IsOkEnabled");
        }


        public bool ServerErrorVisible
        {
            get
            {
                return !string.IsNullOrEmpty(this.m_sServerError);
            }
        }

        public string ServerErrorText
        {
            get { return this.m_sServerError; }
            set
            {
                // Notifies only when the value actually changes.
                if (this.m_sServerError != value)
                {
                    this.m_sServerError = value;
                    OnPropertyChanged("ServerErrorText");
                    OnPropertyChanged("ServerErrorVisible");
                }
            }
        }

        /// <summary>
        /// Cancelling counts as running, so the progress indicator stays visible while a cancel is
        /// pending.
        /// </summary>
        public bool IsRunning { get { return ProgressState == EProgressState.Running || ProgressState == EProgressState.Cancelling; } }
        public string ProgressText { get { return GetProgressText(); } }

        /// <summary>
        /// OK is allowed only when idle or after an error, with a non-empty user name and password,
        /// and in manual mode with a parsable address. For example, manual mode with unparsable
        /// text in the field gives false even when both credentials are filled.
        /// </summary>
        public bool IsOkEnabled { get {
            return (this.ProgressState == EProgressState.None || this.ProgressState == EProgressState.Error) &&
                  !(string.IsNullOrEmpty(this.m_sUserName) || this.m_oPassword == null || string.IsNullOrEmpty(this.m_oPassword.Password)) &&
                  (!this.UseServerUrl || (this.m_oServerUrl.IsValid));
        }}

        /// <summary>
        /// Cancel stays available while Running, because closing then requests a cancel. It is not
        /// available while Cancelling, so a second request cannot be made.
        /// </summary>
        public bool IsCancelEnabled { get {
            return this.ProgressState == EProgressState.None || this.ProgressState == EProgressState.Error || this.ProgressState == EProgressState.Running;
        }}

        #region Create
        /// <summary>
        /// Copies the stored credentials into the fields directly instead of through the setters,
        /// so no notices are raised and no errors are cleared during construction. Manual mode is
        /// on when the credentials hold a ManualUrl, while the shown address comes from the
        /// credentials' Url.
        /// </summary>
        internal ExchangeLoginVM(Session oSession, IPasswordSource oPasswordSource)
        {
            this.m_oSession     = oSession;
            this.m_oPassword    = oPasswordSource;
            this.m_sUserName    = this.m_oSession.Credentials.Username;
            // Pushes the stored password into the window's password box.
            this.m_oPassword.Password = this.m_oSession.Credentials.Password;
            this.m_bRememberMe  = this.m_oSession.Credentials.IsRememberCredentials;
            this.m_oServerUrl.ValueAsString = this.m_oSession.Credentials.Url;
            this.m_bUseServerUrl = !string.IsNullOrEmpty(this.m_oSession.Credentials.ManualUrl);

            HelpCommand = new RelayCommand(Help);
            OkCommand = new RelayCommand(OK);
            CancelCommand = new RelayCommand(Cancel);
            ForgotPasswordCommand = new RelayCommand(ForgotPassword); // 0.8.4.7

            this.PasswordText = GetTEXT("LID_PASSWORD");
        }
        #endregion // Create

        #region Helper
        private EProgressState ProgressState
        {
            get
            {
                return this.m_eProgressState;
            }
            set
            {
                // Setting the same state again does nothing.
                if (this.m_eProgressState == value)
                    return;

                this.m_eProgressState = value;
                switch (this.m_eProgressState)
                {
                    case EProgressState.None:       break;
                    case EProgressState.Error:      break;
                    case EProgressState.Running:    break;
                    case EProgressState.Cancelling: break;
                    // Cancelled and Done leave the dialog, so they return before the notices
                    // below. Close and OkAction are the window's delegates.
                    case EProgressState.Cancelled:
                        Close();
                        return;
                    case EProgressState.Done:
                        OkAction();
                        return;
                    default:
                        Globals.Log.Assert(false, "ExchangeLoginVM.ProgressState.Set", "ProgressState");
                        break;
                }
                // Refreshes every property that depends on the state.
                OnPropertyChanged("ProgressText");
                OnPropertyChanged("IsRunning");
                OnPropertyChanged("IsOkEnabled");
                OnPropertyChanged("IsCancelEnabled");

                // Only the Error state picks and shows a message, using the LoginResult left by
                // OK.
                if(this.m_eProgressState == EProgressState.Error)
                {
                    OnError();
                }
            }
        }

        /// <summary>
        /// Maps the state to the progress label text. Only Running and Cancelling have text.
        /// </summary>
        string GetProgressText() // 0.8.4.7
        {
            switch (ProgressState)
            {
                case EProgressState.None:       return string.Empty;
                case EProgressState.Error:      return string.Empty;
                case EProgressState.Running:    return TEXT_LBL_PROGRESS;
                case EProgressState.Cancelling: return TEXT_LBL_PROGRESS_ABORTING;
                case EProgressState.Cancelled:  return string.Empty;
                case EProgressState.Done:       return string.Empty;
                default:
                    Globals.Log.Assert(false, "ExchangeLoginVM.GetProgressText", "141");
                    return string.Empty;
            }
        }
        #endregion

        #region RelayCommand-Handler
        /// <summary>
        /// Opens the context help page for this dialog.
        /// </summary>
        private void Help(object o)
        {
            ((CLib4Team)Globals.Lib4Team).ShowContextHelp("ExchangeLogin.htm");
        }

        private void ForgotPassword(object o)
        {
            // The command parameter becomes the owner when it is a Window. Otherwise the dialog
            // opens without an owner.
            new ExchangeLoginWndFP() { Owner = o as Window }.ShowDialog();
        }

        private void Cancel(object o)
        {
            // This goes through the window's Closing event, so OnClosing can turn a close during a
            // login into a cancel request.
            Close();
        }
        #endregion // RelayCommand-Handler

        #region Events
        /// <summary>
        /// Called from the window's Closing handler. A close while Running switches to Cancelling
        /// and vetoes the close. When the login call returns, OK sees Cancelling and sets
        /// Cancelled, whose setter closes the window; that close is then let through.
        /// </summary>
        public void OnClosing(ref bool bCancelClose)
        {
            switch (ProgressState)
            {
                case EProgressState.Running:
                    ProgressState = EProgressState.Cancelling;
                    bCancelClose = true; // The cancel operation will close the dialog
                    break;
                case EProgressState.Cancelling:
                    bCancelClose = true;
                    break;
                case EProgressState.None: break;
                case EProgressState.Error: break;
                case EProgressState.Cancelled: break;
                case EProgressState.Done: break;
                default:
                    Globals.Log.Assert(false, "ExchangeLoginVM.OnClosing", "ProgressState");
                    break;
            }
        }

        bool ICardEwsProgressBase.IsCardEwsCancelled()
        {
            // True only from a close request during a login until OK handles the result.
            return this.m_eProgressState == EProgressState.Cancelling;
        }

        /// <summary>
        /// Handles the OK command. It checks the same conditions as IsOkEnabled, fills the session
        /// credentials, runs one of the two login paths and turns the outcome into the next
        /// progress state. Any exception is logged and treated as a failed login.
        /// </summary>
        private void OK(object o)
        {
            try
            {
                // An OK while a login is still active is logged and ignored.
                if (ProgressState != EProgressState.None && ProgressState != EProgressState.Error)
                {
                    Globals.Log.Assert(false, "ExchangeLoginVM.OK", "0");
                    return;
                }
                if (string.IsNullOrEmpty(this.m_sUserName) || string.IsNullOrEmpty(this.m_oPassword.Password))
                    return;

                if (this.m_bUseServerUrl && !this.m_oServerUrl.IsValid)
                    return;

                // Set before the login call so the buttons and progress label change and a close
                // can become a cancel request.
                ProgressState = EProgressState.Running;
                // Fill session
                if (this.m_bUseServerUrl)
                {
                    this.m_oSession.Credentials.Domain      = null;
                    this.m_oSession.Credentials.Username    = this.m_sUserName;
                    this.m_oSession.Credentials.Password    = this.m_oPassword.Password;
                    this.m_oSession.Credentials.ManualUrl   = this.m_oServerUrl.ValueAsString;
                    this.m_oSession.Credentials.IsRememberCredentials = this.m_bRememberMe;
                    // In manual mode, the full parsed address, including the default service path,
                    // is stored as ManualUrl, and the credentials are checked against it.
                    m_eProgressFunc = EProgressFunc.CheckCredentials;
                    LoginResult = this.m_oSession.Login(this);
                }
                else
                {
                    this.m_oSession.Credentials.Domain      = null;
                    this.m_oSession.Credentials.Username    = this.m_sUserName;
                    this.m_oSession.Credentials.Password    = this.m_oPassword.Password;
                    this.m_oSession.Credentials.ManualUrl   = null;
                    this.m_oSession.Credentials.IsRememberCredentials = this.m_bRememberMe;
                    // Autodiscovery clears ManualUrl. Without internet no request is made; instead
                    // a failed result with NameResolutionFailure is built, so OnError can pick the
                    // no-internet message.
                    m_eProgressFunc = EProgressFunc.AutoDiscover;
                    if (CheckInternet.IsAvailable())
                    {
                        LoginResult = m_oSession.LoginWithAutodiscover(m_sUserName, this);
                    }
                    else
                    {
                        LoginResult = new Session.LoginResult();
                        LoginResult.OK = false;
                        LoginResult.peStatus = WebExceptionStatus.NameResolutionFailure;
                    }
                }

                // A pending cancel takes precedence over the result, whatever it was.
                if (this.m_eProgressState == EProgressState.Cancelling)
                {
                    ProgressState = EProgressState.Cancelled;
                }
                else if (LoginResult == null || !LoginResult.OK)
                {
                    // A null result counts as a failure.
                    ProgressState = EProgressState.Error;
                }
                else
                {
                    // Copy back updated server url
                    if (this.m_eProgressFunc == EProgressFunc.AutoDiscover)
                    {
                        // Assigning through ServerUrl turns the address found by autodiscovery
                        // into its display form.
                        ServerUrl = this.m_oSession.Credentials.Url;
                    }
                    ProgressState = EProgressState.Done;
                }
            }
            catch (Exception ex)
            {
                Globals.Log.Error("ExchangeLoginVM.OK", ex);
                ProgressState = EProgressState.Error;
            }
        }

        /// <summary>
        /// Chooses one message from LoginResult and shows it either under the server field or as
        /// the general login error. The default depends on the mode: the autodiscovery message or
        /// the bad address message. A result with neither a status nor an HTTP code changes to the
        /// no-internet message only when the connection check fails.
        /// </summary>
        void OnError()
        {
            bool bAutodiscover = !this.m_bUseServerUrl;

            string errorText = bAutodiscover ? TEXT_ERR_AUTODISCOVER : TEXT_ERR_BAD_SERVER_URL;

            if (LoginResult == null || !LoginResult.OK)
            {
                if (LoginResult == null || (!LoginResult.peResponseCode.HasValue && !LoginResult.peStatus.HasValue))
                {
                    if (!CheckInternet.IsAvailable())
                        errorText = TEXT_ERR_NO_INTERNET;
                }
                else
                {
                    if (!LoginResult.peResponseCode.HasValue)
                    {
                        // Without an HTTP code, only name resolution and connect failures change
                        // the message, to no internet or bad address depending on a fresh
                        // connection check. Other statuses keep the default.
                        switch (LoginResult.peStatus.Value)
                        {
                            case WebExceptionStatus.NameResolutionFailure:
                            case WebExceptionStatus.ConnectFailure:
                                if (!CheckInternet.IsAvailable())
                                    errorText = TEXT_ERR_NO_INTERNET;
                                else
                                    errorText = TEXT_ERR_BAD_SERVER_URL;
                                break;
                        }
                    }
                    else
                    {
                        // HTTP 404 means a wrong address, while 401 and 403 mean wrong
                        // credentials. Other codes keep the default.
                        switch (LoginResult.peResponseCode.Value)
                        {
                            case System.Net.HttpStatusCode.NotFound:
                                errorText = TEXT_ERR_BAD_SERVER_URL;
                                break;
                            case System.Net.HttpStatusCode.Unauthorized:
                            case System.Net.HttpStatusCode.Forbidden:
                                errorText = TEXT_ERR_UNAUTHORIZED;
                                break;
                        }
                    }
                }
            }

            // Compares against the localized text, so only that exact message counts as an address
            // error.
            bool isUrlError = (errorText == TEXT_ERR_BAD_SERVER_URL);

            // If no server url is set and autodiscovery fails, jump to setting the url and show manual input
            if(bAutodiscover)
            {
                if (errorText == TEXT_ERR_AUTODISCOVER)
                {
                    // These setters call ClearError, which is why both texts are set only at the
                    // end.
                    ServerUrl           = null; // 0.8.4.7
                    UseServerUrl        = true;
                    isUrlError          = true;
                }
                else
                {
                    // An address error during autodiscovery also opens the manual address input.
                    if (isUrlError && !UseServerUrl)
                    {
                        UseServerUrl    = true;
                    }
                }
            }

            // Each message goes to exactly one label, and the other label is cleared.
            LoginErrorText  = isUrlError ? null : errorText;
            ServerErrorText = isUrlError ? errorText : null;
        }
        #endregion // Events

        #region Nested Types
        /// <summary>
        /// Which login path OK last started.
        /// </summary>
        private enum EProgressFunc { None, AutoDiscover, CheckCredentials }
        /// <summary>
        /// Cancelled and Done end the dialog through the ProgressState setter.
        /// </summary>
        private enum EProgressState { None, Error, Running, Cancelling, Cancelled, Done }

        #region CUrl
        /// <summary>
        /// Keeps a parsed https address together with the text shown for it. ValueAsString takes a
        /// full address as stored in the credentials, while DisplayValue takes typed text and adds
        /// the default service path.
        /// </summary>
        private class CServerUrl
        {
            /// <summary>
            /// Valid only means the last input parsed; the host itself is not checked.
            /// </summary>
            public bool IsValid        { get { return Value != null; } }

            public Uri Value
            {
                get { return m_value; }
                set { m_value = value; UpdateDisplayValue(); }
            }

            public string ValueAsString
            {
                get { return m_value == null ? null : m_value.ToString(); }
                // Parsed as given, without adding the default service path.
                set { m_value = CreateHttpUri(value, true); UpdateDisplayValue(); }
            }

            public string DisplayValue
            {
                // Never returns null.
                get { return this.m_displayValue ?? ""; }
                set { SetDisplayValue(value); }
            }

            Uri m_value;
            string m_displayValue;

            /// <summary>
            /// Example: a bare host name becomes an https address with the path /EWS/Exchange.asmx
            /// and is shown again as just the host. A path such as /owa becomes
            /// /owa/EWS/Exchange.asmx.
            /// </summary>
            void SetDisplayValue(string displayValue)
            {
                Uri u = CreateHttpUri(displayValue, true);
                
                // Unparsable input keeps the raw text for display, so the typing is not lost, and
                // marks the address invalid.
                if (u == null)
                {
                    m_value = null;
                    m_displayValue = displayValue;
                    return;
                }

                UriBuilder ub = new UriBuilder(u);

                if (String.IsNullOrEmpty(ub.Path) || ub.Path == "/" || ub.Path == "\\")
                {
                    ub.Path = DEFAULT_POSTFIX;
                }
                else if (!ub.Path.EndsWith(DEFAULT_POSTFIX, StringComparison.OrdinalIgnoreCase))
                {
                    // Finds the last '/', '.' or '\'. When that character is a '.', the last
                    // segment looks like a file name and the path is kept. For example,
                    // /svc/x.asmx stays, while /owa gets the postfix.
                    int index = ub.Path.LastIndexOfAny("/.\\".ToArray());
                    if (index == -1 || ub.Path[index] != '.')
                        ub.Path = ub.Path + DEFAULT_POSTFIX;
                    // else: Last character is a '.'(?) --> assume it is a full url with path --> do not change anything
                }

                m_value = ub.Uri;
                UpdateDisplayValue();
            }
            
            /// <summary>
            /// Rebuilds the shown text from the parsed address: authority, path without a trailing
            /// default service path, and query, leaving out the scheme.
            /// </summary>
            void UpdateDisplayValue()
            {
                if (m_value == null) m_displayValue = null;
                else
                {
                    string path = m_value.LocalPath;

                    // Remove default Exchange_WS URL extension
                    if (path.EndsWith(DEFAULT_POSTFIX, StringComparison.Ordinal))
                        path = path.Substring(0, path.Length - DEFAULT_POSTFIX.Length);

                    m_displayValue = m_value.Authority + path + m_value.Query;
                }
            }
                
            const string DEFAULT_PREFIX  = "https://";
            const string DEFAULT_POSTFIX = "/EWS/Exchange.asmx";
            const bool MATCHCASE_DEFAULT_POSTFIX = true;

            /// <summary>
            /// Turns free text into an https Uri, or returns null. Text with no scheme or with http
            /// gets https, since both callers pass true for bForceHttps. Any other scheme is
            /// refused.
            /// </summary>
            static Uri CreateHttpUri(string url, bool bForceHttps = true)
            {
                string protocol, materialPath;
                string s           = url == null ? "" : url.Trim();
                int protocolIndex  = -1;

                protocol        = "";
                materialPath    = "";

                if (s.Length == 0) return null;

                // Splits at the first "://" into the scheme and the rest.
                protocolIndex = s.IndexOf("://");
                if (protocolIndex < 0)
                    materialPath = s;
                else
                {
                    protocol     = s.Substring(0, protocolIndex);
                    materialPath = s.Substring(protocolIndex + ("://").Length);
                }

                // check for the obvious errors:  a colon or leading slashes
                if (string.IsNullOrEmpty(materialPath) || materialPath.StartsWith(":") || materialPath.StartsWith("/"))
                    return null;

                if (string.IsNullOrEmpty(protocol) || bForceHttps == true  && string.Compare(protocol, "http" , true) == 0)
                    s = DEFAULT_PREFIX + materialPath;
                else if (string.Compare(protocol, "https", true) != 0) // no http or no https, this url can't be used
                    return null;

                // Replace backslashes with slashes
                if (s.IndexOf('\\') != -1)
                {
                    // Backslashes are replaced only before the '?', so the query keeps its own
                    // characters.
                    int questionmarkpos = s.IndexOf('?');
                    // No argument list to preserve?
                    if (questionmarkpos == -1)
                        s = s.Replace('\\', '/');
                    else if (questionmarkpos > 0)
                        s = s.Substring(0, questionmarkpos).Replace('\\', '/') + s.Substring(questionmarkpos);
                }
                    
                try
                {
                    // Text that is not a valid address makes the constructor throw, and the catch
                    // turns that into null.
                    Uri o = new Uri(s);

                    // only accept valid urls otherwise ResolveEws will be very embarassed!
                    string path = o.LocalPath;
                    // Repeated slashes in the path are collapsed. For example, /a//b becomes /a/b.
                    if(!string.IsNullOrEmpty(path) && path.IndexOf("//") != -1)
                    {
                        do  path = path.Replace("//", "/");
                        while(path.IndexOf("//") != -1);

                        o = new UriBuilder(o) { Path = path }.Uri;
                    }
                    return o;
                }
                catch { return null;}
            }
        }
        #endregion
        #endregion
    }
}
