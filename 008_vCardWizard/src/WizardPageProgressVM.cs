/*
 * The last page: runs the transfer that the summary set up, shows its state, progress and
 * statistics, and cancels it on Cancel. The summary's settings for the destination are handed to
 * the destination service before it imports.
 */
using System;
using System.Linq;
using System.Windows.Threading;
using MVVM.Commands;
using vCardWizard.Services;
using vCardWizard.ServicesVM;

namespace vCardWizard
{
    class WizardPageProgressVM : WizardPageVM
    {
        private const string MODULENAME = "WizardPageProgressVM";
        private const string LANG_SECTION = "WizardPageProgressCtl";

        private WizardTransfer m_transfer;
        private double m_dblProgress;

        public override bool IsBackVisible { get { return false; } set { } }
        public override bool IsCancelVisible { get { return true; } set { } }
        public override bool IsMinimizeVisible { get { return IsRunning; } set { } }
        public override bool IsRecommendVisible { get { return false; } set { } }
        public override bool IsNextVisible { get { return false; } set { } }

        public override EWizardPage BackPage { get { return EWizardPage.None; } }
        public override EWizardPage ThisPage { get { return EWizardPage.Progress; } }
        public override EWizardPage NextPage { get { return EWizardPage.None; } }

        public static string TEXT_TITLE { get { return GetTEXT("LID_TITLE"); } }
        public string TEXT_LBL_TOP { get { return GetTEXT("LID_LBL_TOP"); } }
        public string TEXT_BTN_PRO { get { return GetTEXT("LID_BTN_PRO"); } }

        private static string GetTEXT(string sLID, params object[] args) { return Globals.Lang.GetFormText(LANG_SECTION, sLID, args); }

        public RelayCommand ProLimitsCommand { get; private set; }

        internal WizardPageProgressVM(WizardVM wizard) : base(wizard)
        {
            ProLimitsCommand = new RelayCommand(o => new ProLimitsWnd(true) { Owner = WizardWnd.Instance }.ShowDialog());
        }

        public EOverallProgressState State { get { return m_transfer == null ? EOverallProgressState.NotStarted : m_transfer.State; } }

        public bool IsRunning { get { return (State & EOverallProgressState._FlagRunning) != 0; } }

        /// <summary> Part done of the current step, 0 to 100. </summary>
        public double Progress { get { return m_dblProgress; } }

        public bool IsFreeLimitVisible { get { return m_transfer != null && m_transfer.SkippedByCap > 0; } }

        public string StatsText
        {
            get
            {
                if (m_transfer == null)
                    return string.Empty;
                WizardService.StatsImport oImport = m_transfer.Destination.ImportStats;
                string s = GetTEXT("LID_LBL_STATS_EXPORT_FORMAT", m_transfer.Exported);
                if (m_transfer.SkippedByCap > 0)
                    s += Environment.NewLine + GetTEXT("LID_LBL_STATS_FREE_FORMAT", m_transfer.SkippedByCap, WizardService.MAX_CONTACTS_TO_FREE_TRANSFER);
                if ((State & EOverallProgressState._FlagFinished) != 0)
                    s += Environment.NewLine + GetTEXT("LID_LBL_STATS_IMPORT_FORMAT", oImport.Imported, oImport.Skipped + oImport.SkippedDups, oImport.Errors);
                return s;
            }
        }

        public override void OnPageEnter()
        {
            var summary = (WizardPageSummaryVM)m_wizard.Pages[EWizardPage.Summary];
            WizardServiceVM dst = m_wizard.DestinationServices.First(s => s.DstCheckedInner);
            ApplySummarySettings(dst.Service, summary);
            if (dst.Service is WizardServiceTableFiles table)
                table.HandOver = summary.CsvRemapValue ? arFiles => m_wizard.ShowCsvWizard(arFiles[0]) : (Action<string[]>)null;

            m_transfer = new WizardTransfer(m_wizard.SourceServices.Where(s => s.SrcChecked).Select(s => s.Service), dst.Service)
            {
                CardVersion = summary.CardVersion,
                SourceEncoding = summary.GetEncoding4Sources(),
                DR = summary.DR,
            };
            m_transfer.StateChanged += t => Refresh();
            m_transfer.Progress += OnProgress;

            // started once the page is shown; the services pump the window's messages while they work
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => m_transfer.Run()), DispatcherPriority.Background);
        }

        private void OnProgress(WizardService service, double dblProgress)
        {
            m_dblProgress = Math.Max(0, Math.Min(100, dblProgress * 100));
            OnPropertyChanged("Progress");
            System.Windows.Forms.Application.DoEvents();
        }

        private void Refresh()
        {
            foreach (string sName in new[] { "State", "IsRunning", "IsMinimizeVisible", "StatsText", "IsFreeLimitVisible" })
                OnPropertyChanged(sName);
        }

        /// <summary> While the transfer runs, Cancel stops it and the window stays. </summary>
        public override bool CanClose()
        {
            if (!IsRunning)
                return true;
            m_transfer.Cancel();
            return false;
        }

        private static void ApplySummarySettings(WizardService dst, WizardPageSummaryVM summary)
        {
            if (dst is WizardServiceVcf vcf)
            {
                vcf.ImportVersion = summary.CardVersion;
                vcf.ImportEncoding = summary.Encoding;
            }
            else if (dst is WizardServiceCsv csv)
            {
                csv.CsvType = summary.CsvType;
                csv.OutlookLID = summary.CsvOutlookLocaleID;
                csv.ImportEncoding = summary.Encoding;
            }
            else if (dst is WizardServiceXls xls)
            {
                xls.CsvType = summary.CsvType;
                xls.OutlookLID = summary.CsvOutlookLocaleID;
                xls.ExcelExt = summary.ExcelExt;
            }
        }
    }
}
