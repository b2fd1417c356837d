/*
 * A view model that exposes a WizardServiceVcf (the base Service, cast) to the wizard step as
 * bindable source items, a destination folder and a single-file flag. The SrcPickerFiles and
 * DstDir setters write to the service and then run the matching change handler. Each handler
 * rebuilds the display text, raises property change and defers to the base class. Source files are
 * chosen in a modal VcfPickerWnd and the folder through Globals.PickDirectory. The step is valid
 * when there is at least one source file and the folder exists.
 */
using System;
using System.Linq;
using System.Windows;


namespace vCardWizard.ServicesVM {
    internal class WizardServiceVcfVM : WizardServiceVM, IDisposable {
        #region Constants
        const string MODULENAME = nameof(WizardServiceVcfVM);
        #endregion

        #region Properties
        public Services.WizardServiceVcf ServiceVcf { get { return (Services.WizardServiceVcf)Service; } }

        public string[] SrcFiles { get { return ServiceVcf.SrcFiles; } }
        /// <summary>
        /// Reads SrcFiles once and maps a null array to 0, so bindings never see a missing count.
        /// </summary>
        public int SrcFilesCount { get { string[] sa = SrcFiles; return sa == null ? 0 : sa.GetLength(0); } }
        public VcfPickerItem[] SrcPickerFiles {
            get { return ServiceVcf.SrcPickerFiles; }
            set {
                ServiceVcf.SrcPickerFiles = value;
                // Runs after the service is updated, so the rebuilt text and tooltip reflect the
                // new selection.
                OnSrcSelectionChanged();
            }
        }

        public string DstDir {
            get { return ServiceVcf.DstDir; }
            set {
                ServiceVcf.DstDir = value;
                OnDstSelectionChanged();
            }
        }

        public bool SaveToSingleFile {
            get { return ServiceVcf.SaveToSingleFile; }
            set {
                ServiceVcf.SaveToSingleFile = value;
                OnPropertyChanged(nameof(SaveToSingleFile));
            }
        }
        #endregion
        #region Constructors

        internal WizardServiceVcfVM()
            : base(EWizardService.Vcf, ESupported.Selection, Globals.Lang.TEXT_SERVICE_VCF, string.Empty, string.Empty, Globals.Lang.TEXT_SERVICE_VCF_SRC_SEL, Globals.Lang.TEXT_SERVICE_VCF_SRC_SEL_MNU, Globals.Lang.TEXT_SERVICE_VCF_DST_SEL, Globals.Lang.TEXT_SERVICE_VCF_DST_SEL_MNU, null) { }
        ~WizardServiceVcfVM() { Dispose(); }
        /// <summary>
        /// The finalizer also calls this, so disposing this object disposes the wrapped service.
        /// </summary>
        public void Dispose() { this.Service.Dispose(); }
        #endregion Constructors

        #region Base Overrides

        #region Src Selection

        public override bool SrcSelection_IsValid { get { return !(SrcFiles == null || SrcFiles.Count() <= 0); } }

        protected override bool SrcSelection_ShowExec(Window wndOwner) { return PickSrcFiles(wndOwner); }

        protected override void OnSrcSelectionChanged() {
            Update_SrcSelection_Text();
            Update_SrcSelection_ToolTip();
            this.OnPropertyChanged(nameof(SrcFiles));
            base.OnSrcSelectionChanged();
        }

        private bool PickSrcFiles(Window wndOwner) {
            VcfPickerWnd wnd = null;
            bool? wr = null;
            wnd = new VcfPickerWnd();
            if (wndOwner != null) {
                wnd.Owner = wndOwner;
                // The dialog takes the owner's size only when the owner is larger than its
                // minimums in both dimensions; otherwise it keeps its own size.
                if (wnd.MinWidth < wndOwner.Width && wnd.MinHeight < wndOwner.Height) {
                    wnd.Width = wndOwner.Width;
                    wnd.Height = wndOwner.Height;
                }
            }
            wnd.VM.Items = SrcPickerFiles;
            wr = wnd.ShowDialog();
            // ShowDialog returns null or false on cancel; GetValueOrDefault maps both to false, so
            // the items are written back only on confirmation.
            bool ok = wr.GetValueOrDefault();
            if (ok) SrcPickerFiles = wnd.VM.Items;
            return ok;
        }

        private void Update_SrcSelection_Text() {
            // Uses the prompt text when there are no files, otherwise the service's joined file
            // list.
            string txt = (ServiceVcf.SrcFiles == null ? 0 : ServiceVcf.SrcFiles.Count()) <= 0 ? Globals.Lang.TEXT_SERVICE_VCF_SRC_SEL : ServiceVcf.SrcFilesToString("; ", true, 0, 0x100);
            if (txt.IndexOf('\n') >= 0 || txt.IndexOf('\r') >= 0) {
                // Replacing "\r\n" first turns each pair into one space, so "a\r\nb" becomes "a b"
                // rather than "a  b".
                if (txt.IndexOf("\r\n") >= 0) txt = txt.Replace("\r\n", " ");
                if (txt.IndexOf('\n') >= 0) txt = txt.Replace('\n', ' ');
                if (txt.IndexOf('\r') >= 0) txt = txt.Replace('\r', ' ');
            }
            if (this.SrcSelection_Text != txt) SrcSelection_Text = txt;
        }
        public void Update_SrcSelection_ToolTip() {
            int n = ServiceVcf.SrcFiles == null ? 0 : ServiceVcf.SrcFiles.Count();
            // The tooltip is the formatted count followed by one file per line; for example, three
            // files give the count line plus three name lines.
            string txt = n <= 0 ? Globals.Lang.TEXT_SERVICE_VCF_SRC_SEL : string.Format(Globals.Lang.TEXT_SERVICE_VCF_SRC_TT, n) + "\n" + ServiceVcf.SrcFilesToString("\n", true, 15, 0);
            if (this.SrcSelection_ToolTip != txt) SrcSelection_ToolTip = txt;
        }
        #endregion Src Selection

        #region Dst Selection

        /// <summary>
        /// Directory.Exists returns false for a null or empty path, so an unset folder is invalid.
        /// </summary>
        public override bool DstSelection_IsValid { get { return System.IO.Directory.Exists(this.DstDir); } }

        protected override bool DstSelection_ShowExec(Window wndOwner) { return PickDstDir(wndOwner); }

        protected override void OnDstSelectionChanged() {
            OnPropertyChanged(nameof(DstDir));
            this.DstSelection_Text = !string.IsNullOrEmpty(DstDir) ? Globals.GetDisplayPath(DstDir) : Globals.Lang.TEXT_SERVICE_VCF_DST_SEL;
            base.OnDstSelectionChanged();
        }

        private bool PickDstDir(Window wndOwner) {
            // Starts from the current DstDir; an empty result means the user cancelled, and the
            // folder stays unchanged.
            string path = Globals.PickDirectory(this.DstDir, EPickDirectoryFlags.Default4Dst, Environment.SpecialFolder.MyDocuments);
            if (!string.IsNullOrEmpty(path)) {
                // Going through the property setter updates the service and refreshes
                // DstSelection_Text.
                DstDir = path;
                return true;
            }
            return false;
        }
        #endregion Dst Selection
        #endregion Base Overrides
    } // class WizardServiceVcfVM
}
