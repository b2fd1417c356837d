/*
 * Sync depth for QueryChangedItems; slL1 (1) is the default there and slInfinite is -1.
 */
namespace CardDav4Team
{
	public enum ESyncLevel
	{
		slL1 = 1,
		slInfinite = -1
	}
}
