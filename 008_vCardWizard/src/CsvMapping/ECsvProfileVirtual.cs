/*
 * Three virtual-profile targets numbered from zero; ToCustom is the default value.
 */
namespace vCardWizard.CsvMapping
{
    enum ECsvProfileVirtual
    {
        ToCustom = 0,
        ToSelf = 1,
        ToNew = 2,
    }
}
