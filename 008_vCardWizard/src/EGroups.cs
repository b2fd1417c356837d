/*
 * Contact group choices numbered from zero, with All as zero.
 */
namespace vCardWizard
{
    enum EGroups
    {
        All = 0,
        Friends = 1,
        Family = 2,
    }
}
