/*
 * Backs the field-remapping dialog, which holds one boolean choice and its localized texts. The
 * two radio buttons bind Value and its inverse NotValue, so checking either one refreshes both
 * through the notifications raised in Value's setter. OK defers to the window's OkAction, Cancel
 * just closes, and Help opens a context help page.
 */
using JaldaRel.Licensing.Wrapper;
using MVVM;
using MVVM.Commands;
using System;

namespace vCardWizard
{
	internal class SummaryRemapVM : WindowVM
	{
		public Action OkAction;
		public RelayCommand HelpCommand { get; private set; }
		public RelayCommand OkCommand { get; private set; }
		public RelayCommand CancelCommand { get; private set; }

		private const string MODULENAME = "SummaryRemapVM";
		private const string LANG_SECTION = "SummaryRemapWnd";
		private static string GetTEXT(string sLID)
		{
			return Globals.Lang.GetFormText(LANG_SECTION, sLID);
		}

		/// <summary>
		/// Setting NotValue goes through Value, so both change notifications are always raised
		/// together.
		/// </summary>
		public bool NotValue { get { return !Value; } set { Value = !value; } }
		private bool m_bValue;
		/// <summary>
		/// Starts as false, so the mapping-off option is checked initially.
		/// </summary>
		public bool Value { get { return m_bValue; } set { m_bValue = value; OnPropertyChanged("Value"); OnPropertyChanged("NotValue"); } }

		public string TEXT_TITLE { get { return GetTEXT("LID_TITLE"); } }
		public string TEXT_LBL { get { return GetTEXT("LID_LBL"); } }
		public string TEXT_OPT_MAPPING_OFF { get { return GetTEXT("LID_OPT_MAPPING_OFF"); } }
		public string TEXT_LBL_MAPPING_OFF { get { return GetTEXT("LID_LBL_MAPPING_OFF"); } }
		public string TEXT_OPT_MAPPING_ON { get { return GetTEXT("LID_OPT_MAPPING_ON"); } }
		public string TEXT_LBL_MAPPING_ON { get { return GetTEXT("LID_LBL_MAPPING_ON"); } }
		public string TEXT_BTN_HELP { get { return GetTEXT("LID_BTN_HELP"); } }
		public string TEXT_BTN_OK { get { return GetTEXT("LID_BTN_OK"); } }
		public string TEXT_BTN_CANCEL { get { return GetTEXT("LID_BTN_CANCEL"); } }

		internal SummaryRemapVM()
		{
			HelpCommand = new RelayCommand(Help);
			OkCommand = new RelayCommand(Ok);
			CancelCommand = new RelayCommand(Cancel);
		}

		private void Help(object o)
		{
			((CLib4Team)Globals.Lib4Team).ShowContextHelp("Selecting_transfer_options.htm");
		}

		private void Ok(object o)
		{
			// OkAction must be assigned by the owning window before OK runs.
			OkAction();
		}

		private void Cancel(object o)
		{
			Close();
		}
	}
}
