/*
 * Adapts the mail-server service to the wizard's selection UI. The source is picked as a set of
 * folders and the destination as one folder, both through the service's own pickers. Captions and
 * tooltips show the chosen paths, or the prompt texts passed in when nothing valid is chosen.
 * Validity comes from the service's source folder count and destination folder ID. The prompt
 * texts are kept so the handlers can tell whether a caption still shows the prompt.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace vCardWizard.ServicesVM
{
	internal class WizardServiceExchangeVM : WizardServiceVM, IDisposable
	{
		public vCardWizard.Services.WizardServiceExchange ServiceExchange { get { return (vCardWizard.Services.WizardServiceExchange)Service; } }

		internal WizardServiceExchangeVM()
			: this(	EWizardService.Exchange, ESupported.Login | ESupported.Selection, Globals.Lang.TEXT_SERVICE_EXCHANGE
				  , Globals.Lang.TEXT_SERVICE_EXCHANGE_LOGIN, Globals.Lang.TEXT_SERVICE_EXCHANGE_LOGIN_MNU
				  , Globals.Lang.TEXT_SERVICE_EXCHANGE_SRC_SEL, Globals.Lang.TEXT_SERVICE_EXCHANGE_SRC_SEL_MNU
				  , Globals.Lang.TEXT_SERVICE_EXCHANGE_DST_SEL, Globals.Lang.TEXT_SERVICE_EXCHANGE_DST_SEL_MNU)
		{
		}

		protected WizardServiceExchangeVM(	EWizardService eService
											, ESupported eFlags
											, string sName
											, string sLoginText, string sLoginMenuText
											, string sSrcSelectionText, string sSrcSelectionMenuText
											, string sDstSelectionText, string sDstSelectionMenuText
											, object oParam = null )
			: base(eService, eFlags, sName, sLoginText, sLoginMenuText	, sSrcSelectionText, sSrcSelectionMenuText, sDstSelectionText, sDstSelectionMenuText, oParam)
		{
			// Kept so later handlers can compare the current caption with the prompt and restore
			// it on reset.
			TEXT_SRC_SEL = sSrcSelectionText;
			TEXT_DST_SEL = sDstSelectionText;
		}
		~WizardServiceExchangeVM() { Dispose(); }
		/// <summary>
		/// Disposing the view model disposes the wrapped service. The finalizer calls this too, so
		/// the service may see repeated Dispose calls.
		/// </summary>
		public void Dispose() { Service.Dispose(); }

		protected override void OnSrcCheckedChanged()
		{
			base.OnSrcCheckedChanged();
			// Replaces the caption with folder paths only while it still shows the prompt, so
			// folders picked earlier appear once the source is checked again.
			if (SrcChecked && SrcSelection_IsValid && SrcSelection_Text == TEXT_SRC_SEL)
				SrcSelection_Text = ServiceExchange.SrcFoldersPaths;
		}

		public override void SrcSelection_Text_Reset()
		{
			SrcSelection_Text = TEXT_SRC_SEL;
			SrcSelection_ToolTip = TEXT_SRC_SEL;
		}
		protected override bool SrcSelection_ShowExec(Window wndOwner)
		{
			return ServiceExchange.PickSrcFolders();
		}
		public override bool SrcSelection_IsValid { get { return 0 < ServiceExchange.SrcFoldersCount; } }
		/// <summary>
		/// The caption and tooltip are updated before the base handler runs. The tooltip uses the
		/// service's separate tooltip form of the paths.
		/// </summary>
		protected override void OnSrcSelectionChanged()
		{
			bool bIsValid = SrcSelection_IsValid;
			SrcSelection_Text = bIsValid ? ServiceExchange.SrcFoldersPaths : TEXT_SRC_SEL;
			SrcSelection_ToolTip = bIsValid ? ServiceExchange.SrcFoldersPathsTT : TEXT_SRC_SEL;

			base.OnSrcSelectionChanged();
		}

		protected override bool DstSelection_ShowExec(Window wndOwner)
		{
			return ServiceExchange.PickDstFolder();
		}

		protected override void OnDstCheckedChanged()
		{
			base.OnDstCheckedChanged();
			// Unlike the source handler, this does not depend on the checked state.
			if (DstSelection_IsValid && DstSelection_Text == TEXT_DST_SEL)
				DstSelection_Text = ServiceExchange.DstFolderPath;
		}
		public override void DstSelection_Text_Reset()
		{
			DstSelection_Text = TEXT_DST_SEL;
			DstSelection_ToolTip = TEXT_DST_SEL;
		}
		/// <summary>
		/// Validity depends on the folder ID, not on the display path.
		/// </summary>
		public override bool DstSelection_IsValid { get { return !string.IsNullOrEmpty(ServiceExchange.DstFolderID); } }
		protected override void OnDstSelectionChanged()
		{
			bool bIsValid = DstSelection_IsValid;
			DstSelection_Text = bIsValid ? ServiceExchange.DstFolderPath : TEXT_DST_SEL;
			DstSelection_ToolTip = bIsValid ? ServiceExchange.DstFolderPath : TEXT_DST_SEL;

			base.OnDstSelectionChanged();
		}

		private string TEXT_SRC_SEL;
		private string TEXT_DST_SEL;
	}
}
