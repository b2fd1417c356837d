/*
 * Backs the wizard's source page by building the list of source services (Outlook, VCF, XLS,
 * iCloud, Google, Microsoft 365 and CSV) through the service factory, subscribing to each one's
 * checked and login events, and sorting the list by usage. The startup mode decides which restored
 * cloud checks survive construction, whether everything starts unchecked, and which service is
 * checked on the first page entry. Next is enabled only while at least one service is checked, and
 * leaving forward is cancelled unless every checked service validates. Services added through the
 * pick dialog or a direct login replace a duplicate in its slot and are scrolled into view through
 * the EnsureVisibleListItem delegate.
 */
using MVVM.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using vCardWizard.ServicesVM;
using vCardWizard.Services;
using vCardWizard.Factories;

namespace vCardWizard
{
    class WizardPageSourceVM : WizardPageVM
    {
        private const string MODULENAME = "WizardPageSourceVM";
        private const string LANG_SECTION = "WizardPageSourceCtl";

        /// <summary>
        /// Signature of the view callback that scrolls the list item at the given index into view.
        /// </summary>
        public delegate void ActionEnsureVisibleListItem(int iElemet);
        /// <summary>
        /// The view is expected to assign this; while it is null, EnsureServiceVisible logs an
        /// assert and does not scroll.
        /// </summary>
        public ActionEnsureVisibleListItem EnsureVisibleListItem;

        public ObservableCollection<WizardServiceVM> SourceServices { get; private set; }
        /// <summary>
        /// Raised once after one duplicate is replaced on pick, and once per pass however many
        /// duplicates a login change removes.
        /// </summary>
        public event Action SourceServicesDuplicateRemoved;
        public RelayCommand PickServiceCommand { get; private set; }
        public RelayCommand PickGoogleCommand { get; private set; }
        public RelayCommand PickICloudCommand { get; private set; }
        public RelayCommand PickExchangeCommand { get; private set; }
        public RelayCommand PickMicrosoft365Command { get; private set; }
        public RelayCommand WhySkippedCommand { get; private set; }
        private EWizardStartupMode m_eMode;
        /// <summary>
        /// Extra size added to the page's default layout; cx widens the actions area and cy adds
        /// service rows.
        /// </summary>
        private CSize m_szResize /* null - not resized */;

        public override bool IsBackVisible { get { return false; } set { } }
        public override bool IsCancelVisible { get { return true; } set { } }
        public override bool IsMinimizeVisible { get { return false; } set { } }
        public override bool IsRecommendVisible { get { return true; } set { } }
        public override bool IsNextVisible { get { return true; } set { } }

        public override EWizardPage BackPage => EWizardPage.None;
        public override EWizardPage ThisPage => EWizardPage.Source;
        public override EWizardPage NextPage => EWizardPage.Dest;
        public double SrcActions_MaxWidth { get 
            { 
                // Example: cx = 100 gives 650; a negative cx shrinks the width, and cx = -600
                // gives -50, which is clamped to 0 below.
                double dWidth = 550d + (m_szResize == null ? 0 : m_szResize.cx);

                return dWidth > 0 ? dWidth : 0;
            } }
        public double ServicesHeight
        {
            get
            {
                // for each row add hardcoded height, 1 for margin 
                int iRows = 4 + (m_szResize == null ? 0 : (int)(m_szResize.cy / 80d));
                // GetRest is read on every get, so RefreshTrialControls re-raises this property
                // whenever the trial state may have changed.
                int iLimitedRows = Globals.Lib4Team.GetRest() == 0 ? 1 : 0; /* add more for red label */

                // Example: cy = 170 gives 170 / 80 = 2.125, truncated to 2, so 6 rows; with
                // GetRest() == 0 that makes 7 rows and 7 * 80 + 1 = 561.
                return (iRows + iLimitedRows) * 80 + 1;
            }
        }


        /// <summary>
        /// Static, unlike the other texts, so the title can be read without a page instance; all
        /// texts come from the LANG_SECTION section.
        /// </summary>
        static public string TEXT_TITLE => GetTEXT("LID_TITLE");

        public string TEXT_LBL_TOP => GetTEXT("LID_LBL_TOP");
        public string TEXT_BTN_ADD_SERVICE_TT => GetTEXT("LID_BTN_ADD_SERVICE_TT");
        public string TEXT_MNU_ADD_GOOGLE => GetTEXT("LID_MNU_ADD_GOOGLE");
        public string TEXT_MNU_ADD_ICLOUD => GetTEXT("LID_MNU_ADD_ICLOUD");
        public string TEXT_MNU_ADD_EXCHANGE => GetTEXT("LID_MNU_ADD_EXCHANGE");
        public string TEXT_MNU_ADD_MICROSOFT365 => GetTEXT("LID_MNU_ADD_MICROSOFT365");

        static private string GetTEXT(string sLID)
        {
            return Globals.Lang.GetFormText(LANG_SECTION, sLID);
        }

        /// <summary>
        /// Lets OnPageEnter auto-check a service only on the first entry, so later returns to the
        /// page keep the user's choices.
        /// </summary>
        bool m_bIsFirstVisible = true;
        //
        // Constructor

        internal WizardPageSourceVM(WizardVM wizard, EWizardStartupMode eMode, CSize szResize = null) : base(wizard)
        {
            // The cloud services are initialized with a login before their checked state is read,
            // and that restored check is cleared unless the startup mode imports from that same
            // service.
            WizardServiceVMFactory factoryWizardService = new WizardServiceVMFactory();

            m_szResize = szResize;
            m_eMode = eMode;
            PickServiceCommand = new RelayCommand(this.PickService);
            PickGoogleCommand = new RelayCommand(this.PickServiceGoogle);
            PickICloudCommand = new RelayCommand(this.PickServiceICloud);
            PickExchangeCommand = new RelayCommand(this.PickServiceExchange);
            PickMicrosoft365Command = new RelayCommand(this.PickServiceMicrosoft365);
            SourceServices = new ObservableCollection<WizardServiceVM>();

            WizardServiceVM serviceOutlook = factoryWizardService.Construct(EWizardService.Outlook, wizard.OutlookProfileName);

            serviceOutlook.SrcCheckedChanged += OnServiceCheckedChanged;
            serviceOutlook.LoginChanged += OnServiceLoginChanged;
            SourceServices.Add(serviceOutlook);

            WizardServiceVM serviceVCF = factoryWizardService.Construct(EWizardService.Vcf, null);
            serviceVCF.SrcCheckedChanged += OnServiceCheckedChanged;
            serviceVCF.LoginChanged += OnServiceLoginChanged;
            SourceServices.Add(serviceVCF);

            WizardServiceVM serviceXls = factoryWizardService.Construct(EWizardService.Xls, null);
            serviceXls.Name = Globals.Lang.TEXT_SERVICE_XLS_SHORT;
            serviceXls.SrcCheckedChanged += OnServiceCheckedChanged;
            serviceXls.LoginChanged += OnServiceLoginChanged;
            SourceServices.Add(serviceXls);

            WizardServiceVM serviceiCloud = factoryWizardService.Construct(EWizardService.iCloud, null);
            serviceiCloud.SrcCheckedChanged += OnServiceCheckedChanged;
            serviceiCloud.LoginChanged += OnServiceLoginChanged;
            serviceiCloud.Service.Login(ELoginFlags._FlagInit); // to initialize service

            // Only an iCloud start keeps iCloud checked; any other mode starts with it unchecked.
            if (serviceiCloud.SrcChecked && eMode != EWizardStartupMode.ImportFromCloud)
                serviceiCloud.SrcChecked = false;

            SourceServices.Add(serviceiCloud);

            WizardServiceVM serviceGoogle = factoryWizardService.Construct(EWizardService.Google, null);
            serviceGoogle.SrcCheckedChanged += OnServiceCheckedChanged;
            serviceGoogle.LoginChanged += OnServiceLoginChanged;
            serviceGoogle.Service.Login(ELoginFlags._FlagInit); // to initialize service

            if (serviceGoogle.SrcChecked && eMode != EWizardStartupMode.ImportFromGoogle)
                serviceGoogle.SrcChecked = false;

            SourceServices.Add(serviceGoogle);

            WizardServiceVM serviceMicrosoft365 = factoryWizardService.Construct(EWizardService.Microsoft365, null);
            serviceMicrosoft365.SrcCheckedChanged += OnServiceCheckedChanged;
            serviceMicrosoft365.LoginChanged += OnServiceLoginChanged;
            serviceMicrosoft365.Service.Login(ELoginFlags._FlagInit); // to initialize service

            // Microsoft 365 is paired with the Exchange import mode, and its selection text is
            // also reset so no leftover email shows while unchecked.
            if (serviceMicrosoft365.SrcChecked && eMode != EWizardStartupMode.ImportFromExchange)
            {
                serviceMicrosoft365.SrcChecked = false;
                serviceMicrosoft365.SrcSelection_Text_Reset(); // remove email info
            }

            SourceServices.Add(serviceMicrosoft365);

            WizardServiceVM serviceCsv = factoryWizardService.Construct(EWizardService.Csv, null);
            serviceCsv.Name = Globals.Lang.TEXT_SERVICE_CSV_SHORT4SOURCE;
            serviceCsv.SrcCheckedChanged += OnServiceCheckedChanged;
            serviceCsv.LoginChanged += OnServiceLoginChanged;
            SourceServices.Add(serviceCsv);

            // Sorting runs after all services are added, so the order of the Add calls above is
            // not the display order.
            WizardVM.QSortServicesByUsage(SourceServices, true, true);

            // All mode clears every check and selection text, and AutoCheckService is never called
            // for it in OnPageEnter.
            if (eMode == EWizardStartupMode.All)
                UncheckAll();

            // Sets the initial Next state, since no checked-changed event has fired yet.
            SetIsNextEnabled();
        }

        public override void RefreshTrialControls()
        {
            // Only the height depends on the trial state among this page's values, so only that
            // property is re-notified.
            OnPropertyChanged("ServicesHeight");
        }

        public override void OnPageEnter() 
        { 
            // Outlook is disabled when the flag is on and its service is unavailable; nothing here
            // enables it again.
            if (WizardServiceOutlookVM.DisableIfNotAvaliable)
            {
                var OutlookVM = SourceServices.FirstOrDefault((WizardServiceVM s) => { return s.eService == EWizardService.Outlook; });

                if (OutlookVM != null && !OutlookVM.Service.IsAvailable && OutlookVM.IsEnabled)
                    OutlookVM.IsEnabled = false;
            }

            // The flag is cleared before AutoCheckService runs, so even a mode that checks nothing
            // counts as the first visit.
            if (m_bIsFirstVisible) 
            { 
                m_bIsFirstVisible = false; 

                if (m_eMode != EWizardStartupMode.All) 
                    AutoCheckService(); 
            } 

        }

        // need ensure all checked services are visible
        public void OnViewLoaded()
        {
            EnsureCheckedServicesVisible();
        }

        /// <summary>
        /// Walks the list from the end; the first checked service found is scrolled now, and each
        /// later one is scrolled in a dispatcher callback that then resumes the scan at i - 1 with
        /// the running count. Example with 7 items checked at 5 and 2: index 5 is scrolled at once,
        /// and index 2 is scheduled, after which the scan continues from 1. The -999 default starts
        /// at the last index, and the i &lt; Count test covers the list shrinking between
        /// callbacks.
        /// </summary>
        private void EnsureCheckedServicesVisible(int i = -999, int cChecked = 0)
        {
            if (i == -999)
                i = SourceServices.Count - 1;

            for (; i >= 0; --i)
                if (i < SourceServices.Count && SourceServices[i].SrcChecked)
                    if (++cChecked == 1) 
                        EnsureServiceVisible(i); // first try to scroll now
                    else // schedule next try to scroll later after control loaded
                    {
                        // The lambda captures the loop variable i, and the break right after keeps
                        // i from changing before the callback runs.
                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { EnsureServiceVisible(i); EnsureCheckedServicesVisible(i - 1, cChecked); }));
                        break;
                    }
        }

        /// <summary>
        /// Back only logs an assert and does not cancel; any other reason cancels when nothing is
        /// checked, or at the first checked service whose SrcValid fails.
        /// </summary>
        public override void OnPageLeave(EWizadPageLeaveReason eReason, ref bool bCancel)
        {
            if (eReason == EWizadPageLeaveReason.Back) // there is no back action, but for future
            {
                Globals.Log.Assert(false, MODULENAME, "134");
            }
            else
            {
                // check at least one checked

                if (SourceServices == null || !SourceServices.Any((WizardServiceVM s) => { return s.SrcChecked; })) // SourceServices always not null
                { 
                    bCancel = true; 
                    return; 
                }

                foreach (WizardServiceVM sourceService in SourceServices)
                    if (sourceService.SrcChecked && !sourceService.SrcValid(WizardWnd.Instance, false))
                    {
                        bCancel = true; 
                        return; 
                    }
            }
        }

        // Set source service as checked when user entered wizard after clicking on corresponding toolbar icon
        private void AutoCheckService()
        {
            EWizardService eService;
            WizardServiceVM serviceVM = null;

            // do not check if something already checked

            if (SourceServices.Any((WizardServiceVM s) => { return s.SrcChecked; }))
                return;

            // Maps the startup mode to the service to check; the Exchange import mode maps to
            // Microsoft365, export modes, All and Default check nothing, and an unknown mode
            // asserts.
            switch (m_eMode)
            {
                case EWizardStartupMode.ImportFromCloud: eService = EWizardService.iCloud; break;
                case EWizardStartupMode.ImportFromGoogle: eService = EWizardService.Google; break;
                case EWizardStartupMode.ImportFromExchange: eService = EWizardService.Microsoft365; break;
                case EWizardStartupMode.ImportFromCsv: eService = EWizardService.Csv; break;
                case EWizardStartupMode.ImportFromXls: eService = EWizardService.Xls; break;

                case EWizardStartupMode.ExportToCloud:
                case EWizardStartupMode.ExportToGoogle:
                case EWizardStartupMode.ExportToExchange:
                case EWizardStartupMode.ExportToCsv:
                case EWizardStartupMode.ExportToXls:
                case EWizardStartupMode.All:
                case EWizardStartupMode.Default:
                    return; // nothing to check

                default:
                    Globals.Log.Assert(false, "WizardPageSourceVM.AutoCheckService", "eMode");
                    return;
            }

            // A mapped service missing from the list asserts and checks nothing.
            serviceVM = SourceServices.FirstOrDefault((WizardServiceVM s) => { return s.eService == eService; });

            if (serviceVM == null)
            {
                Globals.Log.Assert(false, "WizardPageSourceVM.AutoCheckService", "serviceVM");
                return;
            }

            if (!serviceVM.SrcChecked)
            {
                // postpone checking of checkbox and scrolling to wait updating after SettingsV4 loading

                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => 
                { 
                    serviceVM.SrcChecked = true; 
                    // Scrolls only if the check actually took effect, since the assignment may
                    // leave SrcChecked false.
                    if (serviceVM.SrcChecked) EnsureServiceVisible(serviceVM);
                }));
            }
        }

        private void OnServiceCheckedChanged(WizardServiceVM serviceVM)
        {
            SetIsNextEnabled();
        }

        private void OnServiceLoginChanged(WizardServiceVM serviceVM)
        {
            // A login change can make other entries duplicates of this one, so they are removed
            // from the list.
            RemoveDulicateServicesFor(serviceVM);
        }

        private void SetIsNextEnabled()
        {
            // Next stays enabled while any service is checked.
            if (SourceServices == null)
                IsNextEnabled = false;
            else
                IsNextEnabled = SourceServices.Any((WizardServiceVM s) => { return s.SrcChecked; });
        }

        private void PickServiceGoogle(object o) { PickServiceEx(o, EWizardService.Google); }
        private void PickServiceICloud(object o) { PickServiceEx(o, EWizardService.iCloud); }
        /// <summary>
        /// This command picks Exchange, while the Exchange startup mode in AutoCheckService maps to
        /// Microsoft365.
        /// </summary>
        private void PickServiceExchange(object o) { PickServiceEx(o, EWizardService.Exchange); }
        private void PickServiceMicrosoft365(object o) { PickServiceEx(o, EWizardService.Microsoft365); }
        private void PickService(object o) { PickServiceEx(o); }

        /// <summary>
        /// Without a type, the pick dialog is shown and its services are taken only if it returns
        /// true; with a type, one service is built and added only if its login with ShowEmpty
        /// succeeds.
        /// </summary>
        private void PickServiceEx(object o, EWizardService? peServiceType = null)
        {
            List<WizardServiceVM> lServices = null;
            EPickServicePostAction eAction = EPickServicePostAction.None;

            if (!peServiceType.HasValue) // show dialog
            {
                // Google is blocked in the dialog unless a Google service is in the wizard's
                // source or destination list, and AddSameExchange is set only when a source
                // Exchange service exists and is logged in.
                bool bGoogleAvaliable = m_wizard.SourceServices.FirstOrDefault((s) => { return s.eService == EWizardService.Google; }) != null ||
                                        m_wizard.DestinationServices.FirstOrDefault((s) => { return s.eService == EWizardService.Google; }) != null;
                bool bAddSameExchange = m_wizard.SourceServices.FirstOrDefault((s) => { return s.eService == EWizardService.Exchange; }) != null &&
                                        m_wizard.SourceServices.FirstOrDefault((s) => { return s.eService == EWizardService.Exchange; }).Service.IsLogged;
                PickServiceWnd wnd = new PickServiceWnd((bGoogleAvaliable ? EPickServiceFlags._None : EPickServiceFlags.BlockGoogle) |
                                                        (bAddSameExchange ? EPickServiceFlags.AddSameExchange : EPickServiceFlags._None),
                                                        EWizardPage.Source)
                {
                    Owner = o as Window
                };
                var bOKResult = wnd.ShowDialog();

                if (bOKResult.HasValue && bOKResult.Value == true)
                    lServices = wnd.VM.Services;

                // The post action is read even when the dialog was cancelled, so it can still run
                // below.
                eAction = wnd.VM.PostAction;
            }
            else
            {
                WizardServiceVMFactory factoryWizardService = new WizardServiceVMFactory();
                WizardServiceVM serviceVM = factoryWizardService.Construct(peServiceType.Value, null);

                if (serviceVM.Service.Login(o, ELoginFlags.ShowEmpty))
                {
                    lServices = new List<WizardServiceVM>();
                    lServices.Add(serviceVM);
                }
            }

            // Each service replaces the first duplicate at its old index, or is placed at its
            // usage position; the handlers are hooked before SrcChecked is set so the check change
            // reaches SetIsNextEnabled.
            if (lServices != null && lServices.Count > 0)
            {
                // update view 

                foreach (WizardServiceVM service in lServices)
                {
                    int iPos = -1;

                    iPos = RemoveDulicateService(service);

                    if (iPos < 0)
                        iPos = WizardVM.FindInsertPosByUsage(SourceServices, true, service);


                    service.SrcCheckedChanged += OnServiceCheckedChanged;
                    service.LoginChanged += OnServiceLoginChanged;
                    SourceServices.Insert(iPos, service);
                    EnsureServiceVisible(iPos);
                    service.SrcChecked = true;
                }

                SetIsNextEnabled();
            }


            // Runs whether or not any service was added; both CSV actions open the same CSV
            // wizard.
            switch (eAction)
            {
                case EPickServicePostAction.None:
                    break;
                case EPickServicePostAction.ShowCsvWizard: 
                case EPickServicePostAction.ShowCsvWizard4cloud:
                    m_wizard.ShowCsvWizard(o); 
                    break;
                default:
                    Globals.Log.Assert(false, "WizardPageSourceVM.PickServiceEx", "ePostAction");
                    break;
            }
        }


        private void EnsureServiceVisible(int iService)
        {
            if (EnsureVisibleListItem == null)
            {
                Globals.Log.Assert(false, "WizardPageSourceVM.EnsureServiceVisible", "318");
                return;
            }

            EnsureVisibleListItem(iService);
        }

        /// <summary>
        /// Finds the service by reference and scrolls to its index; if it is not in the list, only
        /// an assert is logged.
        /// </summary>
        private void EnsureServiceVisible(WizardServiceVM oService)
        {
            for (int i = 0; i < SourceServices.Count; ++i)
                if (SourceServices[i] == oService)
                {
                    EnsureServiceVisible(i);
                    return;
                }

            Globals.Log.Assert(false, "WizardPageSourceVM.EnsureServiceVisible(2)", "340");
        }

        /// <summary>
        /// Removes only the first duplicate found and returns its former index, or -1; example: a
        /// duplicate at index 3 is removed and the new service is then inserted at 3, keeping its
        /// slot.
        /// </summary>
        private  int RemoveDulicateService(WizardServiceVM serviceNew)
        {
            int iService = -1;

            for (int i = 0; i < SourceServices.Count; ++i)
                if (SourceServices[i].IsDuplicateOf(serviceNew, false))
                {
                    iService = i;
                    break;
                }

            if (iService >= 0)
            {
                SourceServices.RemoveAt(iService);

                if (SourceServicesDuplicateRemoved != null)
                    SourceServicesDuplicateRemoved();
            }

            return iService;
        }

        /// <summary>
        /// Iterates backwards so RemoveAt does not shift the items not yet visited; skips the
        /// service itself and compares with the true flag, unlike the pick path's false.
        /// </summary>
        private void RemoveDulicateServicesFor(WizardServiceVM service)
        {
            int iRemoved = 0;

            for (int i = SourceServices.Count - 1; i >= 0; --i)
                if (SourceServices[i] != service && SourceServices[i].IsDuplicateOf(service, true))
                {
                    SourceServices.RemoveAt(i);
                    iRemoved++;
                }

            if (iRemoved > 0 && SourceServicesDuplicateRemoved != null)
                SourceServicesDuplicateRemoved();
        }


        /// <summary>
        /// Used only by All mode; resetting the selection text also clears login names from the
        /// displayed entries.
        /// </summary>
        private void UncheckAll()
        {
            foreach (WizardServiceVM service in SourceServices)
            {
                service.SrcChecked = false;
                service.SrcSelection_Text_Reset(); /* remove login name from SourceExchange presentation */
            }
        }

    } // class
} // namespace
