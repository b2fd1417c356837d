/*
 * View model for the help dialog that opens from the login dialog's forgot-password link. It
 * serves the dialog's localized texts, two commands that each open an address taken from the
 * language resources, and a close command.
 */
using MVVM.Commands;
using MVVM;

namespace vCardWizard
{
    internal class ExchangeLoginVMFP : WindowVM
    {
        private const string MODULENAME  = "ExchangeLoginVMFP";
        private const string LANG_SECTION = "ExchangeLoginWndFP";

        public RelayCommand cmdLink2Office365Page { get; private set; }
        public RelayCommand cmdLink2MicrosoftPage { get; private set; }
        public RelayCommand cmdClose { get; private set; }

        // Configuration and setup dialog Labels
        public string TEXT_TITLE                     { get { return GetTEXT("LID_TITLE"); } }

        public string TEXT_LBL_OFFICE365             { get { return GetTEXT("LID_LBL_OFFICE365"); } }
        public string TEXT_LNK_OFFICE365_TEXT        { get { return GetTEXT("LID_LNK_OFFICE365_TEXT"); } }
        public string TEXT_LNK_OFFICE365_LINK        { get { return GetTEXT("LID_LNK_OFFICE365_LINK"); } }

        public string TEXT_LBL_MICROSOFT             { get { return GetTEXT("LID_LBL_MICROSOFT"); } }
        public string TEXT_LNK_MICROSOFT_TEXT        { get { return GetTEXT("LID_LNK_MICROSOFT_TEXT"); } }
        public string TEXT_LNK_MICROSOFT_LINK        { get { return GetTEXT("LID_LNK_MICROSOFT_LINK"); } }

        public string TEXT_BTN_CLOSE                 { get { return GetTEXT("LID_BTN_CLOSE"); } }

        private static string GetTEXT(string sLID)
        {
            return Globals.Lang.GetFormText(LANG_SECTION, sLID);
        }

        /// <summary>
        /// Close2 calls the Close delegate, which the window assigns right after construction.
        /// </summary>
        public ExchangeLoginVMFP()
        {
          cmdLink2Office365Page = new RelayCommand(Link2Office365Page);
          cmdLink2MicrosoftPage = new RelayCommand(Link2MicrosoftPage);
          cmdClose              = new RelayCommand(Close2);
        }

        private void Link2Office365Page(object o)
        {
          // The address is read from the language resources when clicked and handed to the shell,
          // so it can differ by language.
          Globals.ShellExec(TEXT_LNK_OFFICE365_LINK);
        }

        private void Link2MicrosoftPage(object o)
        {
          Globals.ShellExec(TEXT_LNK_MICROSOFT_LINK);
        }

        /// <summary>
        /// Adapts the parameterless Close delegate to the command's object parameter.
        /// </summary>
        private void Close2(object o)
        {
          Close();
        }
    }
}
