/*
 * View model for a settings dialog that picks a CSV profile, an Outlook locale and an Excel file
 * extension. Each choice is bound to a combo box through a list of items and a selected index.
 * Typed getters such as CsvType, OutlookLID and ExcelExt turn the indexes back into values and
 * fall back to defaults when an index is out of range. Select pushes saved values into the
 * indexes. OK reads the typed values and then calls the actOK callback set by the owner, while
 * Cancel closes the window. Labels come from the XlsSettingsWnd section of the language table.
 */
using System.Collections.Generic;
using JaldaRel.Licensing.Wrapper;
using MVVM.Commands;


namespace vCardWizard
{
 /// Used to configure csv languages which depend on outlook locale/format.
 internal class XlsSettingsVM : MVVM.WindowVM
    {
        private const string MODULENAME = "XlsSettingsVM";
        private const string LANG_SECTION = "XlsSettingsWnd";
        public RelayCommand cmdHelp { get; private set; }
        public RelayCommand cmdOK { get; private set; }
        public RelayCommand cmdCancel { get; private set; }
        public System.Action actOK = null;
        private WizardVM m_wizard = null;
        public CardConverter4Team.ECsvType CsvType
        { get
            {
                // Guards against the -1 start value and any stale index. Out of range yields the
                // generic profile rather than throwing.
                if (0 > m_iCsvType || m_iCsvType >= CsvType_Items.Count)
                    return CardConverter4Team.ECsvType.cenGeneric;
                return CsvType_Items[m_iCsvType].Value;
            }
        }
        public List<CsvTypeItem> CsvType_Items { get; private set; }
        /// <summary>
        /// -1 means nothing is chosen yet. The constructor keeps this value so that the first
        /// assignment through the setter counts as a change.
        /// </summary>
        int m_iCsvType = -1;
        public int CsvType_Index
        { get { return m_iCsvType; }
            set
            {
                // A value that is unchanged or out of range is ignored, so no notifications fire.
                // On a real change the dependent properties are refreshed too, since
                // OutlookLID_IsVisible is derived from CsvType.
                if (m_iCsvType != value && value >= 0 && value < CsvType_Items.Count)
                {
                    m_iCsvType = value;
                    OnPropertyChanged("CsvType_Index");
                    OnPropertyChanged("CsvEncoding_Items");
                    OnPropertyChanged("CsvEncoding_Index");
                    OnPropertyChanged("OutlookLID_IsVisible");
                }
            }
        }
        /// <summary>
        /// Index 0 of OutlookLID_Items is the English default, and index n maps to
        /// Globals.CsvLocales[n-1]. For example, index 3 returns the LID of CsvLocales[2]. Null
        /// means English, or a profile other than Outlook.
        /// </summary>
        public string OutlookLID
        { get {
                if (CsvType != CardConverter4Team.ECsvType.cenOutlook)
                    return null;
                if (OutlookLID_Index <= 0)
                    return null;
                if (OutlookLID_Index-1 >= Globals.CsvLocales.Count)
                    return null;
                return Globals.CsvLocales[OutlookLID_Index-1].LID;
            }
        }
        /// <summary>
        /// Null whenever OutlookLID is null or empty, so callers must treat null as the English
        /// default.
        /// </summary>
        public CCsvOutlookLocale OutlookLocale
        { get {
                string s = OutlookLID;
                if (string.IsNullOrEmpty(s)) return null;
                return Globals.CsvLocales.Find(s);
            }
        }
        public List<string> OutlookLID_Items { get; private set; }
        int m_iOutlookLID = -1;
        public int OutlookLID_Index
        { get { return m_iOutlookLID; }
            set
            {
                // Unlike CsvType_Index, this setter has no range check. An out-of-range value
                // surfaces later as null from the OutlookLID getter.
                if (m_iOutlookLID != value)
                {
                    m_iOutlookLID = value;
                    OnPropertyChanged("OutlookLID_Index");
                }
            }
        }
        public bool OutlookLID_IsVisible
        { get { return CsvType == CardConverter4Team.ECsvType.cenOutlook; } }
        public vCardWizard.Services.EXlsDstExt ExcelExt
        { get
            {
                // Out of range falls back to xlsx, the first item in ExcelExt_Items.
                if (0 > m_iExcelExt || m_iExcelExt >= ExcelExt_Items.Count)
                    return Services.EXlsDstExt.xlsx;
                return ExcelExt_Items[m_iExcelExt].Value;
            }
        }
        public List<ExcelExtItem> ExcelExt_Items { get; private set; }
        int m_iExcelExt = -1;
        public int ExcelExt_Index
        { get { return m_iExcelExt; }
            set
            {
                // Assigns and notifies on every set, even when the value is unchanged or out of
                // range.
                m_iExcelExt = value;
                OnPropertyChanged("ExcelExt_Index");
            }
        }
        public string TEXT_TITLE { get { return GetTEXT("LID_TITLE"); } }
        public string TEXT_LBL_CSV_TYPE { get { return GetTEXT("LID_LBL_CSV_TYPE"); } }
        public string TEXT_LBL_CSV_TYPE_DESC { get { return GetTEXT("LID_LBL_CSV_TYPE_DESC"); } }
        public static string TEXT_LBL_CSV_TYPE_OUTLOOK { get { return GetTEXT("LID_LBL_CSV_TYPE_OUTLOOK"); } }
        public static string TEXT_LBL_CSV_TYPE_GOOGLE { get { return GetTEXT("LID_LBL_CSV_TYPE_GOOGLE"); } }
        public string TEXT_LBL_EXCEL_EXT { get { return GetTEXT("LID_LBL_EXCEL_EXT"); } }
        public string TEXT_LBL_EXCEL_EXT_DESC { get { return GetTEXT("LID_LBL_EXCEL_EXT_DESC"); } }
        public static string TEXT_LBL_EXCEL_EXT__XLSX { get { return GetTEXT("LID_LBL_EXCEL_EXT__XLSX"); } }
        public static string TEXT_LBL_EXCEL_EXT__XLS { get { return GetTEXT("LID_LBL_EXCEL_EXT__XLS"); } }
        public string TEXT_BTN_HELP { get { return GetTEXT("LID_BTN_HELP"); } }
        public string TEXT_BTN_OK { get { return GetTEXT("LID_BTN_OK"); } }
        public string TEXT_BTN_CANCEL { get { return GetTEXT("LID_BTN_CANCEL"); } }
        /// <summary>
        /// Static so that the static label properties used by the conversion helpers can share it.
        /// </summary>
        private static string GetTEXT(string sLID) { return Globals.Lang.GetFormText(LANG_SECTION, sLID); }
        internal XlsSettingsVM(WizardVM wizard = null)
        {
            this.m_wizard = wizard;
            this.cmdHelp = new RelayCommand(o => { Help(o); });
            this.cmdOK = new RelayCommand(o => { OK(o); });
            this.cmdCancel = new RelayCommand(o => { Cancel(o); });
            this.CsvType_Items = new List<CsvTypeItem>();
            this.CsvType_Items.Add(new CsvTypeItem(CardConverter4Team.ECsvType.cenGeneric));
            this.CsvType_Items.Add(new CsvTypeItem(CardConverter4Team.ECsvType.cenOutlook));
            this.CsvType_Items.Add(new CsvTypeItem(CardConverter4Team.ECsvType.cenOutlookNew));
            this.OutlookLID_Items = new List<string>();
            // The English entry is inserted first, which is why locale positions are shifted by
            // one in OutlookLID and Select.
            this.OutlookLID_Items.Add(Globals.Lang.GetFormText(LANG_SECTION, "LID_OUTLOOK_LOCALE_EN"));
            for (int i = 0; i < Globals.CsvLocales.Count; i++)
                this.OutlookLID_Items.Add(Globals.CsvLocales[i].DisplayName);
            this.ExcelExt_Items = new List<ExcelExtItem>();
            this.ExcelExt_Items.Add(new ExcelExtItem(Services.EXlsDstExt.xlsx, TEXT_LBL_EXCEL_EXT__XLSX));
            this.ExcelExt_Items.Add(new ExcelExtItem(Services.EXlsDstExt.xls, TEXT_LBL_EXCEL_EXT__XLS));
            // The fields are set directly so that no notifications fire during construction.
            // m_iCsvType stays -1 so that the assignment CsvType_Index = 0 passes the setter's
            // change check and raises its notifications.
            this.m_iExcelExt = 0;
            this.m_iCsvType = -1;
            this.m_iOutlookLID = 0;
            this.CsvType_Index = 0;
        }
        public void Select(CardConverter4Team.ECsvType csvType, string outlookLID, Services.EXlsDstExt eExcelExt)
        {
            int idxType = -1;
            int idxLID = -1;
            int idxExt = -1;
            for (int i = 0; i < this.CsvType_Items.Count; i++)
            {
                if (this.CsvType_Items[i].Value == csvType)
                {
                    idxType = i;
                    break;
                }
            }
            // The locale is resolved only for the Outlook profile. For other profiles idxLID stays
            // -1 and the current locale index is left alone.
            if (csvType == CardConverter4Team.ECsvType.cenOutlook)
            { // Find outlook LID!
                idxLID = 0; // default English
                if (!string.IsNullOrEmpty(outlookLID))
                {
                    for (int i = 0; i < Globals.CsvLocales.Count; i++)
                    {
                        // Matching is case-insensitive. An unknown or empty LID leaves idxLID at
                        // 0, the English entry.
                        if (string.Compare(Globals.CsvLocales[i].LID, outlookLID, true) == 0)
                        {
                            idxLID = i+1;
                            break;
                        }
                    }
                }
            }
            for (int i = 0; i < this.ExcelExt_Items.Count; i++)
            {
                if (this.ExcelExt_Items[i].Value == eExcelExt)
                {
                    idxExt = i;
                    break;
                }
            }
            // Now set NotifyProperty indexes (update UI)
            if (idxType >= 0)
                this.CsvType_Index = idxType;
            // Any value not found in its list leaves that selection unchanged.
            if (idxLID >= 0)
                this.OutlookLID_Index = idxLID;
            if (idxExt >= 0)
                this.ExcelExt_Index = idxExt;
        }
        /// <summary>
        /// An unknown value trips a logged assertion and falls back to the enum name instead of
        /// throwing.
        /// </summary>
        public static string XlsDstExt2Str(Services.EXlsDstExt e)
        {
            switch(e)
            {
                case Services.EXlsDstExt.xlsx: return XlsSettingsVM.TEXT_LBL_EXCEL_EXT__XLSX;
                case Services.EXlsDstExt.xls  : return XlsSettingsVM.TEXT_LBL_EXCEL_EXT__XLS;
                default:
                    Globals.Log.Assert(false, "XlsSettingsVM.EXlsDstExt2Str", "0");
                    return e.ToString();
            }
        }
        public static string CsvType2String(CardConverter4Team.ECsvType e)
        {
            switch (e)
            {
                // The generic profile is labelled with the Google text. cenOutlookNew takes its
                // label from the shared language table rather than this dialog's section.
                case CardConverter4Team.ECsvType.cenGeneric: return XlsSettingsVM.TEXT_LBL_CSV_TYPE_GOOGLE;
                case CardConverter4Team.ECsvType.cenOutlook: return XlsSettingsVM.TEXT_LBL_CSV_TYPE_OUTLOOK;
                case CardConverter4Team.ECsvType.cenOutlookNew: return Globals.Lang.TEXT_CSV_PROFILE_TO_OUTLOOK_365;
                default:
                    Globals.Log.Assert(false, "XlsSettingsVM.CsvType2String", "0");
                    return e.ToString();
            }
        }
        private void OK(object o)
        {
            // The three getters are read inside try to check that they can be evaluated. If one
            // throws, the error is logged and actOK is not called, so the dialog stays open.
            try
            {
                var x = this.CsvType;
                var y = this.OutlookLID;
                var z = this.ExcelExt;
            }
            catch(System.Exception ex)
            {
                Globals.Log.Error("XlsSettingsVM.OK", ex);
                return;
            }
            // The owner must set actOK before the OK command runs. This method does not close the
            // window itself.
            this.actOK();
        }
        private void Cancel(object o) { this.Close(); }
        private void Help(object o)
        { ((CLib4Team)Globals.Lib4Team).ShowContextHelp("Other_options.htm"); }

        #region --- inner class to display the list in wpf combobox:
        /// <summary>
        /// Item shown in the CSV profile combo box. Its display text comes from
        /// CsvTools.CsvType2String, not from this class's own CsvType2String.
        /// </summary>
        public class CsvTypeItem
        { public CardConverter4Team.ECsvType Value { get; private set; }
            public string DisplayName { get; private set; }
            internal CsvTypeItem(CardConverter4Team.ECsvType value)
            { this.Value = value;
                this.DisplayName = vCardWizard.CsvMapping.CsvTools.CsvType2String(value);
            }
        }
        /// <summary>
        /// Unlike CsvTypeItem, the display text is passed in by the caller.
        /// </summary>
        public class ExcelExtItem
        { public Services.EXlsDstExt Value { get; private set; }
            public string DisplayName { get; private set; }
            public ExcelExtItem(Services.EXlsDstExt value, string displayname)
            { this.Value = value; this.DisplayName = displayname; }
        }
        #endregion --- inner class to display the list in wpf combobox
    } //class
} //ns
