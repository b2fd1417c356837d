/*
 * Supplies the localized texts and the Yes/No commands for the unrecognised-columns prompt. The
 * file kind chooses the CSV or XLS file word, and the case chooses which message to show; that
 * message also quotes the Yes button text. Yes defers to the YesAction set by the owning window,
 * and No just closes.
 */
using MVVM;
using MVVM.Commands;
using System;

namespace vCardWizard
{
	internal class OnCsvUnknownVM : WindowVM
	{
		public enum EFile { Csv, Xls }
		public enum ECase
		{
			Unknown1_Known0,
			Unknown1_Known1Plus,
			Unknown2Plus_Known0,
			Unknown2Plus_Known1Plus
		}

		public Action YesAction;
		public RelayCommand YesCommand { get; private set; }
		public RelayCommand NoCommand { get; private set; }

		private const string MODULENAME = "OnCsvUnknownVM";
		private const string LANG_SECTION = "OnCsvUnknownWnd";

		private static string GetTEXT(string sLID, params object[] args)
		{
			return Globals.Lang.GetFormText(LANG_SECTION, sLID, args);
		}

		public string TEXT_TITLE { get { return GetTEXT("LID_TITLE"); } }

		public string TEXT_LBL { get { return GetMainText(); } }
		private EFile m_eFile;
		private ECase m_eCase;

		/// <summary>
		/// The file word is upper-cased before it is inserted into the Yes label.
		/// </summary>
		public string TEXT_BTN_YES { get { return GetTEXT("LID_BTN_YES", TEXT__FILE.ToUpper()); } }
		public string TEXT_BTN_NO { get { return GetTEXT("LID_BTN_NO"); } }

		private string TEXT__FILE { get { return GetTEXT(m_eFile == EFile.Csv ? "LID__CSV_FILE" : "LID__XLS_FILE"); } }
		private string TEXT__FILES { get { return GetTEXT(m_eFile == EFile.Csv ? "LID__CSV_FILES" : "LID__XLS_FILES"); } }

		internal OnCsvUnknownVM(EFile eFile, ECase eCase)
		{
			m_eFile = eFile;
			m_eCase = eCase;

			YesCommand = new RelayCommand(Yes);
			NoCommand = new RelayCommand(No);
		}

		private string GetMainText()
		{
			string ret = null;

			string sLID = null;
			bool bSingular = false;
			switch (m_eCase)
			{
			case ECase.Unknown1_Known0:
				sLID = "LID_LBL_UNKNOWN1_KNOWN0";
				bSingular = true;
				break;
			case ECase.Unknown1_Known1Plus:
				sLID = "LID_LBL_UNKNOWN1_KNOWN1PLUS";
				bSingular = false;
				break;
			case ECase.Unknown2Plus_Known0:
				sLID = "LID_LBL_UNKNOWN2PLUS_KNOWN0";
				bSingular = false;
				break;
			case ECase.Unknown2Plus_Known1Plus:
				sLID = "LID_LBL_UNKNOWN2PLUS_KNOWN1PLUS";
				bSingular = false;
				break;
			default:
				Globals.Log.Assert(false, $"{MODULENAME}", "99");
				return "ERROR";
			}
			// Only Unknown1_Known0 uses the singular file word. Every message gets the Yes button
			// text as its second argument.
			ret = GetTEXT(sLID, bSingular? TEXT__FILE : TEXT__FILES, TEXT_BTN_YES);
			// Upper-cases the first character when the translation starts with a lower-case
			// letter, so "abc" becomes "Abc". Null or empty text is returned unchanged.
			if (ret != null && ret.Length > 0 && ret[0] != char.ToUpper(ret[0]))
			{
				ret = ret.Substring(0, 1).ToUpper() + (ret.Length >= 2 ? ret.Substring(1) : string.Empty);
			}

			return ret;
		}

		private void Yes(object o)
		{
			// YesAction must be assigned before the command runs, or this throws
			// NullReferenceException.
			YesAction();
		}

		private void No(object o)
		{
			Close();
		}
	}
}
