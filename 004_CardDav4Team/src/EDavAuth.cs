/*
 * Two authentication kinds, numbered implicitly: edaBasic is 0 and edaOAuth2 is 1.
 */
namespace CardDav4Team
{
	public enum EDavAuth
	{
		edaBasic,
		edaOAuth2
	}
}
