/*
 * Card versions stored as the version times ten; Default equals v3 (30).
 */
namespace vCardWizard
{
    public enum ECardVersion
    {
        v21 = 21,
        v3 = 30,
        Default = v3,
    }
}
