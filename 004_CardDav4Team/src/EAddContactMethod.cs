/*
 * Add methods for QueryAddContact, whose default argument is acmDefault (0).
 */
namespace CardDav4Team
{
	public enum EAddContactMethod
	{
		acmDefault = 0,
		acmPUT = 1,
		acmPOST = 2
	}
}
