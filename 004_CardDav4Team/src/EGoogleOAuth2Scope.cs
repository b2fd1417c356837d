/*
 * Scope values start at 1, so 0 names no scope; the values are bits that GetRequestURL joins.
 */
namespace CardDav4Team
{
	public enum EGoogleOAuth2Scope
	{
		goasCardDAV = 1,
		goasCalDAV = 2,
		scope_userinfo_email = 4
	}
}
