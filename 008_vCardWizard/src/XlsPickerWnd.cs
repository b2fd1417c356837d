/*
 * The Excel-file picker: the CSV picker's window with the VM that lists .xls and .xlsx files.
 */
namespace vCardWizard
{
	public class XlsPickerWnd : CsvPickerWnd
	{
		internal new XlsPickerVM VM { get { return DataContext as XlsPickerVM; } }

		public XlsPickerWnd() : base(source => new XlsPickerVM(source)) { }
	}
}
