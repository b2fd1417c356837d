/*
 * Two redirect choices, numbered implicitly: goauOauth2Oob is 0 and goauLocalHost is 1.
 */
namespace CardDav4Team
{
	public enum EGoogleOAuth2RedirectURI
	{
		goauOauth2Oob,
		goauLocalHost
	}
}
