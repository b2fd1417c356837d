/*
 * Values for WriteContactsEx's eDR argument, which defaults to drmNewest (1).
 */
namespace CardDav4Team
{
	public enum EDRMethod
	{
		drmNone = 0,
		drmNewest = 1,
		drmKeepOriginal = 2,
		TransferAll = drmNone,
		KeepNewest = drmNewest,
		DoNotImport = drmKeepOriginal
	}
}
