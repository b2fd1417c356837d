/*
 * Lets the user pick source folders and one destination folder in the desktop mail client through
 * Redemption, delegating the picking to WizardServiceOutlook and turning its folder paths into
 * selection texts and tooltips. Both pickers first require that this instance is enabled and the
 * service is available. If the service is unavailable, the picker shows a warning, sets the static
 * DisableIfNotAvaliable flag and disables this instance. Instances constructed afterwards then
 * start with m_bEnabled false while the service stays unavailable. The checked-change overrides
 * bring back a previous selection's text when the default prompt is still shown. Disposing
 * disposes the wrapped service.
 */
using System;
using System.Windows;
using Redemption;
using vCardWizard.Services;

namespace vCardWizard.ServicesVM
{
    /// <summary>
    /// Outlook service.
    /// </summary>
    internal class WizardServiceOutlookVM : WizardServiceVM, IDisposable
    {
        #region Statics
        /// <summary>
        /// Indicates outlook (Redemption) is not supported.
        /// </summary>
        public static bool DisableIfNotAvaliable = false;
        #endregion Statics

        /// <summary>
        /// Inner service.
        /// </summary>
        public WizardServiceOutlook ServiceOutlook { get { return (WizardServiceOutlook)Service; } }

        /// <summary>
        /// Outlook MailAddress.
        /// </summary>
        public string AccountName { get; private set; }

        /// <summary>
        /// Destination folder.
        /// </summary>
        public RDOFolder DstFolder
        {
            get { return ServiceOutlook.DstFolder; }
            set
            {
                // The folder is stored on the service before the text is refreshed, because
                // OnDstSelectionChanged reads DstFolderPath back from the service.
                ServiceOutlook.DstFolder = value;
                OnDstSelectionChanged();
            }//set_DstFolder
        }//DstFolder

        /// <summary>
        /// Destination folder path.
        /// </summary>
        public string DstFolderPath { get { return ServiceOutlook.DstFolderPath; } }

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="sProfileName">Outlook profile name to use or null for launch time as default.</param>
        internal WizardServiceOutlookVM(string sProfileName)
            : base(EWizardService.Outlook,
                   ESupported.Selection,
                   Globals.Lang.TEXT_SERVICE_OUTLOOK,
                   string.Empty, string.Empty,
                   Globals.Lang.TEXT_SERVICE_OUTLOOK_SRC_SEL,
                   Globals.Lang.TEXT_SERVICE_OUTLOOK_SRC_SEL_MNU,
                   Globals.Lang.TEXT_SERVICE_OUTLOOK_DST_SEL,
                   Globals.Lang.TEXT_SERVICE_OUTLOOK_DST_SEL_MNU,
                   sProfileName)
        {
            // The account name is read once here and is not refreshed afterwards.
            AccountName = ServiceOutlook.UserEmail;
            // Stays enabled while the service is available. When it is not, stays enabled only
            // until some instance has set the static flag after a failed pick.
            m_bEnabled = (Service.IsAvailable || !DisableIfNotAvaliable);
        }//WizardServiceOutlookVM

        /// <summary>
        /// Dtor.
        /// </summary>
        ~WizardServiceOutlookVM() { Dispose(); }
        /// <summary>
        /// Dispose.
        /// </summary>
        public void Dispose() { Service.Dispose(); }

        protected override void OnSrcCheckedChanged()
        {
            // The base runs first, so SrcChecked and the current text already reflect the new
            // state.
            base.OnSrcCheckedChanged();
            // Replaces only the default prompt, so a text already showing a selection is kept. The
            // tooltip is not touched here.
            if (SrcChecked && SrcSelection_IsValid && SrcSelection_Text == Globals.Lang.TEXT_SERVICE_OUTLOOK_SRC_SEL)
            {
                //preselect descp text of prev Src selection IF any:
                SrcSelection_Text = ServiceOutlook.SrcFoldersPaths;
            }//if
        }//OnSrcCheckedChanged

        public override void SrcSelection_Text_Reset()
        {
            SrcSelection_Text = Globals.Lang.TEXT_SERVICE_OUTLOOK_SRC_SEL;
            SrcSelection_ToolTip = Globals.Lang.TEXT_SERVICE_OUTLOOK_SRC_SEL;
        }//SrcSelection_Text_Reset

        #region Src
        /// <summary>
        /// The owner window is not used; the service's own folder picker is shown.
        /// </summary>
        protected override bool SrcSelection_ShowExec(Window wndOwner) { return PickSrcFolders(); }
        public override bool SrcSelection_IsValid { get { return (ServiceOutlook.SrcFoldersCount > 0); } }
        protected override void OnSrcSelectionChanged()
        {
            bool bSelection = (ServiceOutlook.SrcFoldersCount > 0);
            SrcSelection_Text = (bSelection ? ServiceOutlook.SrcFoldersPaths : Globals.Lang.TEXT_SERVICE_OUTLOOK_SRC_SEL);
            // Uses a separate tooltip form of the folder paths from the service.
            SrcSelection_ToolTip = (bSelection ? ServiceOutlook.SrcFoldersPathsTT : Globals.Lang.TEXT_SERVICE_OUTLOOK_SRC_SEL);
            base.OnSrcSelectionChanged();
        }//OnSrcSelectionChanged

        /// <summary>
        /// Picks source folders; in all accounts (if multiple accounts avaliable).
        /// </summary>
        /// <returns>True if done.</returns>
        private bool PickSrcFolders()
        {
            // A disabled instance returns false silently, without the warning.
            if (!IsEnabled)
                return false;

            if (!ServiceOutlook.IsAvailable)
            {
                MessageBox.Show(Globals.Lang.TEXT_SERVICE_OUTLOOK_FAILED, Globals.Lang.TEXT_APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Warning);
                // Setting the static flag affects every instance constructed later, not only this
                // one.
                DisableIfNotAvaliable = true;
                IsEnabled = false;
                return false;
            }//if

            // False from the service, such as on cancel, is passed through as no change.
            if (!ServiceOutlook.PickSrcFolders())
                return false;

            return true;
        }//PickSrcFolders
        #endregion Src

        #region Dst
        protected override bool DstSelection_ShowExec(Window wndOwner) { return PickDstFolder(); }
        protected override void OnDstCheckedChanged()
        {
            base.OnDstCheckedChanged();
            // Unlike the source override, this does not test a checked state; it only requires a
            // valid folder and the default prompt.
            if (DstSelection_IsValid && DstSelection_Text == Globals.Lang.TEXT_SERVICE_OUTLOOK_DST_SEL)
            {
                //preselect descp text of prev Dst selection IF any:
                DstSelection_Text = DstFolderPath;
            }//if
        }//OnDstCheckedChanged

        public override void DstSelection_Text_Reset()
        {
            DstSelection_Text = Globals.Lang.TEXT_SERVICE_OUTLOOK_DST_SEL;
            DstSelection_ToolTip = Globals.Lang.TEXT_SERVICE_OUTLOOK_DST_SEL;
        }//DstSelection_Text_Reset

        public override bool DstSelection_IsValid { get { return (DstFolder != null); } }
        protected override void OnDstSelectionChanged()
        {
            OnPropertyChanged(nameof(DstFolderPath));
            // The tooltip mirrors the text, so both show the path or both show the prompt.
            DstSelection_Text = (!string.IsNullOrEmpty(DstFolderPath) ? DstFolderPath : Globals.Lang.TEXT_SERVICE_OUTLOOK_DST_SEL);
            DstSelection_ToolTip = DstSelection_Text;
            base.OnDstSelectionChanged();
        }//OnDstSelectionChanged

        private bool PickDstFolder()
        {
            if (!IsEnabled)
                return false;

            // Same availability handling as PickSrcFolders: warn, set the static flag, disable
            // this instance and report no change.
            if (!ServiceOutlook.IsAvailable)
            {
                MessageBox.Show(Globals.Lang.TEXT_SERVICE_OUTLOOK_FAILED, Globals.Lang.TEXT_APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Warning);
                DisableIfNotAvaliable = true;
                IsEnabled = false;
                return false;
            }//if

            if (!ServiceOutlook.PickDstFolder())
                return false;

            return true;
        }//PickDstFolder
        #endregion Dst
    }//WizardServiceOutlookVM
}//ns
