/*
 * Backs a hint dialog with three commands. One opens a link whose text comes from the language
 * file, and the other two end the dialog with true or false through the CloseDialog delegate that
 * the window sets. All displayed texts come from this dialog's language section.
 */
using System;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;

using CardDav4Team;
using MVVM;
using MVVM.Commands;

namespace vCardWizard
{
    /// <summary> DataContext class of the LinkedInSrcHintWnd dialog. </summary>
    internal class LinkedInSrcHintVM : MVVM.WindowVM
    {
        private const string MODULENAME = "LinkedInSrcHintVM";
        private const string LANG_SECTION = "LinkedInSrcHintWnd";

        public Action<bool> CloseDialog;


        #region language

        public string TEXT_TITLE { get { return GetTEXT("LID_TITLE"); } }

        /// <summary>
        /// The label text is a format string that receives the OK button's text as its argument.
        /// </summary>
        public string TEXT_LBL { get { return GetTEXT("LID_LBL_FORMAT", TEXT_BTN_OK); } }
        public string TEXT_DISPLAY_LNK { get { return GetTEXT("LID_DISPLAY_LNK"); } }
        public string TEXT_LNK { get { return GetTEXT("LID_LNK"); } }

        public string TEXT_BTN_OK { get { return GetTEXT("LID_BTN_OK"); } }
        public string TEXT_BTN_CANCEL { get { return GetTEXT("LID_BTN_CANCEL"); } }
        #endregion


        private static string GetTEXT(string sLID, params object[] args)
        {
            return Globals.Lang.GetFormText(LANG_SECTION, sLID, args);
        }


        public RelayCommand cmdLink { get; private set; }
        public RelayCommand cmdOK { get; private set; }
        public RelayCommand cmdCancel { get; private set; }


        /// <summary> Constructor initializes ViewModel for LinkedInSrcHintWnd dialog </summary>
        public LinkedInSrcHintVM()
        {
            cmdLink = new RelayCommand(Link);
            cmdOK = new RelayCommand(OK);
            cmdCancel = new RelayCommand(Cancel);
        }


        private void Link(object o)
        {
            // The result of ShellExec is ignored, so a failed launch leaves the dialog open with
            // no message.
            Globals.ShellExec(TEXT_LNK, null);
        }

        private void OK(object o)
        {
            CloseDialog(true);
        }

        private void Cancel(object o)
        {
            CloseDialog(false);
        }
    }
}
