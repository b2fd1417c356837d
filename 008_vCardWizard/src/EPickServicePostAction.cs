namespace vCardWizard
{
    public enum EPickServicePostAction
    {
        None, Excel, Yahoo, LinkedIn,
    }
}
