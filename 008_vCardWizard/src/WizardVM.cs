/*
 * The wizard: its pages, the current one and the moves between them. Source and destination
 * lists are the pages' own; the order of the services follows how often each was used.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MVVM.Commands;
using MVVM.ViewModels;
using vCardWizard.ServicesVM;

namespace vCardWizard
{
    class WizardVM : ViewModel
    {
        private const string MODULENAME = "WizardVM";
        private const string LANG_SECTION = "WizardWnd";

        private WizardPageVM m_currentPage;

        public static string TEXT_TITLE { get { return Globals.Lang.TEXT_APP_TITLE; } }
        public static string TEXT_BTN_BACK { get { return GetTEXT("LID_BTN_BACK"); } }
        public static string TEXT_BTN_NEXT { get { return GetTEXT("LID_BTN_NEXT"); } }
        public static string TEXT_BTN_NEXT_TRANSFER { get { return GetTEXT("LID_BTN_NEXT_TRANSFER"); } }
        public static string TEXT_BTN_CANCEL { get { return GetTEXT("LID_BTN_CANCEL"); } }
        public static string TEXT_BTN_MINIMIZE { get { return GetTEXT("LID_BTN_MINIMIZE"); } }
        public static string TEXT_BTN_RECOMMEND { get { return GetTEXT("LID_BTN_RECOMMEND"); } }
        public static string TEXT_BTN_PRO { get { return GetTEXT("LID_BTN_PRO"); } }

        private static string GetTEXT(string sLID) { return Globals.Lang.GetFormText(LANG_SECTION, sLID); }

        public string OutlookProfileName { get; private set; }
        public EWizardStartupMode Mode { get; private set; }
        public Dictionary<EWizardPage, WizardPageVM> Pages { get; private set; }

        public RelayCommand NextCommand { get; private set; }
        public RelayCommand BackCommand { get; private set; }

        public ObservableCollection<WizardServiceVM> SourceServices
        {
            get { WizardPageVM page; return Pages.TryGetValue(EWizardPage.Source, out page) ? ((WizardPageSourceVM)page).SourceServices : null; }
        }

        public ObservableCollection<WizardServiceVM> DestinationServices
        {
            get { WizardPageVM page; return Pages.TryGetValue(EWizardPage.Dest, out page) ? ((WizardPageDestVM)page).DestinationServices : null; }
        }

        internal WizardVM(EWizardStartupMode eMode, CSize szResize = null, string sOutlookProfileName = null)
        {
            Mode = eMode;
            OutlookProfileName = sOutlookProfileName;
            Pages = new Dictionary<EWizardPage, WizardPageVM>();
            Pages[EWizardPage.Source] = new WizardPageSourceVM(this, eMode, szResize);
            Pages[EWizardPage.Dest] = new WizardPageDestVM(this, eMode, szResize);
            Pages[EWizardPage.Summary] = new WizardPageSummaryVM(this, szResize);
            Pages[EWizardPage.Progress] = new WizardPageProgressVM(this);

            NextCommand = new RelayCommand(o => Move(EWizadPageLeaveReason.Forward));
            BackCommand = new RelayCommand(o => Move(EWizadPageLeaveReason.Back));
        }

        /// <summary> The page shown; setting it enters that page. </summary>
        public WizardPageVM CurrentPage
        {
            get { return m_currentPage; }
            set
            {
                m_currentPage = value;
                OnPropertyChanged("CurrentPage");
                if (value != null)
                    value.OnPageEnter();
            }
        }

        /// <summary> Leaves the current page to its next or previous one, unless the page refuses. </summary>
        public bool Move(EWizadPageLeaveReason eReason)
        {
            WizardPageVM page = CurrentPage;
            EWizardPage eTo = eReason == EWizadPageLeaveReason.Back ? page.BackPage : page.NextPage;
            if (eTo == EWizardPage.None || !Pages.ContainsKey(eTo))
                return false;

            bool bCancel = false;
            page.OnPageLeave(eReason, ref bCancel);
            if (bCancel)
                return false;

            CurrentPage = Pages[eTo];
            return true;
        }

        public void RefreshTrialControls()
        {
            foreach (WizardPageVM page in Pages.Values)
                page.RefreshTrialControls();
        }

        public void ShowCsvWizard(object owner)
        {
            Globals.ShowWizard(EWizardStartupMode.CsvMappingWizard, owner);
        }

        private static int Usage(bool bSrc, WizardServiceVM service)
        {
            return bSrc ? Globals.Options.UsageSrcCount[service.eService] : Globals.Options.UsageDstCount[service.eService];
        }

        /// <summary> Orders the services by their use, most used first (or last); equal ones keep their order. </summary>
        public static void QSortServicesByUsage(ObservableCollection<WizardServiceVM> services, bool bSrc, bool bMostUsedFirst)
        {
            var lstSorted = bMostUsedFirst ? services.OrderByDescending(s => Usage(bSrc, s)).ToList() : services.OrderBy(s => Usage(bSrc, s)).ToList();
            for (int i = 0; i < lstSorted.Count; i++)
            {
                int iOld = services.IndexOf(lstSorted[i]);
                if (iOld != i)
                    services.Move(iOld, i);
            }
        }

        /// <summary> Where a new service goes so that the list stays ordered by use: after those used as often or more. </summary>
        public static int FindInsertPosByUsage(ObservableCollection<WizardServiceVM> services, bool bSrc, WizardServiceVM service)
        {
            int nUsage = Usage(bSrc, service);
            for (int i = 0; i < services.Count; i++)
                if (Usage(bSrc, services[i]) < nUsage)
                    return i;
            return services.Count;
        }
    }
}
