namespace CardConverter4Team
{
	/// <summary>Progress receiver of the engine's long calls; the counters are cumulative for one call.</summary>
	public interface ICardConverterProgress
	{
		bool IsCardConverterCancelled();
		void OnCardConverterProgress(int iContact, int cContacts, int StatsSuccess, int StatsSkipped, int StatsErrors);
	}

	/// <summary>The vCard members of the converter; the CSV members are declared in Csv/.</summary>
	public partial interface ICardConverter
	{
		void InitEx(string productShortName, object supEncFilename, string vcardProgId, bool bLog, string logName);
		CardContact CreateCardContact();
		bool IsCardFileValid(string path);
		int CountFilesContacts(string[] files, ref int cPicked, int cMax);
		Cards LoadFile(string path, int cMaxContacts, bool bSkipEmpty, ICardConverterProgress progress);
		Cards LoadFiles(string[] files, EConverterLoadFlags flags, bool bSkipEmpty, ICardConverterProgress progress);
		Cards LoadMemory(byte[] cards, int cMaxContacts, ICardConverterProgress progress);
		object SaveMemory(byte[] cards, string dstDir, string baseName, bool bSingleFile, ref int cImported, ref int cSkipped, ref int cErrors,
			double version, int codepage, object isoCharset, EDRMethod eDR, ICardConverterProgress progress);
		void DR(Cards incoming, byte[] existing, string[] existingIds, EDRMethod eDR, out Cards toImport, out Cards toOverwrite, out int cSkipped,
			ICardConverterProgress progress);
	}
}
