/*
 * The vCard file settings: card version (2.1 or 3.0), text encoding and whether all contacts go
 * into one file. The caller sets the three values before showing the window and reads them back
 * after OK.
 */
using System;
using System.Collections.Generic;
using MVVM;
using MVVM.Commands;

namespace vCardWizard
{
	internal class CardSettingsVM : WindowVM
	{
		private const string LANG_SECTION = "CardSettingsWnd";

		public Action actOK;

		public RelayCommand cmdOK { get; private set; }
		public RelayCommand cmdCancel { get; private set; }

		public static string TEXT_CBO_ITEM_CARD_VERSION_21 { get { return GetTEXT("LID_CBO_ITEM_CARD_VERSION_21"); } }
		public static string TEXT_CBO_ITEM_CARD_VERSION_30 { get { return GetTEXT("LID_CBO_ITEM_CARD_VERSION_30"); } }
		public string TEXT_TITLE { get { return GetTEXT("LID_TITLE"); } }
		public string TEXT_LBL_CARD_VERSION { get { return GetTEXT("LID_LBL_CARD_VERSION"); } }
		public string TEXT_LBL_ENCODING { get { return GetTEXT("LID_LBL_ENCODING"); } }
		public string TEXT_CHK_SAVE_TO_SINGLE_FILE { get { return GetTEXT("LID_CHK_SAVE_TO_SINGLE_FILE"); } }
		public string TEXT_BTN_OK { get { return GetTEXT("LID_BTN_OK"); } }
		public string TEXT_BTN_CANCEL { get { return GetTEXT("LID_BTN_CANCEL"); } }

		private static string GetTEXT(string sLID) { return Globals.Lang.GetFormText(LANG_SECTION, sLID); }

		public List<KeyValuePair<ECardVersion, string>> Versions { get; private set; }
		public List<TextEncoding> Encodings { get { return Globals.CardEncodings; } }

		public ECardVersion Version { get; set; }
		public bool SaveToSingleFile { get; set; }

		/// <summary> One of Encodings: a value that isn't listed becomes the list's entry of its code page, else the default. </summary>
		public TextEncoding Encoding
		{
			get { return m_oEncoding; }
			set { m_oEncoding = value == null ? Globals.CardEncodings.Default : (Globals.CardEncodings.Find(value.ID) ?? Globals.CardEncodings.Default); }
		}
		private TextEncoding m_oEncoding;

		internal CardSettingsVM()
		{
			Versions = new List<KeyValuePair<ECardVersion, string>>
			{
				new KeyValuePair<ECardVersion, string>(ECardVersion.v21, TEXT_CBO_ITEM_CARD_VERSION_21),
				new KeyValuePair<ECardVersion, string>(ECardVersion.v3, TEXT_CBO_ITEM_CARD_VERSION_30),
			};
			Version = ECardVersion.Default;
			Encoding = Globals.CardEncodings.Default;
			SaveToSingleFile = true;
			cmdOK = new RelayCommand(o => actOK());
			cmdCancel = new RelayCommand(o => Close());
		}
	}
}
