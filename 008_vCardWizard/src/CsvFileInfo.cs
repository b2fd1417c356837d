/*
 * What the autodetection found out about a CSV file: its type, separator, code page, Outlook
 * language and whether it has headers of its own. The fields are filled as out arguments of
 * CardConverter.AutodetectCsv3. Separator holds the separator flags (comma 1, semicolon 2, tab 4)
 * as the converter gives them, or the separator text for a sheet read from Excel.
 */
using CardConverter4Team;

namespace vCardWizard
{
	public class CsvFileInfo
	{
		public ECsvType CsvType;
		public object Separator;
		public int Codepage;
		public string OutlookLID;
		public bool HasCustomHeaders;

		public CsvFileInfo() { Clear(); }

		public void Clear()
		{
			CsvType = ECsvType.Unknown;
			Separator = null;
			Codepage = 0;
			OutlookLID = null;
			HasCustomHeaders = false;
		}

		public override string ToString()
		{
			return string.Format("{0}{1}, separator {2}, code page {3}{4}", CsvType,
				string.IsNullOrEmpty(OutlookLID) ? "" : " " + OutlookLID, Separator, Codepage, HasCustomHeaders ? ", custom headers" : "");
		}
	}
}
