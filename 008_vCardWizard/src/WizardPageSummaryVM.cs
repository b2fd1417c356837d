/*
 * Backs the wizard's summary page, which shows the checked sources, the single checked destination
 * and their output settings before a transfer starts. Most getters re-read the wizard's service
 * lists on each call, so the page reflects changes made on the source and destination pages.
 * Settings dialogs and the duplicate-resolution and remap dialogs edit private fields, and each
 * setter raises change notifications so the bound summary text refreshes. On leaving, the page
 * validates the services, enforces an unlicensed card limit, and records usage counts when moving
 * forward.
 */
using System;
using System.Windows;
using System.Collections.ObjectModel;
using System.Linq;

using MVVM.Commands;
using vCardWizard.ServicesVM;
using vCardWizard.Services;
using vCardWizard.Converters;

namespace vCardWizard {
	internal class WizardPageSummaryVM : WizardPageVM {
		private const string MODULENAME = "WizardPageSummaryVM";
		private const string LANG_SECTION = "WizardPageSummaryCtl";

		#region properties commands
		public RelayCommand FilterContactsCommand {
			get;
			private set;
		}

		public RelayCommand DuplicateResolutionCommand {
			get;
			private set;
		}

		public RelayCommand FileSettingsCommand {
			get;
			private set;
		}

		public RelayCommand GotoSourcePageCommand {
			get;
			private set;
		}

		public RelayCommand GotoDestPageCommand {
			get;
			private set;
		}
		#endregion properties commands

		#region properties IPageVM
		/// <summary>
		/// The getter is fixed for this page, so the empty setter drops any assignment made through
		/// the base property.
		/// </summary>
		public override bool IsBackVisible {
			get {
				return true;
			}
			set {}
		}

		public override bool IsNextVisible {
			get {
				return true;
			}
			set {}
		}

		public override bool IsMinimizeVisible {
			get {
				return false;
			}
			set {}
		}

		public override bool IsRecommendVisible {
			get {
				return false;
			}
			set {}
		}

		public override bool IsCancelVisible {
			get {
				return true;
			}
			set {}
		}

		/// <summary>
		/// Back goes to the destination page and Next to the progress page, matching the
		/// GotoDestPage command's target.
		/// </summary>
		public override EWizardPage BackPage {
			get {
				return EWizardPage.Dest;
			}
		}

		public override EWizardPage ThisPage {
			get {
				return EWizardPage.Summary;
			}
		}

		public override EWizardPage NextPage {
			get {
				return EWizardPage.Progress;
			}
		}

		#endregion properties IPageVM

		#region properties

		/// <summary>
		/// Builds a new collection on every read, so a PropertyChanged for TransferFrom is needed
		/// for the view to pick up a changed source list.
		/// </summary>
		public ObservableCollection<WizardServiceVM> TransferFrom {
			get {
				return GetSrcServices();
			}
		}

		/// <summary>
		/// Reading this also refreshes the file-settings label and visibility as a side effect of
		/// GetDstService.
		/// </summary>
		public WizardServiceVM TransferTo {
			get {
				return GetDstService();
			}
		}

		public Visibility FileSettingsVisibility {
			get {
				return m_eFileSettingsVisibility;
			}
			set {
				m_eFileSettingsVisibility = value;
				OnPropertyChanged("FileSettingsVisibility");
			}
		}
		/// <summary>
		/// Starts Hidden and is switched by GetDstService to Visible or Collapsed once a
		/// destination is seen.
		/// </summary>
		private Visibility m_eFileSettingsVisibility;

		public string FileSettingsLabel {
			get {
				return m_sFileSettingsLabel;
			}
			set {
				m_sFileSettingsLabel = value;
				OnPropertyChanged("FileSettingsLabel");
			}
		}
		public string m_sFileSettingsLabel;

		public string FileSettingsMenuLabel {
			get {
				return m_sFileSettingsMenuLabel;
			}
			set {
				m_sFileSettingsMenuLabel = value;
				OnPropertyChanged("FileSettingsMenuLabel");
			}
		}
		public string m_sFileSettingsMenuLabel;

		/// <summary>
		/// Composed on each read from the current destination and settings, so every setter that
		/// feeds it raises FileSettingsLink rather than its own name.
		/// </summary>
		public string FileSettingsLink {
			get {
				return GetFileSettingsLink();
			}
		}

		//vCard
		public ECardVersion CardVersion {
			// Reports the stored vCard version only for a vCard destination; other destinations
			// get v3.
			get {
				return GetCardVersion();
			}
		}

		/// <summary>
		/// Kept separately from CardVersion so the chosen version survives switching the
		/// destination away from vCard and back.
		/// </summary>
		private ECardVersion CardVersionVcf {
			get {
				return m_nCardVersionVcf;
			}
			set {
				m_nCardVersionVcf = value;
				OnPropertyChanged("FileSettingsLink");
			}
		}
		private ECardVersion m_nCardVersionVcf;

		//CSV
		public CardConverter4Team.ECsvType CsvType {
			get {
				return m_eCsvType;
			}
			private set {
				m_eCsvType = value;
				OnPropertyChanged("FileSettingsLink");
			}
		}
		private CardConverter4Team.ECsvType m_eCsvType;

		public string CsvOutlookLocaleID {
			get {
				if(CsvOutlookLocale != null) {
					return CsvOutlookLocale.LID;
				}
				return null;
			}
			private set {
				// The lookup result may be null, which the ID getter and the summary text both
				// handle.
				CsvOutlookLocale = Globals.CsvLocales.Find(value);
			}
		}

		public CCsvOutlookLocale CsvOutlookLocale {
			get {
				return m_CsvOutlookLocale;
			}
			private set {
				m_CsvOutlookLocale = value;
				OnPropertyChanged("FileSettingsLink");
			}
		}
		private CCsvOutlookLocale m_CsvOutlookLocale;

		//Excel
		public EXlsDstExt ExcelExt {
			get {
				return m_eExcelExt;
			}
			private set {
				m_eExcelExt = value;
				OnPropertyChanged("FileSettingsLink");
			}
		}
		private EXlsDstExt m_eExcelExt;

		//Encoding
		public TextEncoding Encoding {
			get {
				return GetEncoding4Dest();
			}
		}

		private TextEncoding EncodingVcf {
			get {
				return m_oEncodingVcf;
			}
			set {
				m_oEncodingVcf = value;
				OnPropertyChanged("FileSettingsLink");
			}
		}
		private TextEncoding m_oEncodingVcf;

		private TextEncoding EncodingCsv {
			get {
				return m_oEncodingCsv;
			}
			set {
				m_oEncodingCsv = value;
				OnPropertyChanged("FileSettingsLink");
			}
		}
		private TextEncoding m_oEncodingCsv;

		//SaveToSingleFile
		public bool SaveToSingleFileVisible {
			// Operator precedence makes this "Vcf, or (Csv or CsvRemap) with debug on": a vCard
			// destination always shows the option, CSV destinations only in debug mode, Xls never.
			get {
				return
					TransferTo.eService == EWizardService.Vcf || (TransferTo.eService == EWizardService.Csv || TransferTo.eService == EWizardService.CsvRemap) && Globals.Options.IsDebug;
			}
		}

		public bool SaveToSingleFile {
			get {
				return SaveToSingleFile_Get();
			}
			set {
				SaveToSingleFile_Set(value);
			}
		}

		//SaveHeaders
		public bool SaveHeaders {
			get {
				if(TransferTo.eService == EWizardService.Csv || TransferTo.eService == EWizardService.CsvRemap) {
					return ((WizardServiceCsvVM)TransferTo).SaveHeaders;
				}
				else if(TransferTo.eService == EWizardService.Xls) {
					return true;
				}
				return false;
			}
			set {
				if(TransferTo.eService == EWizardService.Csv || TransferTo.eService == EWizardService.CsvRemap) {
					((WizardServiceCsvVM)TransferTo).SaveHeaders = value;
					OnPropertyChanged("SaveHeaders");
					OnPropertyChanged("FileSettingsLink");
				}
			}
		}

		//Duplicate resolution
		public EDuplicateResolution DR {
			get {
				if(!DRVisible) {
					return EDuplicateResolution.TransferAll;
				}
				if(m_eDR == EDuplicateResolution.DoNotImport) {
					WizardServiceVM dest = m_wizard.DestinationServices.First(s => s.DstCheckedInner);
					if(dest != null) {
						if(dest.eService == EWizardService.Vcf
							|| dest.eService == EWizardService.Csv
							|| dest.eService == EWizardService.Xls
							|| dest.eService == EWizardService.CsvRemap) {
							return EDuplicateResolution.KeepNewest;
						}
					}
				}
				return m_eDR;
			}
			set {
				m_eDR = value;
				OnPropertyChanged("DR");
				OnPropertyChanged("DRText");
			}
		}
		private EDuplicateResolution m_eDR;

		/// <summary>
		/// Any value other than TransferAll and DoNotImport falls to the keep-newest text.
		/// </summary>
		public string DRText {
			get {
				switch(DR) {
					case EDuplicateResolution.TransferAll:
						return Globals.Lang.TEXT_DR_TRANSFER_ALL;
					case EDuplicateResolution.DoNotImport:
						return Globals.Lang.TEXT_DR_SKIP_DUPLICATES;
					default:
						return Globals.Lang.TEXT_DR_KEEP_NEWEST;
				}
			}
		}

		//DR Visibility private
		private bool DRVisible {
			get {
				if(m_wizard.SourceServices == null) {
					return false;
				}
				return m_wizard.SourceServices.Any(s =>
					s.SrcChecked && s.eService != EWizardService.Csv && s.eService != EWizardService.Xls);
			}
		}

		//Resize private
		private CSize m_szResize;

		/// <summary>
		/// Zero hides the duplicate-resolution row; OnPageEnter raises this name so the layout
		/// updates after sources change.
		/// </summary>
		public int DRRowHeight {
			get {
				if(!DRVisible) {
					return 0;
				}
				return 80;
			}
		}
		#endregion properties

		#region contructor
		/// <summary>
		/// Defaults are KeepNewest, hidden file settings, vCard v3 with the default card encoding,
		/// and Google CSV with that type's default CSV encoding.
		/// </summary>
		internal WizardPageSummaryVM(WizardVM wizard, CSize szResize = null)
			: base(wizard) {
			m_szResize = szResize;
			FilterContactsCommand = new RelayCommand(FilterContacts);
			DuplicateResolutionCommand = new RelayCommand(ShowDuplicatesResolution);
			FileSettingsCommand = new RelayCommand(ShowFileSettings);
			GotoSourcePageCommand = new RelayCommand(GotoSourcePage);
			GotoDestPageCommand = new RelayCommand(GotoDestPage);
			CsvRemapCommand = new RelayCommand(CsvRemap);

			m_eDR = EDuplicateResolution.KeepNewest;
			m_eFileSettingsVisibility = Visibility.Hidden;

			m_nCardVersionVcf = ECardVersion.v3;
			m_oEncodingVcf = Globals.CardEncodings.Default;

			m_eCsvType = CardConverter4Team.ECsvType.Google;
			m_oEncodingCsv = Globals.CsvEncodings.Default(m_eCsvType);

			m_bNextEnabled = true;
			m_sNext = WizardVM.TEXT_BTN_NEXT_TRANSFER;
		}

		#endregion conctructor

		#region set/get path or files
		/// <summary>
		/// Excel output is always one file; unknown destinations report false.
		/// </summary>
		private bool SaveToSingleFile_Get() {
			switch(TransferTo.eService) {
				case EWizardService.Vcf:
					return ((WizardServiceVcfVM)TransferTo).SaveToSingleFile;
				case EWizardService.Csv:
				case EWizardService.CsvRemap:
					return ((WizardServiceCsvVM)TransferTo).SaveToSingleFile;
				case EWizardService.Xls:
					return true;
			}
			return false;
		}

		/// <summary>
		/// Xls is deliberately a no-op here because its getter is fixed to true.
		/// </summary>
		private void SaveToSingleFile_Set(bool value) {
			switch(TransferTo.eService) {
				case EWizardService.Vcf:
					((WizardServiceVcfVM)TransferTo).SaveToSingleFile = value;
					OnPropertyChanged("SaveToSingleFile");
					OnPropertyChanged("FileSettingsLink");
					break;
				case EWizardService.Csv:
				case EWizardService.CsvRemap:
					((WizardServiceCsvVM)TransferTo).SaveToSingleFile = value;
					OnPropertyChanged("SaveToSingleFile");
					OnPropertyChanged("FileSettingsLink");
					break;
				case EWizardService.Xls:
					break;
			}
		}
		#endregion set/get path or files

		#region commands
		private void GotoSourcePage(object o) {
			m_wizard.CurrentPage = m_wizard.Pages[EWizardPage.Source];
		}

		private void GotoDestPage(object o) {
			m_wizard.CurrentPage = m_wizard.Pages[EWizardPage.Dest];
		}

		/// <summary>
		/// Only checked sources are passed to the picker. When the command parameter is a Window
		/// the picker is owned by it and sized to at least its current size.
		/// </summary>
		private void FilterContacts(object o) {
			ObservableCollection<WizardServiceVM> services = m_wizard.SourceServices;
			ObservableCollection<WizardServiceVM> filteredServices = new ObservableCollection<WizardServiceVM>();
			foreach(WizardServiceVM s in services) {
				if(s.SrcChecked) {
					filteredServices.Add(s);
				}
			}
			System.Windows.Window owner = o as System.Windows.Window;
			ContactPickerWnd wnd = new ContactPickerWnd(filteredServices);
			if(owner != null) {
				wnd.Owner = owner;
				wnd.MinWidth = owner.Width;
				wnd.MinHeight = owner.Height;
				wnd.Width = owner.Width;
				wnd.Height = owner.Height;
			}
			wnd.ShowDialog();
		}
		#endregion commands

		#region wnds
		//wnds
		private void ShowDuplicatesResolution(object o) {
			// The chosen mode is written back only when the dialog returns true, so cancelling
			// keeps the previous value and its text.
			WizardServiceVM dest = m_wizard.DestinationServices.First(s => s.DstCheckedInner);
			DuplicateResolutionWnd wnd = null;
			bool? bRes;
			if(dest == null) {
				Globals.Log.Assert(false, "WizardPageSummaryVM.ShowDuplicatesResolution", "dest service");
				return;
			}
			wnd = new DuplicateResolutionWnd(this.DR, dest.eService) { Owner = o as System.Windows.Window };
			bRes= wnd.ShowDialog();
			if(bRes.HasValue && bRes.Value) {
				DR = wnd.VM.DR;
			}
		}

		/// <summary>
		/// Each branch seeds its dialog from the current values and copies them back only on a true
		/// result. The copied-back properties raise FileSettingsLink, refreshing the summary. Any
		/// exception is logged rather than propagated to the command.
		/// </summary>
		private void ShowFileSettings(object o) {
			WizardServiceVM dest = GetDstService();
			try {
				if(dest == null) {
					Globals.Log.Assert(false, "WizardPageSummaryVM.ShowFileSettings", "0");
					return;
				}
				if(dest.eService == EWizardService.Vcf) {
					CardSettingsWnd wnd = new CardSettingsWnd();
					wnd.Owner = o as System.Windows.Window;
					bool? bRes = null;
					wnd.VM.Version = CardVersionVcf;
					wnd.VM.Encoding = EncodingVcf;
					wnd.VM.SaveToSingleFile = SaveToSingleFile;
					bRes = wnd.ShowDialog();
					if(bRes != null && bRes.Value) {
						CardVersionVcf = wnd.VM.Version;
						EncodingVcf = wnd.VM.Encoding;
						SaveToSingleFile = wnd.VM.SaveToSingleFile;
					}
					return;
				}
				if(dest.eService == EWizardService.Csv || dest.eService == EWizardService.CsvRemap) {
					CsvSettingsWnd wnd = new CsvSettingsWnd(m_wizard);
					wnd.Owner = o as System.Windows.Window;
					bool? bRes = null;
					// The CSV encoding crosses the dialog as a real codepage and is mapped back
					// with FromRealCodepage, so the dialog never holds the TextEncoding object.
					wnd.VM.Select(CsvType, CsvOutlookLocaleID, EncodingCsv.GetRealCodepage(false));
					wnd.VM.SaveHeaders = SaveHeaders;
					wnd.VM.SaveToSingleFile = SaveToSingleFile;
					bRes = wnd.ShowDialog();
					if(bRes != null && bRes.Value) {
						CsvType = wnd.VM.CsvType;
						CsvOutlookLocaleID = wnd.VM.OutlookLID;
						EncodingCsv = Globals.CsvEncodings.FromRealCodepage(wnd.VM.Codepage);
						SaveHeaders = wnd.VM.SaveHeaders;
						SaveToSingleFile = wnd.VM.SaveToSingleFile;
					}
					return;
				}
				if(dest.eService == EWizardService.Xls) {
					XlsSettingsWnd wnd = new XlsSettingsWnd(m_wizard);
					wnd.Owner = o as System.Windows.Window;
					bool? bRes = null;
					// Excel reuses the CSV type and Outlook locale fields, so changing them here
					// also changes the CSV summary if the destination later becomes CSV.
					wnd.VM.Select(CsvType, CsvOutlookLocaleID, ExcelExt);
					bRes = wnd.ShowDialog();
					if(bRes != null && bRes.Value) {
						CsvType = wnd.VM.CsvType;
						CsvOutlookLocaleID = wnd.VM.OutlookLID;
						ExcelExt = wnd.VM.ExcelExt;
					}
					return;
				}
				Globals.Log.Assert(false, "WizardPageSummaryVM.ShowFileSettings", "999");
				return;
			}
			catch(Exception ex) {
				Globals.Log.Error("WizardPageSummaryVM.ShowFileSettings", ex);
			}
		}
		#endregion wnds

		#region private
		/// <summary>
		/// Copies the checked sources into a fresh collection; when the wizard has no source list
		/// the result is empty, not null.
		/// </summary>
		private ObservableCollection<WizardServiceVM> GetSrcServices() {
			ObservableCollection<WizardServiceVM> aServices = new ObservableCollection<WizardServiceVM>();
			if(m_wizard.SourceServices != null) {
				foreach(WizardServiceVM s in m_wizard.SourceServices.Where(s => s.SrcChecked).ToList()) {
					aServices.Add(s);
				}
			}
			return aServices;
		}

		private bool HasSrcService(EWizardService eService) {
			return m_wizard.SourceServices.FirstOrDefault(s => s.SrcChecked && s.eService == eService) != null;
		}

		private ECardVersion GetCardVersion() {
			WizardServiceVM vmDst = m_wizard.DestinationServices.First(s => s.DstCheckedInner);
			if(vmDst == null || vmDst.eService != EWizardService.Vcf) {
				return ECardVersion.v3;
			}
			return CardVersionVcf;
		}

		/// <summary>
		/// Vcf uses the vCard encoding, Csv and CsvRemap the CSV encoding, and every other
		/// destination UTF8.
		/// </summary>
		public TextEncoding GetEncoding4Dest() {
			WizardServiceVM vmDst = m_wizard.DestinationServices.First(s => s.DstCheckedInner);
			if(vmDst != null) {
				if(vmDst.eService == EWizardService.Vcf) {
					return m_oEncodingVcf;
				}
				if(vmDst.eService == EWizardService.Csv || vmDst.eService == EWizardService.CsvRemap) {
					return m_oEncodingCsv;
				}
			}
			return TextEncoding.UTF8;
		}

		/// <summary>
		/// Unlike GetEncoding4Dest, only a vCard destination changes this; a CSV destination still
		/// gets UTF8 for the sources.
		/// </summary>
		public TextEncoding GetEncoding4Sources() {
			WizardServiceVM vmDst = m_wizard.DestinationServices.First(s => s.DstCheckedInner);
			if(vmDst != null && vmDst.eService == EWizardService.Vcf) {
				return m_oEncodingVcf;
			}
			return TextEncoding.UTF8;
		}

		/// <summary>
		/// Parts are joined with "; ". For CSV, an Outlook type with a locale appends the locale's
		/// display name, and the single-file and headers parts appear only when those options are
		/// off, so with both on the text is just the type and the encoding. Destinations outside
		/// the three branches return null.
		/// </summary>
		private string GetFileSettingsLink() {
			string sLink = null;
			WizardServiceVM vmDst = m_wizard.DestinationServices.First(s => s.DstCheckedInner);
			if(vmDst != null) {
				if(vmDst.eService == EWizardService.Vcf) {
					sLink = ECardVersionToTextConverter.Convert(CardVersion)
						+ "; " + Encoding.ToString()
						+ "; " + (SaveToSingleFile ? TEXT_LBL_SAVEONEFILE_TRUE : TEXT_LBL_SAVEONEFILE_FALSE);
				}
				if(vmDst.eService == EWizardService.Csv || vmDst.eService == EWizardService.CsvRemap) {
					sLink = CsvSettingsVM.CsvType2String(CsvType)
						+ ((CsvType == CardConverter4Team.ECsvType.Outlook && CsvOutlookLocale != null )? " " + CsvOutlookLocale.DisplayName : "")
						+ "; " + Encoding.ToString() 
						+ (SaveToSingleFile ? "" : ("; " + TEXT_LBL_SAVEONEFILE_FALSE))
						+ (SaveHeaders ? "" : ("; " + TEXT_SAVEHEADERS_FALSE));
				}
				if(vmDst.eService == EWizardService.Xls) {
					sLink = XlsSettingsVM.CsvType2String(CsvType)
						+ ((CsvType == CardConverter4Team.ECsvType.Outlook && CsvOutlookLocale != null) ? " " + CsvOutlookLocale.DisplayName : "")
						+ "; " + XlsSettingsVM.XlsDstExt2Str(m_eExcelExt);
				}
			}
			return sLink;
		}

		/// <summary>
		/// Besides returning the checked destination, this updates the file-settings label, menu
		/// label and visibility for its type. The guards set them only when they differ, so
		/// repeated reads from getters don't raise endless notifications.
		/// </summary>
		private WizardServiceVM GetDstService() {
			var dest = m_wizard.DestinationServices.First(s => s.DstCheckedInner);
			if(dest == null) {
				return null;
			}
			switch(dest.eService) {
				case EWizardService.Vcf:
					if(FileSettingsLabel != TEXT_LBL_FILE_SETTINGS_VCF) {
						FileSettingsLabel = TEXT_LBL_FILE_SETTINGS_VCF;
						FileSettingsMenuLabel = TEXT_MNU_FILE_SETTINGS_VCF;
						OnPropertyChanged("FileSettingsLink");
					}
					if(FileSettingsVisibility != Visibility.Visible) {
						FileSettingsVisibility = Visibility.Visible;
					}
					break;
				case EWizardService.Csv:
				case EWizardService.CsvRemap:
					if(FileSettingsLabel != TEXT_LBL_FILE_SETTINGS_CSV) {
						FileSettingsLabel = TEXT_LBL_FILE_SETTINGS_CSV;
						FileSettingsMenuLabel = TEXT_MNU_FILE_SETTINGS_CSV;
						OnPropertyChanged("FileSettingsLink");
					}
					if(FileSettingsVisibility != Visibility.Visible) {
						FileSettingsVisibility = Visibility.Visible;
					}
					break;
				case EWizardService.Xls:
					if(FileSettingsLabel != TEXT_LBL_FILE_SETTINGS_XLS) {
						FileSettingsLabel = TEXT_LBL_FILE_SETTINGS_XLS;
						FileSettingsMenuLabel = TEXT_MNU_FILE_SETTINGS_XLS;
						OnPropertyChanged("FileSettingsLink");
					}
					if(FileSettingsVisibility != Visibility.Visible) {
						FileSettingsVisibility = Visibility.Visible;
					}
					break;
				default:
					// FileSettingsLink is raised before collapsing so the link reflects the
					// destination that now yields no settings text.
					if(FileSettingsVisibility != Visibility.Collapsed) {
						OnPropertyChanged("FileSettingsLink");
						FileSettingsVisibility = Visibility.Collapsed;
					}
					break;
			}
			return dest;
		}
		#endregion private

		#region loc
		public static string TEXT_TITLE {
			get {
				return GetTEXT("LID_TITLE");
			}
		}

		public string TEXT_LBL_TOP {
			get {
				return GetTEXT("LID_LBL_TOP");
			}
		}

		public string TEXT_LBL_SOURCE {
			get {
				return GetTEXT("LID_LBL_SOURCE");
			}
		}
		public string TEXT_MNU_SOURCE_TT {
			get {
				return GetTEXT("LID_MNU_SOURCE_TT");
			}
		}

		public string TEXT_MNU_SOURCE_FILTER {
			get {
				return GetTEXT("LID_MNU_SOURCE_FILTER");
			}
		}
		
		public string TEXT_MNU_SOURCE_EDIT {
			get {
				return GetTEXT("LID_MNU_SOURCE_EDIT");
			}
		}

		public string TEXT_LBL_DEST {
			get {
				return GetTEXT("LID_LBL_DEST");
			}
		}

		public string TEXT_MNU_DEST_CHK_SAVEONEFILE {
			get {
				return GetTEXT("LID_MNU_DEST_CHK_SAVEONEFILE");
			}
		}
		public string TEXT_LBL_SAVEONEFILE_TRUE {
			get {
				return GetTEXT("LID_LBL_SAVEONEFILE_TRUE");
			}
		}
		public string TEXT_LBL_SAVEONEFILE_FALSE {
			get {
				return GetTEXT("LID_LBL_SAVEONEFILE_FALSE");
			}
		}
		public string TEXT_MNU_DEST_CHK_SAVEHEADERS {
			get {
				return GetTEXT("LID_MNU_DEST_CHK_SAVEHEADERS");
			}
		}
		public string TEXT_MNU_DEST_EDIT {
			get {
				return GetTEXT("LID_MNU_DEST_EDIT");
			}
		}

		public string TEXT_LBL_DR {
			get {
				return GetTEXT("LID_LBL_DR");
			}
		}
		public string TEXT_MNU_DR {
			get {
				return GetTEXT("LID_MNU_DR");
			}
		}

		public string TEXT_LBL_FILE_SETTINGS_VCF {
			get {
				return GetTEXT("LID_LBL_FILE_SETTINGS_VCF");
			}
		}
		public string TEXT_MNU_FILE_SETTINGS_VCF {
			get {
				return GetTEXT("LID_MNU_FILE_SETTINGS_VCF");
			}
		}

		public string TEXT_LBL_FILE_SETTINGS_CSV {
			get {
				return GetTEXT("LID_LBL_FILE_SETTINGS_CSV");
			}
		}
		public string TEXT_MNU_FILE_SETTINGS_CSV {
			get {
				return GetTEXT("LID_MNU_FILE_SETTINGS_CSV");
			}
		}
		
		public string TEXT_LBL_FILE_SETTINGS_XLS {
			get {
				return GetTEXT("LID_LBL_FILE_SETTINGS_XLS");
			}
		}
		public string TEXT_MNU_FILE_SETTINGS_XLS {
			get {
				return GetTEXT("LID_MNU_FILE_SETTINGS_XLS");
			}
		}
		
		public string TEXT_SAVEONEFILE_CHECKED_TT {
			get {
				return GetTEXT("LID_SAVEONEFILE_CHECKED_TT");
			}
		}
		public string TEXT_SAVEHEADERS_TRUE {
			get {
				return GetTEXT("LID_SAVEHEADERS_TRUE");
			}
		}
		public string TEXT_SAVEHEADERS_FALSE {
			get {
				return GetTEXT("LID_SAVEHEADERS_FALSE");
			}
		}

		/// <summary>
		/// All localized strings for this page are looked up in one shared language section.
		/// </summary>
		private static string GetTEXT(string sLID) {
			return Globals.Lang.GetFormText(LANG_SECTION, sLID);
		}
		#endregion loc

		#region get private controls
		/// <summary>
		/// Any exception from the page lookup is swallowed and yields null, which is logged as an
		/// assertion; callers must check for null.
		/// </summary>
		private WizardPageSourceVM pageSourceVM {
			get {
				WizardPageSourceVM vm = null;
				try {
					vm = m_wizard.Pages[EWizardPage.Source] as WizardPageSourceVM;
				}
				catch {}
				if (vm == null) {
					Globals.Log.Assert(false, "WizardPageSummaryVM.pageSourceVM.get", "pageSourceVM");
				}
				return vm;
			}
		}
		#endregion

		#region IPageVM
		/// <summary>
		/// Subscribes to duplicate removals on the source page so the source list refreshes, and
		/// re-raises values computed from the destination.
		/// </summary>
		public override void OnPageEnter() {
			if(pageSourceVM != null) {
				pageSourceVM.SourceServicesDuplicateRemoved += OnSourceServicesDuplicateRemoved;
			}
			OnPropertyChanged("DRRowHeight");

			OnPropertyChanged("CsvRemapVisibility");
			OnPropertyChanged("CsvRemapLink");
		}

		private void OnSourceServicesDuplicateRemoved() {
			OnPropertyChanged("TransferFrom");
		}

		/// <summary>
		/// The source-page handler is detached only when leaving is allowed; a cancelled leave
		/// keeps it attached. Usage counts rise only on a forward move, once per checked source and
		/// once for the destination.
		/// </summary>
		public override void OnPageLeave(EWizadPageLeaveReason eReason, ref bool bCancel) {
			bCancel = !CanLeave(eReason);
			if(!bCancel) {
				if(pageSourceVM != null) {
					pageSourceVM.SourceServicesDuplicateRemoved -= OnSourceServicesDuplicateRemoved;
				}
				if(eReason == EWizadPageLeaveReason.Forward) {
					foreach(WizardServiceVM src in TransferFrom) {
						Globals.Options.UsageSrcCount.Increment(src.eService);
					}
					Globals.Options.UsageDstCount.Increment(TransferTo.eService);
				}
			}
		}

		/// <summary>
		/// Going back is always allowed; every other reason needs valid services and, without a
		/// license, a passed free-limit check.
		/// </summary>
		private bool CanLeave(EWizadPageLeaveReason eReason) {
			if(eReason == EWizadPageLeaveReason.Back) {
				return true;
			}
			
			//Check all service
			if(!CanLeave_IsServicesValid()) {
				return false;
			}

			//Check free limits
			if(Globals.Lib4Team.GetRest() == 0) {
				//With license: No limits
				return true;
			}
			ObservableCollection<WizardServiceVM> srcs = GetSrcServices();
			WizardServiceVM dest = GetDstService();
			int nTransferedItemsCount = 0;
			if(0 == srcs.Count || dest == null) {
				Globals.Log.Assert(false, "WizardPageSummaryVMCanLeave", "215");
				return false;
			}
			// Each source is asked to count with a budget of 6 minus the running total. For
			// example, if the first returns 3, the second is given 3, and once the total exceeds 5
			// the limits dialog opens. Accepting it stops counting and allows leaving; any other
			// result blocks the move.
			foreach(WizardServiceVM src in srcs) {
				int nToTransfer = 6 - nTransferedItemsCount;
				nTransferedItemsCount += src.Service.CountCardsToExport(nToTransfer);
				if(nTransferedItemsCount > 5) {
					FreeLimitsWnd wnd = new FreeLimitsWnd(EFreeLimitsWnd.Limits5);
					wnd.Owner = WizardWnd.Instance;
					bool? bRes = wnd.ShowDialog();
					if(bRes != null && bRes.Value) {
						break;
					}
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Fails when nothing is checked or no destination exists; otherwise each source and then
		/// the destination must validate against the wizard window.
		/// </summary>
		private bool CanLeave_IsServicesValid() {
			ObservableCollection<WizardServiceVM> srcs = GetSrcServices();
			WizardServiceVM dst = GetDstService();
			//Not valid
			if(srcs == null || srcs.Count == 0 || dst == null) {
				return false;
			}
			foreach(WizardServiceVM src in srcs) {
				if(src.SrcChecked && !src.SrcValid(WizardWnd.Instance, false)) {
					//Not valid
					return false;
				}
			}
			if(!dst.DstValid(WizardWnd.Instance, false)) {
				return false;
			}
			//Srcs and dest are valid
			return true;
		}
		#endregion IPageVM

		#region remap
		public RelayCommand CsvRemapCommand {
			get;
			private set;
		}

		/// <summary>
		/// Shown only for Csv and Xls destinations.
		/// </summary>
		public Visibility CsvRemapVisibility {
			get {
				WizardServiceVM dest = GetDstService();
				if(dest.eService == EWizardService.Csv || dest.eService == EWizardService.Xls) {
					return Visibility.Visible;
				}
				return Visibility.Collapsed;
			}
		}

		public string CsvRemapLabel {
			get {
				return GetTEXT("LID_LBL_MAPPING");
			}
		}

		public string CsvRemapLink {
			get {
				return GetTEXT(CsvRemapValue ? "LID_LNK_MAPPING_ON" : "LID_LNK_MAPPING_OFF");
			}
		}

		public string CsvRemapMenuLabel {
			get {
				return GetTEXT("LID_MNU_MAPPING");
			}
		}

		/// <summary>
		/// A CsvRemap destination always reports true; Csv and Xls use the stored toggle, and every
		/// other destination false. Each GetDstService call here also refreshes the file-settings
		/// labels.
		/// </summary>
		public bool CsvRemapValue {
			get {
				if(GetDstService().eService == EWizardService.CsvRemap) {
					return true;
				}
				if(GetDstService().eService == EWizardService.Csv || GetDstService().eService == EWizardService.Xls) {
					return m_bCsvRemapValue;
				}
				return false;
			}
			// Only CsvRemapLink is raised, since the link text is the only bound value derived
			// from the toggle.
			set {
				m_bCsvRemapValue = value;
				OnPropertyChanged("CsvRemapLink");
			}
		}
		private bool m_bCsvRemapValue = false;

		/// <summary>
		/// The dialog starts from the current value, a true result stores the new one, and any
		/// exception is logged instead of reaching the command.
		/// </summary>
		private void CsvRemap(object o) {
			bool? bRes = null;
			SummaryRemapWnd wnd = null;
			try {
				wnd = new SummaryRemapWnd();
				wnd.VM.Value = CsvRemapValue;
				wnd.Owner = WizardWnd.Instance;
				bRes = wnd.ShowDialog();
				if(bRes != null && bRes.Value) {
					CsvRemapValue = wnd.VM.Value;
				}
			}
			catch(Exception e) {
				Globals.Log.Error("WizardPageSummaryVM.CsvRemap", e);
			}
		}
		#endregion remap
	}
}
