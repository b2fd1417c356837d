/*
 * REV choices for both modify calls, numbered implicitly from ucrNo (0) to ucrAuto (3).
 */
namespace CardDav4Team
{
	public enum EUpdateContactREV
	{
		ucrNo,
		ucrYes,
		ucrYesIfNone,
		ucrAuto
	}
}
