/*
 * A view model for a window about version limits whose texts come from the "ProLimitsWnd" language
 * section, with commands to activate, buy online, open help and close. The title and top label
 * insert a PRO or FREE version name, chosen by whether Globals.Lib4Team.GetRest() returns zero.
 * The constructor picks one of two purchase link texts, and FormatLink splits it at
 * <LINK>...</LINK> into prefix, link and suffix properties. Activation closes the window only when
 * Globals.Lib4TeamProPlus.GetRest() returns zero after the call.
 */
using MVVM.Commands;
using System;


namespace vCardWizard
{
    class ProLimitsVM : MVVM.WindowVM
    {
        private const string MODULENAME = "ProLimitsVM";
        private const string LANG_SECTION = "ProLimitsWnd";

        /// <summary>
        /// Recomputed on each read, so the title and label follow the current GetRest() result.
        /// </summary>
        private string TEXT_VERSION { get { return (GetTEXT((Globals.Lib4Team.GetRest() == 0) ? "LID_VERSION_PRO" : "LID_VERSION_FREE")); } }

        public RelayCommand cmdActivate { get; private set; }
        public RelayCommand cmdBuyOnline { get; private set; }
        public RelayCommand cmdCancel { get; private set; }

        public RelayCommand cmdHelp { get; private set; }


        public string TEXT_TITLE { get { return (string.Format(GetTEXT("LID_TITLE_FORMAT"), TEXT_VERSION)); } }

        public string TEXT_BANNER_BIG_TEXT { get { return (GetTEXT("LID_BANNER_BIG_TEXT")); } }
        public string TEXT_BANNER_TEXT1 { get { return (GetTEXT("LID_BANNER_TEXT1")); } }
        public string TEXT_BANNER_TEXT2 { get { return (GetTEXT("LID_BANNER_TEXT2")); } }

        public string TEXT_LBL_TOP { get { return (string.Format(GetTEXT("LID_LBL_TOP_FORMAT"), TEXT_VERSION)); } }

        public string TEXT_LNK_PURCHASE_PREFIX { get; private set; }
        public string TEXT_LNK_PURCHASE { get; private set; }
        public string TEXT_LNK_PURCHASE_SUFFIX { get; private set; }


        public string TEXT_BTN_ACTIVATE { get { return (GetTEXT("LID_BTN_ACTIVATE")); } }
        public string TEXT_BTN_HELP { get { return (GetTEXT("LID_BTN_HELP")); } }
        public string TEXT_BTN_PURCHASE { get { return (GetTEXT("LID_BTN_PURCHASE")); } }
        public string TEXT_BTN_CLOSE { get { return (GetTEXT("LID_BTN_CLOSE")); } }

        private string GetTEXT(string sLID) { return (Globals.Lang.GetFormText(LANG_SECTION, sLID)); }

        internal ProLimitsVM(bool bLinkII)
        {
            cmdActivate = new RelayCommand(OnActivate);
            cmdBuyOnline = new RelayCommand(OnBuyOnline);
            cmdCancel = new RelayCommand(OnCancel);

            cmdHelp = new RelayCommand(OnHelp);

            // bLinkII only chooses between the LID_LNK_PURCHASE_II and LID_LNK_PURCHASE texts.
            FormatLink(GetTEXT(bLinkII ? "LID_LNK_PURCHASE_II" : "LID_LNK_PURCHASE"));
        }

        private void FormatLink(string sLinkFormat) {
            // Tags are matched case-insensitively; a null or empty format gives -1 for both
            // indexes.
            int iLinkBegin = string.IsNullOrEmpty(sLinkFormat) ? -1 : sLinkFormat.IndexOf("<LINK>", StringComparison.OrdinalIgnoreCase),
                iLinkEnd = string.IsNullOrEmpty(sLinkFormat) ? -1 : sLinkFormat.IndexOf("</LINK>", StringComparison.OrdinalIgnoreCase);

            // With a tag missing or the tags in reverse order, the whole text, null included, goes
            // to the prefix and the link and suffix are empty.
            if ((iLinkBegin < 0) || (iLinkEnd < 0) || (iLinkEnd < iLinkBegin)) {
                TEXT_LNK_PURCHASE_PREFIX = sLinkFormat;
                TEXT_LNK_PURCHASE = string.Empty;
                TEXT_LNK_PURCHASE_SUFFIX = string.Empty;
                return;
            }

            // Link1</LINK> - links ending (1)
            int iPrefixEnd = (iLinkBegin <= 0) ? 0 : iLinkBegin + ((sLinkFormat[iLinkBegin - 1] == ' ') ? -1 : 0), // adhere-to-left-sign or not (has space before)
                iSuffixBegin = (iLinkEnd + "</LINK>".Length >= sLinkFormat.Length) ? sLinkFormat.Length : iLinkEnd + "</LINK>".Length + ((sLinkFormat[iLinkEnd + "</LINK>".Length] == ' ') ? 1 : 0);

            TEXT_LNK_PURCHASE_PREFIX = (iLinkBegin <= 0) ? string.Empty : sLinkFormat.Substring(0, iPrefixEnd);
            // The text between the tags, "online" in the example (from 10, length 16 - 10 = 6), or
            // empty when nothing lies between them.
            TEXT_LNK_PURCHASE = ((iLinkEnd - (iLinkBegin + "<LINK>".Length)) <= 0) ? string.Empty : sLinkFormat.Substring((iLinkBegin + "<LINK>".Length), iLinkEnd - (iLinkBegin + "<LINK>".Length));
            // With iSuffixBegin 24 on the 27-character example this yields "now"; a link at the
            // very end leaves the suffix empty.
            TEXT_LNK_PURCHASE_SUFFIX = (iSuffixBegin >= sLinkFormat.Length) ? string.Empty : sLinkFormat.Substring(iSuffixBegin);
        }

        private void OnActivate(object o)
        {
            Globals.Lib4TeamProPlus.Activate();
            // Activate alone does not close the window; it closes only if GetRest() now returns
            // zero, otherwise the window stays open.
            if (Globals.Lib4TeamProPlus.GetRest() == 0)
                Close.Invoke();
        }

        private void OnBuyOnline(object o) { Globals.Lib4TeamProPlus.BuyOnline(); }

        private void OnHelp(object o)
        {
            Globals.Lib4Team.ShowContextHelp("FAQ_Troubleshooting/frequently_asked_questions_faq.htm");
        }

        private void OnCancel(object o) { Close.Invoke(); }
    }
}
