/*
 * Two leave reasons; Forward is an alias equal to Next (0).
 */
namespace vCardWizard
{
    enum EWizadPageLeaveReason
    {
        Next,
        Back,
        Forward = Next
    }
}
