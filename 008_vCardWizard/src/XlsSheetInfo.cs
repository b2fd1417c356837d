/*
 * One sheet of an Excel file as Globals.AutodetectXls finds it: its name, whether it holds any
 * cell, the header row (as one CSV line) and the CSV type those headers belong to. Tag is left to
 * the caller (the CSV mapping keeps the sheet's index there).
 */
using CardConverter4Team;

namespace vCardWizard
{
	public class XlsSheetInfo
	{
		public string Name;
		public bool IsEmpty;
		public string Headers;
		public ECsvType eType;
		public string OutlookLID;
		public bool bHasCustomHeaders;
		public object Tag;

		/// <summary> The text of the sheet's entry in a list of sheets. </summary>
		public override string ToString()
		{
			return Name;
		}
	}
}
