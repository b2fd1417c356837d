/*
 * A file of the CSV picker: its path and whether it is checked for the transfer.
 */
namespace vCardWizard
{
	public class CsvPickerFile
	{
		public string FilePath;
		public bool IsChecked;
	}
}
