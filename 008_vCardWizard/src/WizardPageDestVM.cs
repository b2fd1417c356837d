/*
 * View model for the wizard's destination page. It builds the list of destination services,
 * enables Next while any of them is checked, and lets the user add more services through a picker
 * dialog. On the first page entry it checks one service: the one matching the export startup mode,
 * or else the first available, logged-in service that is not the single checked source. The
 * checked-changed and cancelled handlers remember the last checked service, so a cancelled check
 * can restore the previous one. Leaving forward requires exactly one checked destination that
 * passes validation; the view must assign EnsureVisibleListItem before any scroll request, or the
 * request is only logged.
 */
using MVVM.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using vCardWizard.Factories;
using vCardWizard.Services;
using MVVM.ViewModels;
using vCardWizard.ServicesVM;

using Globals = vCardWizard.Globals;

using EPickServiceFlags =  vCardWizard.EPickServiceFlags;
using System.Windows;

namespace vCardWizard
{
	class WizardPageDestVM
		: WizardPageVM
	{
		const string MODULENAME = "WizardPageDestVM";
		const string LANG_SECTION = "WizardPageDestCtl";
		/// <summary>
		/// Callback set by the view that scrolls the list to an index; EnsureServiceVisible(int)
		/// asserts and does nothing while it is null.
		/// </summary>
		public ActionEnsureVisibleListItem EnsureVisibleListItem;

		/// <summary>
		/// Cleared on the first OnPageEnter so the automatic check runs once per instance, not on
		/// every return to the page.
		/// </summary>
		bool m_bIsFirstVisible = true;
		/// <summary>
		/// Service whose inner checked flag was last set true; OnServiceCheckedCancelled re-checks
		/// it, and UncheckAll forgets it.
		/// </summary>
		WizardServiceVM m_LastCheckedServiceVM;
		EWizardStartupMode m_eMode;
		/// <summary>
		/// Optional extra size; when null, ServicesHeight adds no extra rows.
		/// </summary>
		CSize m_szResize;

		#region Public properties
		public ObservableCollection<WizardServiceVM> DestinationServices { get; private set; }
		public RelayCommand PickServiceCommand { get; private set; }

		#region WizardPageVM
		public override bool IsBackVisible { get { return true; } set { } }
		public override bool IsCancelVisible { get { return true; } set { } }
		public override bool IsMinimizeVisible { get { return false; } set { } }
		public override bool IsNextVisible { get { return true; } set { } }
		public override bool IsRecommendVisible { get { return false; } set { } }
		public override EWizardPage BackPage { get { return EWizardPage.Source; } }
		public override EWizardPage ThisPage { get { return EWizardPage.Dest; } }
		public override EWizardPage NextPage { get { return EWizardPage.Summary; } }
		#endregion
		#region Resizing
		public double ServicesHeight
		{
			get
			{
                // Rows are 80 units high and only whole extra rows count, e.g. cy = 200 gives
                // 200/80 = 2.5, truncated to 2.
                int nTrialAdd = (m_szResize == null) ? 0 : (int)(m_szResize.cy / 80d);
                // Four base rows plus the extra rows, plus one more row when GetRest() returns 0,
                // plus one unit; e.g. 2 extra rows and GetRest() == 0 give (4+2+1)*80+1 = 561.
                return (4 + nTrialAdd + ((Globals.Lib4Team.GetRest() == 0) ? 1 : 0)) * 80 + 1;
			}
		}
		#endregion
		#region Non-Lived Text
		public static string TEXT_TITLE { get { return GetTEXT("LID_TITLE"); } }
		public string TEXT_LBL_TOP { get { return GetTEXT("LID_LBL_TOP"); } }
		public string TEXT_BTN_ADD_SERVICE_TT { get { return GetTEXT("LID_BTN_ADD_SERVICE_TT"); } }
		/// <summary>
		/// Static so the static title and the instance labels share one lookup in LANG_SECTION,
		/// passing no format arguments.
		/// </summary>
		private static string GetTEXT(string sLID) { return Globals.Lang.GetFormText(LANG_SECTION, sLID, new object[0]); }
		#endregion
		#endregion
		#region Constructor
		internal WizardPageDestVM(WizardVM wizard, EWizardStartupMode eMode, CSize szResize = null) : base(wizard)
		{
			WizardServiceVMFactory sf = new WizardServiceVMFactory();
			WizardServiceVM serviceVM = null;
            m_szResize = szResize;

            m_eMode = eMode;
            DestinationServices = new ObservableCollection<WizardServiceVM>();
			// Only the Outlook entry gets the wizard's profile name; every other service here is
			// constructed with null.
			serviceVM = sf.Construct(EWizardService.Outlook, wizard.OutlookProfileName);
			serviceVM.DstCheckedChanged += OnServiceCheckedChanged;
			serviceVM.DstCheckedCancelled += OnServiceCheckedCancelled;
			serviceVM.LoginChanged += OnServiceLoginChanged;
			DestinationServices.Add(serviceVM);
			serviceVM = sf.Construct(EWizardService.Vcf, null);
			serviceVM.DstCheckedChanged += OnServiceCheckedChanged;
			serviceVM.DstCheckedCancelled += OnServiceCheckedCancelled;
			serviceVM.LoginChanged += OnServiceLoginChanged;

            DestinationServices.Add(serviceVM);
			serviceVM = sf.Construct(EWizardService.Xls, null);
			serviceVM.DstCheckedChanged += OnServiceCheckedChanged;
			serviceVM.DstCheckedCancelled += OnServiceCheckedCancelled;
			serviceVM.LoginChanged += OnServiceLoginChanged;
            DestinationServices.Add(serviceVM);

            serviceVM = sf.Construct(EWizardService.iCloud, null);
            serviceVM.DstCheckedChanged += OnServiceCheckedChanged;
            serviceVM.DstCheckedCancelled += OnServiceCheckedCancelled;
            serviceVM.LoginChanged += OnServiceLoginChanged;
            {
                // The iCloud entry is logged in with the init flag first; a checked state that
                // comes back from this is kept only in ExportToCloud mode.
                serviceVM.Service.Login(ELoginFlags._FlagInit);
                if (serviceVM.DstChecked && eMode != EWizardStartupMode.ExportToCloud) 
                {
                    serviceVM.DstChecked = false; 
                }
                DestinationServices.Add(serviceVM);
            }

            serviceVM = sf.Construct(EWizardService.Google, null);
            serviceVM.DstCheckedChanged += OnServiceCheckedChanged;
            serviceVM.DstCheckedCancelled += OnServiceCheckedCancelled;
            serviceVM.LoginChanged += OnServiceLoginChanged;
            // Same rule for Google: a restored check survives only in ExportToGoogle mode.
            serviceVM.Service.Login(ELoginFlags._FlagInit);
			if (serviceVM.DstChecked && eMode != EWizardStartupMode.ExportToGoogle)
			{ 
				serviceVM.DstChecked = false; 
			}
			DestinationServices.Add(serviceVM);
			serviceVM = sf.Construct(EWizardService.Microsoft365, null);
			serviceVM.DstCheckedChanged += OnServiceCheckedChanged;
			serviceVM.DstCheckedCancelled += OnServiceCheckedCancelled;
			serviceVM.LoginChanged += OnServiceLoginChanged;
            {
                serviceVM.Service.Login(ELoginFlags._FlagInit);
                // For Microsoft365 outside ExportToExchange, the selection text is also reset
                // along with the check.
                if (serviceVM.DstChecked && eMode != EWizardStartupMode.ExportToExchange)
                {
                    serviceVM.DstChecked = false; 
                    serviceVM.DstSelection_Text_Reset();
                }
                DestinationServices.Add(serviceVM);
            }
            serviceVM = sf.Construct(EWizardService.Csv, null);
			serviceVM.DstCheckedChanged += OnServiceCheckedChanged;
			serviceVM.DstCheckedCancelled += OnServiceCheckedCancelled;
			serviceVM.LoginChanged += OnServiceLoginChanged;
			DestinationServices.Add(serviceVM);
			serviceVM = sf.Construct(EWizardService.CsvRemap, null);
			serviceVM.DstCheckedChanged += OnServiceCheckedChanged;
			serviceVM.DstCheckedCancelled += OnServiceCheckedCancelled;
			serviceVM.LoginChanged += OnServiceLoginChanged;
			DestinationServices.Add(serviceVM);

			// Reorders the entries by usage before any index is passed to the view, so later
			// indexes refer to this sorted order.
			WizardVM.QSortServicesByUsage(DestinationServices, false, true);

			m_LastCheckedServiceVM = null;
			// In All mode nothing starts checked, so the automatic check on first entry picks a
			// service itself.
			if (eMode == EWizardStartupMode.All) { UncheckAll(); }
			PickServiceCommand = new RelayCommand(PickService);

			// Sets the initial Next state from whatever checks survived the steps above.
			SetIsNextVisible();
		}

		#endregion
		public override void RefreshTrialControls()
		{
			// Raises the change so a bound view reads ServicesHeight again, picking up a new
			// GetRest() result.
			OnPropertyChanged("ServicesHeight");
		}
        #region Methods
        public override void OnPageEnter()
        {
            // Runs on every entry, so Outlook is disabled as soon as it becomes unavailable; an
            // entry already disabled is left alone.
            if (WizardServiceOutlookVM.DisableIfNotAvaliable)
            {
                WizardServiceVM o = DestinationServices.FirstOrDefault<WizardServiceVM>(s => s.eService == EWizardService.Outlook);
                if (o != null && !o.Service.IsAvailable && o.IsEnabled)
                {
                    o.IsEnabled = false;
                }
            }

            if (m_bIsFirstVisible)
            {
                m_bIsFirstVisible = false;
                AutoCheckService(m_eMode);
            }
        }

        /// <summary>
        /// Export modes map to one fixed service. Import, All and Default modes, an unknown mode,
        /// or a null argument all take the fallback branch instead.
        /// </summary>
        private void AutoCheckService(EWizardStartupMode? peStartupMode)
        {
            EWizardService? peStatupService = null;
            if (peStartupMode != null)
            {
                switch (peStartupMode.Value)
                {
                    case EWizardStartupMode.All:
                    case EWizardStartupMode.Default:

                    case EWizardStartupMode.ImportFromCloud:
                    case EWizardStartupMode.ImportFromGoogle:
                    case EWizardStartupMode.ImportFromExchange:
                    case EWizardStartupMode.ImportFromCsv:
                    case EWizardStartupMode.ImportFromXls:
                        break;

                    case EWizardStartupMode.ExportToCloud:
                        peStatupService = EWizardService.iCloud;
                        break;
                    case EWizardStartupMode.ExportToGoogle:
                        peStatupService = EWizardService.Google;
                        break;
                    case EWizardStartupMode.ExportToExchange:
                        peStatupService = EWizardService.Microsoft365;
                        break;
                    case EWizardStartupMode.ExportToCsv:
                        peStatupService = EWizardService.Csv;
                        break;
                    case EWizardStartupMode.ExportToXls:
                        peStatupService = EWizardService.Xls;
                        break;

                    default:
                        // An unlisted mode is only logged; execution continues into the fallback
                        // branch because no service was chosen.
                        Globals.Log.Assert(false, "WizardPageDestVM.AutoCheck", "eStartupMode");
                        break;
                }
            }
            if (peStatupService != null)
            {
                WizardServiceVM serviceVM = DestinationServices.FirstOrDefault<WizardServiceVM>(s =>
                    s.eService == peStatupService.Value
                );
                if (serviceVM == null)
                {
                    // The mapped service is missing from the list, so nothing is checked and the
                    // fallback is skipped.
                    Globals.Log.Assert(false, "WizardPageDestVM.AutoCheck", "140");
                    return;
                }

                if (!serviceVM.DstChecked)
                {
                    // The check is deferred to the dispatcher queue. Afterwards DstChecked is read
                    // again: if the service refused the check, the method calls itself with null
                    // and runs the fallback.
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        serviceVM.DstChecked = true;
                        if (serviceVM.DstChecked)
                        {
                            EnsureServiceVisible(serviceVM);
                        }
                        else
                        {
                            AutoCheckService(null);
                        }
                    }));
                }
            }

            else
            {
                // The fallback acts only when no destination is checked yet, so existing checks
                // are never replaced.
                WizardServiceVM checkedService = DestinationServices.FirstOrDefault(s => s.DstChecked);

                List<WizardServiceVM> srcChecked = m_wizard.SourceServices.Where(s => s.SrcChecked).ToList();
                // w is the single checked source and stays null when zero or several sources are
                // checked. A destination of the same kind as w is skipped, so contacts are not
                // written back to their source.
                WizardServiceVM w = (srcChecked == null || srcChecked.Count != 1) ? null : srcChecked[0];

                if (checkedService == null)
                {
                    // Walks the list in its usage-sorted order and checks only the first service
                    // that is available and logged in. File-based services with an empty output
                    // folder get the user's Personal folder first.
                    foreach (WizardServiceVM serviceVM in DestinationServices)
                    {
                        if (serviceVM.Service.IsAvailable && serviceVM.Service.IsLogged)
                        {
                            if (w == null || w.eService != serviceVM.eService)
                            {
                                if (serviceVM.eService == EWizardService.Vcf && String.IsNullOrEmpty((serviceVM as WizardServiceVcfVM).DstDir))
                                { (serviceVM as WizardServiceVcfVM).DstDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal); }
                                if (serviceVM.eService == EWizardService.Csv || serviceVM.eService == EWizardService.CsvRemap)
                                {
                                    if (String.IsNullOrEmpty((serviceVM as WizardServiceCsvVM).DstDir))
                                    { (serviceVM as WizardServiceCsvVM).DstDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal); }
                                }

                                if (serviceVM.eService == EWizardService.Xls && String.IsNullOrEmpty((serviceVM as WizardServiceXlsVM).DstDir))
                                { (serviceVM as WizardServiceXlsVM).DstDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal); }
                                serviceVM.DstChecked = true;
                                break;
                            }
                        }
                    }
                }
            }
        }
        public void OnViewLoaded()
		{
			// Scrolls to every checked entry in list order, so with several checked the last one
			// is the item left in view.
			for (int i = 0; i < DestinationServices.Count; i++) 
			{ 
				if (DestinationServices[i].DstChecked) { EnsureServiceVisible(i); } 
			}
		}
		public override void OnPageLeave(EWizadPageLeaveReason eReason, ref bool bCancel)
		{
			// Going back is never blocked, even with no destination checked.
			if (eReason == EWizadPageLeaveReason.Back) { return; }
			if (DestinationServices == null || !DestinationServices.Any(s => s.DstChecked))
			{ 
				bCancel = true; return; 
			}
			// Validation runs in list order and stops at the first checked service that fails
			// DstValid. A count other than one also cancels: two valid checks give i = 2, which
			// blocks Next.
			int i = 0; foreach (WizardServiceVM service in DestinationServices)
			{
				if (service.DstChecked){
					if (!service.DstValid(WizardWnd.Instance, false))
					{
						bCancel = true; return;
					}
					++i;
				}
			}
			if (i != 1) { bCancel = true; return; }
		}
		
		private void OnServiceLoginChanged(WizardServiceVM serviceVM)
		{
			// A login change can turn other entries into duplicates of this service, so those
			// entries are removed.
			RemoveDulicateServicesFor(serviceVM);
		}
		private void OnServiceCheckedChanged(WizardServiceVM serviceVM)
		{
			// Only a true inner flag updates the remembered service; an uncheck leaves it in
			// place.
			if (serviceVM.DstCheckedInner) { m_LastCheckedServiceVM = serviceVM; }
			SetIsNextVisible();
		}
		private void OnServiceCheckedCancelled(WizardServiceVM serviceVM)
		{
			// If the cancelled service is the remembered one, it is forgotten; otherwise the
			// remembered service is checked again. Example: A is checked, checking B is cancelled,
			// so A is re-checked.
			if (m_LastCheckedServiceVM != null)
			{
				if (m_LastCheckedServiceVM == serviceVM) 
				{ m_LastCheckedServiceVM = null; }
				else { m_LastCheckedServiceVM.DstCheckedInner = true; }
			}
			SetIsNextVisible();
		}

		private void SetIsNextVisible()
		{
			if (DestinationServices == null) { IsNextEnabled = false; return; }
			if (!DestinationServices.Any(s => s.DstChecked)) { IsNextEnabled = false; return; }
			IsNextEnabled = true;
		}
		private void PickService(object o)
		{
			// Google is excluded from the picker unless a Google service already exists among the
			// wizard's source or destination services.
			bool bNeedGoogle = m_wizard.SourceServices.FirstOrDefault(s => s.eService == EWizardService.Google) != null || m_wizard.DestinationServices.FirstOrDefault(s => s.eService == EWizardService.Google) != null;
			// The Exchange flag is set only when a wizard destination of kind Exchange exists and
			// is logged in.
			bool bNeedExchange = m_wizard.DestinationServices.FirstOrDefault(s => s.eService == EWizardService.Exchange) != null && m_wizard.DestinationServices.FirstOrDefault(s => s.eService == EWizardService.Exchange).Service.IsLogged;
			PickServiceWnd wnd = new PickServiceWnd(((bNeedGoogle ? 0 : EPickServiceFlags._FlagNoGoogle)|(bNeedExchange ? EPickServiceFlags._FlagNeedExchange : 0)), EWizardPage.Dest);
			// The command parameter becomes the dialog owner; a parameter that is not a Window
			// yields a null owner.
			wnd.Owner = o as Window;
			bool? bResult = wnd.ShowDialog();
			if (bResult != null && (bool)bResult)
			{
				foreach (WizardServiceVM service in wnd.VM.Services)
				{
					int i = -1;
					// A picked service that duplicates an entry takes that entry's index;
					// otherwise (-1) it is inserted at its usage position.
					i = RemoveDulicateService(service);
					if (i < 0) { i = WizardVM.FindInsertPosByUsage(DestinationServices, false, service); }
					service.DstCheckedChanged += OnServiceCheckedChanged;
					service.DstCheckedCancelled += OnServiceCheckedCancelled;
					service.LoginChanged += OnServiceLoginChanged;
					DestinationServices.Insert(i, service);
					// Every entry is unchecked before the new one is checked, so after the loop
					// only the last picked service is checked.
					UncheckAll();
					EnsureServiceVisible(i);
					service.DstCheckedInner = true;
				}
				SetIsNextVisible();
			}
		}
		/// <summary>
		/// Index-based scroll; the index must match the current order of DestinationServices.
		/// </summary>
		private void EnsureServiceVisible(int iService)
		{
			if (EnsureVisibleListItem == null)
			{ 
				Globals.Log.Assert(false, $"{MODULENAME}.EnsureServiceVisible", "318");
				return; 
			}
			EnsureVisibleListItem(iService);
		}
		private void EnsureServiceVisible(WizardServiceVM oService)
		{
			// Matches by reference and scrolls to the first hit; a service not in the list is only
			// logged.
			for (int i = 0; i < DestinationServices.Count; i++) 
			{
				if (DestinationServices[i] == oService) 
				{ 
					EnsureServiceVisible(i);
					return;
				}
			}
			Globals.Log.Assert(false, $"{MODULENAME}.EnsureServiceVisible(2)", "340");
		}
		private void UncheckAll() 
		{
			// Only the inner flag is cleared, and each selection text is reset along with it.
			m_LastCheckedServiceVM = null;
			foreach (WizardServiceVM service in DestinationServices) 
			{ 
				service.DstCheckedInner = false;
				service.DstSelection_Text_Reset();
			} 
		}
		/// <summary>
		/// Removes the first entry that IsDuplicateOf reports (called with false) and returns its
		/// index so the caller can insert in the same place; returns -1 when nothing matched.
		/// </summary>
		private int RemoveDulicateService(WizardServiceVM serviceNew)
		{
			int iDulicate = -1;
			for (int i = 0; i < DestinationServices.Count; i++)
			{
				if (DestinationServices[i].IsDuplicateOf(serviceNew, false)) 
				{ 
					iDulicate = i; 
					break; 
				}
			}
			if (iDulicate >= 0) { DestinationServices.RemoveAt(iDulicate); }
			return iDulicate;
		}
		private void RemoveDulicateServicesFor(WizardServiceVM service)
		{
			// Walks backwards so each RemoveAt shifts only indexes already visited; the service
			// itself is skipped, and the test passes true to IsDuplicateOf.
			for (int i = DestinationServices.Count - 1; i >= 0; --i)
			{
				if (service == DestinationServices[i]) { continue; }
				if (DestinationServices[i].IsDuplicateOf(service, true)) { DestinationServices.RemoveAt(i); }
			}
		}
		#endregion
	}
}
