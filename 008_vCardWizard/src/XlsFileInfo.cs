/*
 * An Excel file picked as a source: its path and whether it is checked for the transfer.
 */
namespace vCardWizard
{
	public class XlsFileInfo
	{
		public string FilePath;
		public bool IsChecked;

		public override string ToString()
		{
			return FilePath;
		}
	}
}
