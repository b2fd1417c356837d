/*
 * Holds one spreadsheet locale used for contact import and export: its language ID, full and short
 * display names, and the code page with its display name. All of these are set once in the
 * constructor.
 */
namespace vCardWizard
{
	public class CCsvOutlookLocale
	{
		public string LID { get; private set; }
		public string DisplayName { get; private set; }
		public string DisplayNameShort { get; private set; }
		public int Codepage { get; private set; }
		public string CodepageDisplayName { get; private set; }

		public CCsvOutlookLocale(string LID, string DisplayName, string DisplayNameShort, int Codepage, string CodepageDisplayName)
		{
			this.LID = LID;
			this.DisplayName = DisplayName;
			this.DisplayNameShort = DisplayNameShort;
			this.Codepage = Codepage;
			this.CodepageDisplayName = CodepageDisplayName;
		}

		public override string ToString()
		{
			// Produces a multi-line, tab-indented listing of every field. The doubled braces emit
			// literal braces.
			return $"CCsvOutlookLocale {{\n\tLID\t\t\t\t\t= \"{LID}\"\n\tCodepage\t\t\t= {Codepage}\n\tCodepageDisplayName\t= \"{CodepageDisplayName}\"\n\tDisplayName\t\t\t= \"{DisplayName}\"\n\tDisplayNameShort\t\t\t= \"{DisplayNameShort}\"\n}}";
		}
	}
}
