namespace vCardWizard
{
    enum EWizadPageLeaveReason
    {
        Next,
        Back
    }
}
