/*
 * Screen model for the CSV output settings dialog, holding the chosen field separator and text
 * code page. Each setting is a fixed list plus a selected index. The string and int properties
 * read the entry at that index, falling back to a comma or 65001 when it is out of range. Writing
 * a value searches the list for a match. Callers may add the system code page or an Outlook locale
 * code page at the front of the encoding list.
 */
using CardConverter4Team;
using MVVM;
using MVVM.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace vCardWizard.CsvMapping
{
    /// <summary>
    /// Provides logic for the csv settings page
    /// </summary>
    internal class SettingsVM : WindowVM
    {
        #region Globals

        const string MODULENAME = "SettingsVM";
        const string LANG_SECTION ="CsvMappingSettingsWnd";

        #endregion

        #region Custom Types

        /// <summary>
        /// One separator choice; IsSystem is computed once, at construction, by comparing Value
        /// with the separator string passed in.
        /// </summary>
        public class CSeparator
        {
            public string  Value { get; private set; }
            public string  DisplayName { get; private set; }
            public bool IsSystem { get; private set; }
            public CSeparator(string value, string name, string sSystemSeparator )
            {
                this.Value = value;
                // Example: if the system separator string is ";", only the semicolon entry gets
                // IsSystem set to true.
                this.IsSystem = this.Value==sSystemSeparator;
                this.DisplayName = name;
            }
        }

        /// <summary>
        /// One encoding choice, pairing a Windows code page number with the text shown for it.
        /// </summary>
        public class CCodepage
        {
            public Int32 Value { get; private set; }
            public string DisplayName { get; private set; }
            public CCodepage(int codepage, string displayname)
            {
                Value = codepage; 
                DisplayName = displayname;
            }
        }

        #endregion

        #region Properties

        #region Helpers

        public Action OKAction              = null;
        public string TEXT_TITLE           { get { return GetTEXT("LID_TITLE"             ); } }

        public string TEXT_LBL_DST_SEPARATOR { get { return GetTEXT("LID_LBL_DST_SEPARATOR"); } }
        public string TEXT_SEPARATOR_COMMA   { get { return GetTEXT("LID_SEPARATOR_COMMA"  ); } }
        public string TEXT_SEPARATOR_SEMICOLON { get {  return GetTEXT("LID_SEPARATOR_SEMICOLON" ); } }
        public string TEXT_SEPARATOR_TAB     { get { return GetTEXT("LID_SEPARATOR_TAB"    ); } }

        public string TEXT_LBL_DST_ENCODING       { get { return GetTEXT("LID_LBL_DST_ENCODING"    ); } }
        
        public string TEXT_BTN_OK               { get { return GetTEXT("LID_BTN_OK"            ); } }
        public string TEXT_BTN_CANCEL           { get { return GetTEXT("LID_BTN_CANCEL"        ); } }
        

        /// <summary>
        /// Looks the text up in the CsvMappingSettingsWnd section on every read, so the TEXT_
        /// properties follow the current language whenever the view reads them again.
        /// </summary>
        static string GetTEXT(string sLID) { return Globals.Lang.GetFormText(LANG_SECTION, sLID); }

        /// <summary>
        /// -1 means no selection; the constructor sets it to 0.
        /// </summary>
        private int m_iSeparator = -1;

        #endregion

        #region public  

        /// <summary>
        /// The setter ignores SetDstSeparator's result, so assigning a value that is not in the
        /// list leaves the selection unchanged. Change notification is raised only for
        /// DstSeparatorsIndex.
        /// </summary>
        public string DstSeparator { get { return GetDstSeparator() ; } set { SetDstSeparator( value ) ; } }
        public List<CSeparator> DstSeparators { get; private set; }
        public int DstSeparatorsIndex { get { return m_iSeparator; } set { m_iSeparator = value; OnPropertyChanged("DstSeparatorsIndex"); } }

        /// <summary>
        /// Same pattern for encodings: a code page that is not in DstCodepages is dropped without
        /// notice.
        /// </summary>
        public int DstCodepage { get { return GetDstCodepage(); } set { SetDstCodepage( value ); } }
        public List<CCodepage> DstCodepages { get; private set; }
        public int DstCodepagesIndex { get { return  m_iDstCodepage; } set { m_iDstCodepage = value; OnPropertyChanged("DstCodepagesIndex"); } }

      

        public bool IsMappingConflict { get { return false; } }

        #endregion

        #region private
        public RelayCommand OKCommand { get; private set; }
        public RelayCommand CancelCommand { get; private set; }
        private int m_iDstCodepage = -1;

        #endregion 

        #endregion

        #region Constructor & Maintenance

        internal SettingsVM()
        {
            // Read once, so IsSystem reflects the system separator at the time the dialog is
            // built.
            var defaultSystemSeparator = CsvTools.SystemSeparator.ToString();
            OKCommand     = new RelayCommand ( OK) ;
            CancelCommand = new RelayCommand ( Cancel) ;

            //  set target CSV-Separator
            DstSeparators = new List<CSeparator>();
            // Display names are fetched here, so the separator entries keep the language that was
            // active at construction.
            DstSeparators.Add(new CSeparator(",", TEXT_SEPARATOR_COMMA, defaultSystemSeparator));
            DstSeparators.Add(new CSeparator(";", TEXT_SEPARATOR_SEMICOLON, defaultSystemSeparator));
            DstSeparators.Add(new CSeparator("\t", TEXT_SEPARATOR_TAB, defaultSystemSeparator));
            // default value	
            DstSeparatorsIndex = 0;


            //  set target CSV-Encoding				
            DstCodepages = new List<CCodepage>();
            // 65001, 1200 and 1201 are the Windows code pages for UTF-8, UTF-16 little-endian and
            // UTF-16 big-endian, matching the display texts.
            DstCodepages.Add(new CCodepage(65001, Globals.Lang.TEXT_CSV_ENCODING_UFT8));
            DstCodepages.Add(new CCodepage(1200, Globals.Lang.TEXT_CSV_ENCODING_UFT16LE));
            DstCodepages.Add(new CCodepage(1201, Globals.Lang.TEXT_CSV_ENCODING_UFT16BE));
            // default value
            DstCodepagesIndex = 0;
        }

        #endregion       

        #region Member Implementations

        private string GetDstSeparator()
        {
            // An out-of-range index, such as the initial -1, yields a comma.
            if (DstSeparatorsIndex < 0 || DstSeparatorsIndex >= DstSeparators.Count)
                return ",";
            return DstSeparators[DstSeparatorsIndex].Value;
        }

        private bool SetDstSeparator(string sSeparator)
        {
            for (int i = 0; i < DstSeparators.Count; i++)
                if (DstSeparators[i].Value == sSeparator)
                {
                  DstSeparatorsIndex = i;
                  return true;
                }
            return false;
        }

        private int GetDstCodepage()
        {
            if (DstCodepagesIndex < 0 || DstCodepagesIndex >= DstCodepages.Count)
                return 65001;
            return DstCodepages[DstCodepagesIndex].Value;
        }

        private bool SetDstCodepage(int nCodepage)
        {
            // Returns false and keeps the current selection when the code page is not listed.
            int i = FindDstCodepageIndex(nCodepage);
            if (i >= 0)
            {
                this.DstCodepagesIndex = i;
                return true;
            }
            return false;
        }

        private int FindDstCodepageIndex(int nCodepage)
        {
            for (int i = 0; i < DstCodepages.Count; i++)
            {
                if (DstCodepages[i].Value == nCodepage)
                    return i;
            }
            return -1;
        }


        public void DstCodepages_InsertSystem()
        {
            // Encoding.Default is the machine's ANSI code page. It is added at position 0 unless
            // that number is already listed.
            this.DstCodepages_Insert(0, System.Text.Encoding.Default.CodePage, Globals.Lang.TEXT_CSV_ENCODING_SYSTEM);
        }

        public void DstCodepages_InsertOutlook(string sLID)
        {
            // Does nothing when no CSV locale matches the given identifier.
            CCsvOutlookLocale c = Globals.CsvLocales.Find(sLID);
            if (c != null)
                DstCodepages_Insert(0, c.Codepage, c.CodepageDisplayName);
        }

        private void DstCodepages_Insert(int iPos, int nCodepage, string sDisplayname)
        {
            // Duplicates are skipped by code page number, and a negative position appends. The
            // selected index is not moved, so inserting at 0 makes index 0 point at the new entry.
            if (this.FindDstCodepageIndex(nCodepage) < 0)
                DstCodepages.Insert(iPos < 0 ? DstCodepages.Count : iPos, new CCodepage(nCodepage, sDisplayname));
        }

        /// <summary>
        /// SettingsWnd assigns this to the window's Close. Cancel calls it directly, so the dialog
        /// result stays unset.
        /// </summary>
        public Action Close;

        private void OK(object o)
        {
            // OKAction is SettingsWnd.OK, which sets DialogResult to true and then closes the
            // window.
            this.OKAction();
        }

        private void Cancel(object o)
        {
            this.Close();
        }

        #endregion

    }
}
