/*
 * Backs a settings window where the user picks a CSV type, an Outlook locale and a text codepage,
 * with each choice depending on the one before. Changing the CSV type or the locale rebuilds the
 * first codepage entry and resets the codepage selection to a default from CsvTools. The selection
 * is kept as three indexes into lists built in the constructor. Select restores an earlier choice
 * in the same order the user would make it, and the OK command hands control to the caller through
 * the actOK callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using MVVM;
using MVVM.Commands;

using CardConverter4Team;
using JaldaRel.Licensing.Wrapper;
using vCardWizard.CsvMapping;

namespace vCardWizard
{
    /// <summary>
    /// Exposes list indexes for binding, and typed values (CsvType, OutlookLID, Codepage) derived
    /// from them for the caller to read after OK.
    /// </summary>
    internal class CsvSettingsVM : WindowVM
    {
        #region Properties

        private const string MODULENAME = "CsvSettingsVM";
        private const string LANG_SECTION = "CsvSettingsWnd";

        /// <summary>
        /// Stored from the constructor argument, which may be null.
        /// </summary>
        private WizardVM m_wizard;

        #region Commands

        public RelayCommand cmdHelp { get; private set; }
        public RelayCommand cmdOK { get; private set; }
        public RelayCommand cmdCancel { get; private set; }

        #endregion

        #region Creation of categories

        public bool SaveHeaders { get; set; }

        #endregion

        #region CSV types (Google, Outlook, Outlook365)

        /// <summary>
        /// Falls back to Google whenever the index is out of range, which includes the -1 the
        /// constructor sets before choosing the first type.
        /// </summary>
        public ECsvType CsvType
        {
            get
            {
                if ((m_iCsvType < 0) || (m_iCsvType >= CsvTypes.Count))
                {
                    return ECsvType.Google;
                }
                return CsvTypes[m_iCsvType].Value;
            }
        }

        public List<CCsvType> CsvTypes { get; private set; }

        private int m_iCsvType;

        /// <summary>
        /// Ignores indexes outside CsvTypes and repeated values, so a rejected set raises no
        /// notifications and leaves the codepage selection untouched.
        /// </summary>
        public int CsvTypesIndex
        {
            get { return m_iCsvType; }
            set
            {
                if ((m_iCsvType != value) && (value >= 0 && value < CsvTypes.Count))
                {
                    m_iCsvType = value;
                    // Refresh must come before SetDefault, because the default is looked up in the
                    // list that Refresh may have just rebuilt.
                    Codepages_Refresh();
                    Codepages_SetDefault();
                    OnPropertyChanged("CsvTypesIndex");
                    OnPropertyChanged("CsvEncodingItems");
                    OnPropertyChanged("CsvEncodingIndex");
                    OnPropertyChanged("OutlookLIDsIsVisible");
                }
            }
        }

        #endregion

        #region Outlook locales (en, de, cs, 1029, en-gb)

        public string OutlookLID
        {
            get
            {
                // OutlookLIDs has one extra leading entry, so list index i maps to CsvLocales[i -
                // 1]; index 0 and any non-Outlook type give null.
                if ((CsvType == ECsvType.Outlook) && (OutlookLIDsIndex - 1 >= 0) && (OutlookLIDsIndex - 1 < Globals.CsvLocales.Count))
                {
                    return Globals.CsvLocales[OutlookLIDsIndex - 1].LID;
                }
                return null;
            }
        }

        public CCsvOutlookLocale OutlookLocale
        {
            get
            {
                string sLID = OutlookLID;
                if (!string.IsNullOrEmpty(sLID))
                {
                    return Globals.CsvLocales.Find(sLID);
                }
                return null;
            }
        }

        /// <summary>
        /// Display strings for the locale combo: one language-text entry first, then one
        /// DisplayName for each entry of Globals.CsvLocales, in the same order.
        /// </summary>
        public List<string> OutlookLIDs { get; private set; }

        private int m_iOutlookLID;

        /// <summary>
        /// Has no range check; OutlookLID turns an out-of-range index into null.
        /// </summary>
        public int OutlookLIDsIndex
        {
            get { return m_iOutlookLID; }
            set
            {
                if (m_iOutlookLID != value)
                {
                    m_iOutlookLID = value;
                    Codepages_Refresh();
                    Codepages_SetDefault();
                    OnPropertyChanged("OutlookLIDsIndex");
                }
            }
        }

        public bool OutlookLIDsIsVisible { get { return this.CsvType == ECsvType.Outlook; } }

        #endregion

        #region Codepages

        /// <summary>
        /// Falls back to 65001 when nothing valid is selected, for example while the index is -1 or
        /// after Select stores a codepage that is not in the list.
        /// </summary>
        public int Codepage {
            get
            {
                if ((m_iCodepage < 0) || (m_iCodepage >= Codepages.Count))
                {
                    return 65001;
                }
                return Codepages[m_iCodepage].Value;
            }
        }

        /// <summary>
        /// Starts with 65001, 1200 and 1201; Codepages_Refresh then keeps one more entry at the
        /// front, so the list holds four items after the constructor.
        /// </summary>
        public ObservableCollection<CCodepage> Codepages { get; private set; }

        private int m_iCodepage;

        /// <summary>
        /// Accepts any value, including -1 from Codepages_FindIndex; Codepage turns such a value
        /// into 65001.
        /// </summary>
        public int CodepagesIndex
        {
            get
            {
                return m_iCodepage;
            }
            set
            {
                m_iCodepage = value;
                OnPropertyChanged("CodepagesIndex");
            }
        }

        #endregion

        #region Save to single file

        public Visibility SaveToSingleFile_Visibility
        {
            get { return Globals.Options.IsDebug ? Visibility.Visible : Visibility.Collapsed; }
        }

        private bool m_bSave2SingleFile;

        /// <summary>
        /// Outside debug mode the stored value is ignored and the result is always true, matching
        /// the checkbox being collapsed.
        /// </summary>
        public bool SaveToSingleFile
        {
            get { return Globals.Options.IsDebug ? m_bSave2SingleFile : true; }
            set
            {
                m_bSave2SingleFile = value;
                OnPropertyChanged("SaveToSingleFile");
            }
        }

        #endregion

        #region Labels

        public string TEXT_TITLE                { get { return GetTEXT("LID_TITLE"); } }

        public string TEXT_LBL_CSV_TYPE         { get { return GetTEXT("LID_LBL_CSV_TYPE"); } }
        public string TEXT_LBL_CSV_TYPE_DESC    { get { return GetTEXT("LID_LBL_CSV_TYPE_DESC"); } }
        public static string TEXT_LBL_CSV_TYPE_OUTLOOK  { get { return GetTEXT("LID_LBL_CSV_TYPE_OUTLOOK"); } } 
        public static string TEXT_LBL_CSV_TYPE_GOOGLE   { get { return GetTEXT("LID_LBL_CSV_TYPE_GOOGLE"); } }

        public string TEXT_LBL_ENCODING         { get { return GetTEXT("LID_LBL_ENCODING"); } }
        public string TEXT_LBL_ENCODING_DESC    { get { return GetTEXT("LID_LBL_ENCODING_DESC"); } }
        public string TEXT_CHK_SAVE_HEADERS     { get { return GetTEXT("LID_CHK_SAVE_HEADERS"); } }
        public string TEXT_CHK_SAVE_TO_SINGLE_FILE { get { return GetTEXT("LID_CHK_SAVE_TO_SINGLE_FILE"); } }

        public string TEXT_BTN_HELP             { get { return GetTEXT("LID_BTN_HELP"); } }
        public string TEXT_BTN_OK               { get { return GetTEXT("LID_BTN_OK"); } }
        public string TEXT_BTN_CANCEL           { get { return GetTEXT("LID_BTN_CANCEL"); } }

        /// <summary>
        /// Static so the static label properties can use it; every label is read from the same
        /// LANG_SECTION.
        /// </summary>
        private static string GetTEXT(string sLID)
        {
            return Globals.Lang.GetFormText(LANG_SECTION, sLID);
        }

        #endregion
        #endregion

        #region Constructor and Destructor

        internal CsvSettingsVM(WizardVM wizard = null)
        {
            m_wizard = wizard;

            // Commands
            cmdHelp = new RelayCommand(Help);
            cmdOK = new RelayCommand(OK);
            cmdCancel = new RelayCommand(Cancel);

            // CSV types
            CsvTypes = new List<CCsvType>();
            CsvTypes.Add(new CCsvType(ECsvType.Google));
            CsvTypes.Add(new CCsvType(ECsvType.Outlook));
            CsvTypes.Add(new CCsvType(ECsvType.Outlook365));
            // Starting at -1 makes the later CsvTypesIndex = 0 differ from the stored value, so
            // the setter runs and fills the first codepage entry.
            m_iCsvType = -1;

            // Outlook locales
            OutlookLIDs = new List<string>();
            OutlookLIDs.Add(Globals.Lang.GetFormText(LANG_SECTION, "LID_OUTLOOK_LOCALE_EN"));
            for (int i = 0; i < Globals.CsvLocales.Count; ++i)
            {
                OutlookLIDs.Add(Globals.CsvLocales[i].DisplayName);
            }
            m_iOutlookLID = 0;

            // Codepages
            Codepages = new ObservableCollection<CCodepage>();
            Codepages.Add(new CCodepage(65001, Globals.Lang.TEXT_CSV_ENCODING_UFT8));
            Codepages.Add(new CCodepage(1200, Globals.Lang.TEXT_CSV_ENCODING_UFT16LE));
            Codepages.Add(new CCodepage(1201, Globals.Lang.TEXT_CSV_ENCODING_UFT16BE));
            m_iCodepage = -1;

            m_bSave2SingleFile = true;

            // Must come last, because the setter reads CsvTypes, OutlookLIDs and Codepages, which
            // all have to exist first.
            CsvTypesIndex = 0;
        }

        #endregion

        #region Codepage settings

        /// <summary>
        /// Keeps a single variable entry at index 0: 0 for non-Outlook types or when no locale is
        /// chosen, otherwise the locale's codepage. Example: the first call sees 65001 at index 0
        /// and inserts the entry for 0, giving four items. A later Outlook locale with another
        /// codepage removes that entry and inserts its own. Errors are logged, not thrown.
        /// </summary>
        private void Codepages_Refresh()
        {
            try
            {
                int iCodepage = 0;
                if (CsvType == ECsvType.Outlook)
                {
                    var loc = OutlookLocale;
                    if (loc != null)
                    {
                        iCodepage = loc.Codepage;
                    }
                }
                if (Codepages[0].Value != iCodepage)
                {
                    // Only a list of four already holds an inserted entry; on the first call the
                    // count is three and nothing is removed.
                    if (Codepages.Count == 4)
                    {
                        Codepages.RemoveAt(0);
                    }
                    Codepages.Insert(0, new CCodepage(iCodepage, Globals.CsvEncodings.FromRealCodepage(iCodepage).DisplayName));
                }
            }
            catch (Exception ex)
            {
                Globals.Log.Error(".Codepages_Refresh", ex);
            }
        }

        private void Codepages_SetDefault()
        {
            try
            {
                // An unknown default maps to index 0, the entry Codepages_Refresh just placed at
                // the front.
                int iDefCodepage = CsvTools.GetDefaultCodepage(CsvType, OutlookLocale);
                int iIndex = Codepages_FindIndex(iDefCodepage);
                CodepagesIndex = (iIndex >= 0 ? iIndex : 0);
            }
            catch (Exception ex)
            {
                Globals.Log.Error(".Codepages_SetDefault", ex);
            }
        }

        /// <summary>
        /// Returns the first index whose Value matches, or -1 when none does.
        /// </summary>
        private int Codepages_FindIndex(int codepage)
        {
            try
            {
                for (int i = 0; i < Codepages.Count; ++i)
                {
                    if (Codepages[i].Value == codepage)
                    {
                        return i;
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.Log.Error(".Codepages_FindIndex", ex);
            }
            return -1;
        }

        #endregion

        #region Select

        /// <summary>
        /// Returns false without changing anything when csvType is not in CsvTypes. For Outlook, a
        /// missing or unmatched LID picks the leading locale entry (index 0), and matching ignores
        /// case; for other types the locale index is left as it is. Example: an LID equal to
        /// CsvLocales[2].LID sets OutlookLIDsIndex to 3.
        /// </summary>
        public bool Select(ECsvType csvType, string outlookLID, int codepage)
        {
            int iIdxCsv = -1;
            int iIdxOutlook = -1;
            for (int i = 0; i < CsvTypes.Count; ++i)
            {
                if (CsvTypes[i].Value == csvType)
                {
                    iIdxCsv = i;
                    break;
                }
            }
            if (csvType == ECsvType.Outlook)
            {
                iIdxOutlook = 0;
                if (!string.IsNullOrEmpty(outlookLID))
                {
                    for (int i = 0; i < Globals.CsvLocales.Count; ++i)
                    {
                        if (string.Compare(Globals.CsvLocales[i].LID, outlookLID, true) == 0)
                        {
                            iIdxOutlook = i + 1;
                            break;
                        }
                    }
                }
            }

            if (iIdxCsv < 0)
            {
                return false;
            }
            // Order matters: the type and then the locale each reset the codepage default, so the
            // requested codepage is applied last to win over them.
            CsvTypesIndex = iIdxCsv;
            if (iIdxOutlook >= 0)
            {
                OutlookLIDsIndex = iIdxOutlook;
            }
            // A codepage not found in the list briefly stores -1 before the default is chosen
            // instead.
            CodepagesIndex = Codepages_FindIndex(codepage);
            if (CodepagesIndex < 0)
            {
                Codepages_SetDefault();
            }
            return true;
        }

        #endregion

        #region CSV type description

        /// <summary>
        /// Unlike CCsvType, which takes its text from CsvTools, this uses this window's own labels
        /// for Google and Outlook and returns "Unknown" for other values.
        /// </summary>
        public static string CsvType2String(ECsvType eType)
        {
            switch (eType)
            {
                case ECsvType.Google:     return TEXT_LBL_CSV_TYPE_GOOGLE;
                case ECsvType.Outlook:    return TEXT_LBL_CSV_TYPE_OUTLOOK;
                case ECsvType.Outlook365: return Globals.Lang.TEXT_CSV_PROFILE_TO_OUTLOOK_365;
                default:                  return "Unknown";
            }
        }

        /// <summary>
        /// Pairs an ECsvType with the display text shown in the type combo.
        /// </summary>
        public class CCsvType
        {
            #region Properties

            public ECsvType Value { get; private set; }
            public string DisplayName { get; private set; }

            #endregion

            #region Constructor

            internal CCsvType(ECsvType value)
            {
                Value = value;
                DisplayName = CsvTools.CsvType2String(value);
            }

            #endregion
        }

        /// <summary>
        /// Pairs a codepage number with its display text; both are fixed after construction.
        /// </summary>
        public class CCodepage
        {
            #region Constructor

            public CCodepage(int codepage, string displayname)
            {
                Value = codepage;
                DisplayName = displayname;
            }

            #endregion

            #region Properties

            public int Value { get; private set; }
            public string DisplayName { get; private set; }

            #endregion
        }

        #endregion
        #region Actions

        /// <summary>
        /// Callback the window owner assigns and OK invokes.
        /// </summary>
        public Action actOK;

        #endregion

        #region Command implementations

        private void OK(object o)
        {
            try
            {
                ECsvType eType = CsvType;
                int iCodepage = Codepage;
                string sOutlookLID = OutlookLID;
            }
            catch (Exception ex)
            {
                Globals.Log.Error("CsvSettingsVM.OK", ex);
                return;
            }

            // Reached only when reading the three values threw nothing; after a logged error the
            // callback is skipped and the window stays open.
            actOK.Invoke();
        }

        /// <summary>
        /// Calls the inherited Close without invoking actOK.
        /// </summary>
        private void Cancel(object o)
        {
            Close();
        }

        /// <summary>
        /// Opens a fixed page of the context help.
        /// </summary>
        private void Help(object o)
        {
            Globals.Lib4Team.ShowContextHelp("Other_options.htm");
        }

        #endregion
    }
}
