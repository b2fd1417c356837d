/*
 * Named failure codes as signed ints, comparable with an exception's HResult.
 */
namespace CardDav4Team
{
	public enum ECardDavErrors
	{
		errRequestAborted = -2147023661,
		errPropNotFound = -2147023728,
		errStatusDenied = -2145844847,
		errStatusForbidden = -2145844845
	}
}
