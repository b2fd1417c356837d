/*
 * Window identifiers with explicit, non-contiguous values zero and three; they are not flags.
 */
namespace vCardWizard
{
#pragma warning disable CA_1712
        public enum EFreeLimitsWnd
        {
            Limits5 = 0,
            CardEditor = 3
        }
#pragma warning restore CA_1712
}
