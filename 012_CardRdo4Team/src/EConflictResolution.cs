namespace CardRdo4Team
{
	/// <summary>What an import does with a card that matches a contact of the folder; same values as CardConverter4Team.EDRMethod.</summary>
	public enum EConflictResolution
	{
		TransferAll = 0,
		KeepNewest = 1,
		DoNotImport = 2,
	}

	/// <summary>Progress of an export or import, per contact; a cancelled run stops after the current contact.</summary>
	public interface ICardRdoProgress
	{
		bool IsCardRdoCancelled();
		void OnCardRdoProgress(int iContact, int cContacts, int cSucceeded, int cSkipped, int cErrors);
	}
}
