/*
 * Scope values start at 1, so 0 names no scope.
 */
namespace CardDav4Team
{
	public enum EGoogleOAuth2Scope
	{
		goasCardDAV = 1,
		goasCalDAV = 2
	}
}
