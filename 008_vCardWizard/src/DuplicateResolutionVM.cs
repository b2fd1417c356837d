/*
 * The choice of what a transfer does with contacts that the destination already holds: keep the
 * newest, transfer all, or skip the duplicates. Skipping is not offered for file destinations,
 * which only keep the newest or write all.
 */
using System;
using MVVM;
using MVVM.Commands;

namespace vCardWizard
{
    class DuplicateResolutionVM : WindowVM
    {
        private const string LANG_SECTION = "DuplicateResolutionWnd";

        private EDuplicateResolution m_eDR;
        private readonly EWizardService m_eDstService;

        public Action OkAction;
        public RelayCommand OKCommand { get; private set; }
        public RelayCommand CancelCommand { get; private set; }

        internal DuplicateResolutionVM(EDuplicateResolution eDR, EWizardService eDstService)
        {
            m_eDstService = eDstService;
            m_eDR = (eDR == EDuplicateResolution.DoNotImport && !IsDoNotImportVisible) ? EDuplicateResolution.KeepNewest : eDR;
            OKCommand = new RelayCommand(o => OkAction());
            CancelCommand = new RelayCommand(o => Close());
        }

        public EDuplicateResolution DR
        {
            get { return m_eDR; }
            set
            {
                m_eDR = value;
                OnPropertyChanged("DR");
                OnPropertyChanged("IsKeepNewest");
                OnPropertyChanged("IsTransferAll");
                OnPropertyChanged("IsDoNotImport");
            }
        }

        public bool IsKeepNewest { get { return DR == EDuplicateResolution.KeepNewest; } set { if (value) DR = EDuplicateResolution.KeepNewest; } }
        public bool IsTransferAll { get { return DR == EDuplicateResolution.TransferAll; } set { if (value) DR = EDuplicateResolution.TransferAll; } }
        public bool IsDoNotImport { get { return DR == EDuplicateResolution.DoNotImport; } set { if (value && IsDoNotImportVisible) DR = EDuplicateResolution.DoNotImport; } }

        /// <summary> File destinations (vCard, CSV, Excel) can't skip duplicates. </summary>
        public bool IsDoNotImportVisible
        {
            get
            {
                return m_eDstService != EWizardService.Vcf && m_eDstService != EWizardService.Csv
                    && m_eDstService != EWizardService.CsvRemap && m_eDstService != EWizardService.Xls;
            }
        }

        private static string GetTEXT(string sLID) { return Globals.Lang.GetFormText(LANG_SECTION, sLID); }

        public string TEXT_TITLE { get { return GetTEXT("LID_TITLE"); } }
        public string TEXT_LBL_TOP { get { return GetTEXT("LID_LBL_TOP"); } }
        public string TEXT_KEEP_NEWEST { get { return Globals.Lang.TEXT_DR_KEEP_NEWEST; } }
        public string TEXT_TRANSFER_ALL { get { return Globals.Lang.TEXT_DR_TRANSFER_ALL; } }
        public string TEXT_SKIP_DUPLICATES { get { return Globals.Lang.TEXT_DR_SKIP_DUPLICATES; } }
        public string TEXT_BTN_OK { get { return GetTEXT("LID_BTN_OK"); } }
        public string TEXT_BTN_CANCEL { get { return GetTEXT("LID_BTN_CANCEL"); } }
    }
}
