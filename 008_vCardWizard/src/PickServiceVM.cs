/*
 * Lets the user pick an address-book service, log in to it and record it for a wizard page. Each
 * service command builds a view model through the factory and runs its login with flags derived
 * from the constructor's option bits. On success it adds the model to Services unless an equal
 * entry is already listed, then calls OkAction. Other commands open a questionnaire page, show a
 * help topic, or register a service request. For two service keys on the source page, a request
 * may show a hint window and set PostAction before closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using vCardWizard.Factories;
using vCardWizard.ServicesVM;
using vCardWizard.Services;

using MVVM;
using MVVM.Commands;

namespace vCardWizard
{
    internal class PickServiceVM : WindowVM
    {
        private const string MODULENAME = "PickServiceVM";

        private const string LANG_SECTION = "PickServiceWnd";

        /// <summary>
        /// Called after each successful new login and by the OK command; the owner must assign it
        /// before those commands run, because every call site invokes it directly.
        /// </summary>
        public Action OkAction;

        public RelayCommand ICloudCommand { get; private set; }

        public RelayCommand GoogleCommand { get; private set; }

        public RelayCommand ExchangeCommand { get; private set; }

        public RelayCommand Microsoft365Command { get; private set; }

        public RelayCommand OtherServiceCommand { get; private set; }

        public RelayCommand RequestServiceCommand { get; private set; }

        public RelayCommand HelpCommand { get; private set; }

        public RelayCommand OkCommand { get; private set; }

        public RelayCommand CancelCommand { get; private set; }

        /// <summary>
        /// Always Collapsed, so anything bound to it stays hidden whatever the state.
        /// </summary>
        public Visibility CsvServiceVisibility => Visibility.Collapsed;

        public string TEXT_TITLE => GetTEXT("LID_TITLE");

        public string TEXT_LBL_TOP => GetTEXT("LID_LBL_TOP");

        public string TEXT_BTN_CLOUD => GetTEXT("LID_BTN_CLOUD");

        public string TEXT_BTN_GOOGLE => GetTEXT("LID_BTN_GOOGLE");

        public string TEXT_BTN_EXCHANGE => GetTEXT("LID_BTN_EXCHANGE");

        public string TEXT_BTN_MICROSOFT365 => GetTEXT("LID_BTN_MICROSOFT365");

        public string TEXT_BTN_OTHER => GetTEXT("LID_BTN_OTHER");

        public string TEXT_BTN_HELP => GetTEXT("LID_BTN_HELP");

        public string TEXT_BTN_CANCEL => GetTEXT("LID_BTN_CANCEL");

        public string TEXT_REQUEST_YAHOO => GetTEXT("LID_REQUEST_YAHOO");

        public string TEXT_REQUEST_HOTMAIL => GetTEXT("LID_REQUEST_HOTMAIL");

        public string TEXT_REQUEST_FACEBOOK => GetTEXT("LID_REQUEST_FACEBOOK");

        public string TEXT_REQUEST_LINKED_IN => GetTEXT("LID_REQUEST_LINKED_IN");

        public string TEXT_REQUEST_TWITTER => GetTEXT("LID_REQUEST_TWITTER");

        public string TEXT_REQUEST_SALESFORCE_COM => GetTEXT("LID_REQUEST_SALESFORCE_COM");

        public string TEXT_REQUEST_MICROSOFT_DYNAMICS_CRM => GetTEXT("LID_REQUEST_MICROSOFT_DYNAMICS_CRM");

        public string TEXT_REQUEST_CSV => GetTEXT("LID_REQUEST_CSV");

        public string TEXT_REQUEST_EXCEL => GetTEXT("LID_REQUEST_EXCEL");

        public string TEXT_REQUEST_BASE => GetTEXT("LID_REQUEST_BASE");

        public string TEXT_REQUEST_ZOHO => GetTEXT("LID_REQUEST_ZOHO");

        public string TEXT_REQUEST_SUGAR_CRM => GetTEXT("LID_REQUEST_SUGAR_CRM");

        public string TEXT_REQUEST_AT_T_ADDRESS_BOOK => GetTEXT("LID_REQUEST_AT_T_ADDRESS_BOOK");

        public string TEXT_REQUEST_SURVEYMONKEY_COM => GetTEXT("LID_REQUEST_SURVEYMONKEY_COM");

        /// <summary>
        /// Every TEXT_ property calls this on each get, so the strings are fetched from the section
        /// again at every binding read.
        /// </summary>
        private string GetTEXT(string sLID)
        {
            return Globals.Lang.GetFormText(LANG_SECTION, sLID);
        }

        /// <summary>
        /// Starts empty; a service command adds at most one entry per call, and only after its
        /// login succeeded and no duplicate was found.
        /// </summary>
        public List<WizardServiceVM> Services { get; private set; }

        /// <summary>
        /// Stays None unless the user confirms one of the two hint windows in RequestService.
        /// </summary>
        public EPickServicePostAction PostAction { get; private set; }

        /// <summary>
        /// An empty list returns false; otherwise IsDuplicateOf is called with true against each
        /// existing entry until one matches.
        /// </summary>
        private bool ServicesHas(WizardServiceVM newService)
        {
            return Services.Any((WizardServiceVM service) => {
                return newService.IsDuplicateOf(service, true);
            });
        }

        private readonly WizardServiceVMFactory factory;

        /// <summary>
        /// The Flags_ properties test single bits with mask-and-compare, so a value carrying both
        /// bits makes both of them true.
        /// </summary>
        private readonly EPickServiceFlags Flags;

        private readonly EWizardPage From;

        private bool Flags_None
        {
            get { return Flags == EPickServiceFlags.None; }
        }

        private bool Flags_NoGoogleLoginIfItSaved
        {
            get { return (Flags & EPickServiceFlags.NoGoogleLoginIfItSaved) == EPickServiceFlags.NoGoogleLoginIfItSaved; }
        }

        private bool Flags_ShowExchangeBasicLoginEmpty
        {
            get { return (Flags & EPickServiceFlags.ShowExchangeBasicLoginEmpty) == EPickServiceFlags.ShowExchangeBasicLoginEmpty; }
        }

        /// <summary>
        /// eFrom only matters in RequestService, where the hint windows can appear only when it is
        /// the source page.
        /// </summary>
        internal PickServiceVM(EPickServiceFlags eFlags, EWizardPage eFrom)
        {
            Flags = eFlags;

            From = eFrom;

            Services = new List<WizardServiceVM>();

            factory = new WizardServiceVMFactory();

            ICloudCommand = new RelayCommand(ICloud);

            GoogleCommand = new RelayCommand(Google);

            ExchangeCommand = new RelayCommand(Exchange);

            Microsoft365Command = new RelayCommand(Microsoft365);

            OtherServiceCommand = new RelayCommand(OtherService);

            RequestServiceCommand = new RelayCommand(RequestService);

            HelpCommand = new RelayCommand(Help);

            OkCommand = new RelayCommand(Ok);

            CancelCommand = new RelayCommand(Cancel);

            PostAction = EPickServicePostAction.None;
        }

        private void Ok(object o)
        {
            OkAction();
        }

        private void Cancel(object o)
        {
            Close();
        }

        private void Help(object o)
        {
            Globals.Lib4Team.ShowContextHelp("");
        }

        /// <summary>
        /// The login always shows its UI. If the new entry duplicates one already listed, nothing
        /// is added and OkAction is not called.
        /// </summary>
        private void ICloud(object o)
        {
            WizardServiceVM wsvm_new = null;

            wsvm_new = factory.Construct(EWizardService.iCloud, null);

            if (wsvm_new.Service.Login(o, ELoginFlags.Show))
            {
                if (false == this.ServicesHas(wsvm_new))
                {
                    this.Services.Add(wsvm_new);

                    OkAction();
                }
            }
        }

        private void Google(object o)
        {
            WizardServiceVM wsvm_new = null;
            
            wsvm_new = factory.Construct(EWizardService.Google, null);

            // ImmediatelyAfterThat is always set. NoLoginIfItSaved joins it only when the matching
            // constructor bit is on. ELoginFlags.None contributes no bits.
            if (wsvm_new.Service.Login(o, ELoginFlags.None | (Flags_NoGoogleLoginIfItSaved ? ELoginFlags.NoLoginIfItSaved : ELoginFlags.None) |
                                                                        ELoginFlags.ImmediatelyAfterThat))
            {
                if (false == this.ServicesHas(wsvm_new))
                {
                    this.Services.Add(wsvm_new);

                    OkAction();
                }
            }
        }

        private void Exchange(object o)
        {
            WizardServiceVM wsvm_new = null;

            wsvm_new = factory.Construct(EWizardService.Exchange, null);

            // Without the ShowExchangeBasicLoginEmpty bit the flags are just ImmediatelyAfterThat;
            // with it, Show is added as well.
            if (wsvm_new.Service.Login(o, (Flags_ShowExchangeBasicLoginEmpty ? ELoginFlags.Show : ELoginFlags.None) |
                                                                        ELoginFlags.ImmediatelyAfterThat))
            {
                if (false == this.ServicesHas(wsvm_new))
                {
                    this.Services.Add(wsvm_new);

                    OkAction();
                }
            }
        }

        private void Microsoft365(object o)
        {
            WizardServiceVM wsvm_new = null;

            wsvm_new = factory.Construct(EWizardService.Microsoft365, null);

            // Same flow as the iCloud handler: the login always shows its UI, then a duplicate
            // check runs before adding.
            if (wsvm_new.Service.Login(o, ELoginFlags.Show))
            {
                if (false == this.ServicesHas(wsvm_new))
                {
                    this.Services.Add(wsvm_new);

                    OkAction();
                }
            }
        }

        private void OtherService(object o)
        {
            // Lowercased so that the comparison and the path segment below use one form.
            string sLangID = Globals.Lang.LangID.ToLower();

            string sLang;

            // For example, an ID of "DE" becomes "de/" in the path, while "en" or an empty ID
            // leaves the segment out.
            if (sLangID.Length > 0 && string.Compare(sLangID, "en", true) != 0)
            {
                sLang = $"{sLangID}/";
            }
            else
            {
                sLang = String.Empty;
            }

            // The user GUID from the options goes in as a query value, and the picker closes right
            // after the page is started.
            Globals.ShellExec($"http://contacts-tool.example/{sLang}customer_questionnaire.aspx?guid={Globals.Options.UserGUID}");

            Close();
        }

        private void RequestService(object param)
        {
            // The command parameter is expected to be a service key; a null or non-string
            // parameter yields null here. The request is registered before any of the checks
            // below.
            string sService = param as string;

            JaldaRelRequestsManager.RequestService(sService);

            if (!string.IsNullOrEmpty(sService))
            {
                // Key comparisons ignore case. Confirming the hint sets PostAction and closes;
                // declining returns without showing the message box.
                if (From == EWizardPage.Source && string.Compare(sService, "YAHOO", true) == 0)
                {
                    var wnd = new YahooSrcHintWnd { Owner = Globals.GetActiveWPF() };

                    // ShowDialog returns a nullable bool, so a null result counts as false.
                    var bResult = wnd.ShowDialog() == true ? true : false;

                    if (bResult)
                    {
                        PostAction = EPickServicePostAction.Yahoo;
                        Close();
                    }

                    return;
                }
                else
                {
                    // Same pattern for the second key: PostAction changes only when the hint is
                    // confirmed.
                    if (From == EWizardPage.Source && string.Compare(sService, "LINKED_IN", true) == 0)
                    {
                        var wnd = new LinkedInSrcHintWnd { Owner = Globals.GetActiveWPF() };

                        var bResult = wnd.ShowDialog() == true ? true : false;

                        if (bResult)
                        {
                            PostAction = EPickServicePostAction.LinkedIn;
                            Close();
                        }

                        return;
                    }
                }
            }

            // Reached for every other key, for any key when the page is not the source, and for a
            // null or empty key.
            MessageBox.Show(GetTEXT("LID_MSGBOX_SERVICE_NOT_SUPPORTED"), Globals.Lang.TEXT_APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
