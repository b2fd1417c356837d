/*
 * View model for a dialog that points the user to a web page for getting a spreadsheet export. OK
 * and Cancel report true or false through the CloseDialog callback, which the owning window must
 * assign before either command runs. The link command opens the address stored in the language
 * table.
 */
using MVVM.Commands;

namespace vCardWizard
{
 /// A simple hint that directs the user to visit a given URL to download an XLS.
 internal class YahooSrcHintVM : MVVM.WindowVM
    {
        private const string MODULENAME = "YahooSrcHintVM";
        private const string LANG_SECTION = "YahooSrcHintWnd";
        public System.Action<bool> CloseDialog;
        public string TEXT_TITLE { get { return GetTEXT("LID_TITLE"); } }
        /// <summary>
        /// The OK button's caption is passed as a format argument, so the label can refer to the
        /// button by its current wording.
        /// </summary>
        public string TEXT_LBL { get { return GetTEXT("LID_LBL_FORMAT", TEXT_BTN_OK); } }
        public string TEXT_DISPLAY_LNK { get { return GetTEXT("LID_DISPLAY_LNK"); } }
        public string TEXT_LNK { get { return GetTEXT("LID_LNK"); } }
        public string TEXT_BTN_OK { get { return GetTEXT("LID_BTN_OK"); } }
        public string TEXT_BTN_CANCEL { get { return GetTEXT("LID_BTN_CANCEL"); } }
        private static string GetTEXT(string sLID, params object[] args) { return Globals.Lang.GetFormText(LANG_SECTION, sLID, args); }
        public RelayCommand cmdLink { get; private set; }
        public RelayCommand cmdOK { get; private set; }
        public RelayCommand cmdCancel { get; private set; }
        public YahooSrcHintVM()
        {
            this.cmdLink = new RelayCommand(o => { Link(o); });
            this.cmdOK   = new RelayCommand(o => { OK(o); });
            this.cmdCancel = new RelayCommand(o => { Cancel(o); });
        }
        /// <summary>
        /// The address is read from the language table under LID_LNK, so it follows the active
        /// translation.
        /// </summary>
        private void Link(object o) { Globals.ShellExec(TEXT_LNK, null); }
        private void OK(object o) { this.CloseDialog(true); }
        private void Cancel(object o) { this.CloseDialog(false); }
    }
}
