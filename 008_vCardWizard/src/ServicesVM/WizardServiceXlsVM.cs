/*
 * Lets the user choose spreadsheet source files through a picker dialog and a destination
 * directory through a folder picker, and stores both on the wrapped WizardServiceXls. Every
 * assignment to SrcFiles or DstDir goes through a setter that stores the value on the service and
 * then calls the matching selection-changed override. Those overrides refresh the display text and
 * tooltip, raise property change and chain to the base. Source selection is valid once at least
 * one file is selected, and destination selection once the directory exists. Disposing, explicitly
 * or from the finalizer, disposes the wrapped service.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using vCardWizard.Services;

namespace vCardWizard.ServicesVM
{
    /// <summary>
    /// xls service.
    /// </summary>
    internal class WizardServiceXlsVM : WizardServiceVM, IDisposable
    {
        private const string MODULENAME = "WizardServiceXlsVM";

        /// <summary>
        /// Inner service.
        /// </summary>
        public WizardServiceXls ServiceXls { get { return (WizardServiceXls)Service; } }

        /// <summary>
        /// Source files.
        /// </summary>
        public XlsFileInfo[] SrcFiles
        {
            get { return ServiceXls.SrcFiles; }
            set
            {
                // Nulls are stripped before storing, so the service never holds null entries. Only
                // a null or empty array reaches it unchanged.
                ServiceXls.SrcFiles = SrcFiles_RemoveNulls(value);
                OnSrcSelectionChanged();
            }//set_SrcFiles
        }//SrcFiles

        /// <summary>
        /// Query source selection.
        /// </summary>
        public XlsFileInfo[] SrcFiles_GetSelected() { return ServiceXls.SrcFiles_GetSelected(); }
        /// <summary>
        /// Source selection contains.
        /// </summary>
        public int SrcFiles_SelectedCount { get { return ServiceXls.SrcFiles_SelectedCount; } }

        /// <summary>
        /// Destination dir.
        /// </summary>
        public string DstDir
        {
            get { return ServiceXls.DstDir; }
            set
            {
                ServiceXls.DstDir = value;
                OnDstSelectionChanged();
            }//set_DstDir
        }//DstDir

        /// <summary>
        /// Ctor.
        /// </summary>
        internal WizardServiceXlsVM()
            : base(EWizardService.Xls,
                   ESupported.Selection,
                   Globals.Lang.TEXT_SERVICE_XLS,
                   string.Empty,
                   string.Empty,
                   Globals.Lang.TEXT_SERVICE_XLS_SRC_SEL,
                   Globals.Lang.TEXT_SERVICE_XLS_SRC_SEL_MNU,
                   Globals.Lang.TEXT_SERVICE_XLS_DST_SEL,
                   Globals.Lang.TEXT_SERVICE_XLS_DST_SEL_MNU,
                   null)
        {
        }//WizardServiceXlsVM

        /// <summary>
        /// Dtor.
        /// </summary>
        ~WizardServiceXlsVM() { Dispose(); }
        /// <summary>
        /// Dispose.
        /// </summary>
        public void Dispose() { Service.Dispose(); }

        #region Src
        /// <summary>
        /// Counts selected files, not the files present, so a list with nothing selected is still
        /// invalid.
        /// </summary>
        public override bool SrcSelection_IsValid { get { return (SrcFiles_SelectedCount > 0); } }
        protected override bool SrcSelection_ShowExec(Window wndOwner)
        {
            return PickSrcFiles(wndOwner);
        }//SrcSelection_ShowExec

        protected override void OnSrcSelectionChanged()
        {
            Update_SrcSelection_Text();
            Update_SrcSelection_ToolTip();
            OnPropertyChanged(nameof(SrcFiles));
            base.OnSrcSelectionChanged();
        }//OnSrcSelectionChanged

        private bool PickSrcFiles(Window wndOwner)
        {
            XlsPickerWnd wnd = null;
            bool? bRes = null;
            wnd = new XlsPickerWnd();

            if (wndOwner != null)
            {
                wnd.Owner = wndOwner;
                // The owner's size is copied only when it exceeds the picker's minimum in both
                // dimensions, so the picker is never shrunk below its minimum.
                if(wnd.MinWidth < wndOwner.Width && wnd.MinHeight < wndOwner.Height)
                {
                    wnd.Width = wndOwner.Width;
                    wnd.Height = wndOwner.Height;
                }//if
            }//if

            wnd.VM.Files = SrcFiles;
            // ShowDialog returns a nullable bool, and only an explicit true counts as acceptance.
            // Cancel or close leaves the current selection untouched.
            bRes = wnd.ShowDialog();

            bool bAccepted = (bRes.HasValue && bRes.Value);
            if (bAccepted)
                SrcFiles = wnd.VM.Files;

            return bAccepted;
        }//PickSrcFiles

        private void Update_SrcSelection_Text()
        {
            string sText = ((ServiceXls.SrcFiles_SelectedCount > 0) ? ServiceXls.SrcFiles_ToString("; ", true, 0, 256, true) : Globals.Lang.TEXT_SERVICE_XLS_SRC_SEL);
            // Selection text is shown on one line, so line breaks become spaces. "\r\n" is
            // replaced first so a pair yields one space: "a\r\nb" becomes "a b", not "a  b".
            if (sText.IndexOf('\n') >= 0 || sText.IndexOf('\r') >= 0)
            {
                //contains new lines
                if (sText.IndexOf("\r\n") >= 0)
                    sText = sText.Replace("\r\n", " ");
                if (sText.IndexOf('\n') >= 0)
                    sText = sText.Replace('\n', ' ');
                if (sText.IndexOf('\r') >= 0)
                    sText = sText.Replace('\r', ' ');
            }//if
            //else no problem

            if (SrcSelection_Text != sText)
                SrcSelection_Text = sText;
        }//Update_SrcSelection_Text

        public void Update_SrcSelection_ToolTip()
        {
            int iFilesCount = ServiceXls.SrcFiles_SelectedCount;
            // With files selected, the tooltip is the formatted count on its own line, followed by
            // the file list separated by newlines. With none, it falls back to the selection
            // prompt.
            string sTT = ((iFilesCount > 0) ? (string.Format(Globals.Lang.TEXT_SERVICE_XLS_SRC_TT, iFilesCount) + "\n" + ServiceXls.SrcFiles_ToString("\n", true, 15, 0, true)) : Globals.Lang.TEXT_SERVICE_XLS_SRC_SEL);

            if (SrcSelection_ToolTip != sTT)
                SrcSelection_ToolTip = sTT;
        }//Update_SrcSelection_ToolTip
        #endregion Src

        #region Dst
        /// <summary>
        /// Directory.Exists returns false for null, empty or missing paths, so an unset or deleted
        /// directory is invalid.
        /// </summary>
        public override bool DstSelection_IsValid { get { return (Directory.Exists(DstDir)); } }
        protected override bool DstSelection_ShowExec(Window wndOwner)
        {
            return PickDstDir(wndOwner);
        }//DstSelection_ShowExec

        protected override void OnDstSelectionChanged()
        {
            OnPropertyChanged(nameof(DstDir));
            // Only the text is updated here; the tooltip is left as it was.
            DstSelection_Text = (!string.IsNullOrEmpty(DstDir) ? Globals.GetDisplayPath(DstDir) : Globals.Lang.TEXT_SERVICE_XLS_DST_SEL);
            base.OnDstSelectionChanged();
        }//OnDstSelectionChanged

        private bool PickDstDir(Window wndOwner)
        {
            string sPath = Globals.PickDirectory(DstDir, EPickDirectoryFlags.Default4Dst, Environment.SpecialFolder.Personal);
            // An empty result from the picker is treated as cancel, and DstDir keeps its old
            // value.
            if (!string.IsNullOrEmpty(sPath))
            {
                DstDir = sPath;
                return true;
            }//if

            return false;
        }//PickDstDir
        #endregion Dst

        private XlsFileInfo[] SrcFiles_RemoveNulls(XlsFileInfo[] ar)
        {
            if (ar == null)
                return ar;
            // Null and empty arrays pass through unchanged.
            if (ar.GetLength(0) == 0)
                return ar;

            //NULLable items are to be EXCLUDED:
            bool bReplace = false;
            // A first scan avoids copying when there are no nulls, so such input is returned as
            // the same array instance.
            for (int i = 0; i < ar.GetLength(0); i++)
            {
                if (ar[i] == null)
                {
                    bReplace = true;
                    break;
                }//if
            }//for

            if (bReplace)
            {
                var lst = ar.ToList();
                // Removing from the end keeps the remaining indices valid during removal.
                for (int i = lst.Count - 1; i >= 0; i--)
                {
                    if (lst[i] == null)
                        lst.RemoveAt(i);
                }//for
                // An array of only nulls becomes null rather than empty. For example, [a, null, b]
                // gives [a, b], and [null] gives null.
                ar = ((lst.Count == 0) ? null : lst.ToArray());
            }//if

            return ar;
        }//SrcFiles_RemoveNulls
    }//WizardServiceXlsVM
}//ns
