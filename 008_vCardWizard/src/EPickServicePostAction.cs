/*
 * Actions numbered 0 to 3; ShowCsvWizard aliases Yahoo and ShowCsvWizard4cloud aliases LinkedIn.
 */
namespace vCardWizard
{
    public enum EPickServicePostAction
    {
        None, Excel, Yahoo, LinkedIn,
        ShowCsvWizard = Yahoo, ShowCsvWizard4cloud = LinkedIn,
    }
}
