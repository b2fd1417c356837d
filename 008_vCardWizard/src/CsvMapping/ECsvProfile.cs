/*
 * Three profile kinds numbered from one, so zero matches no member.
 */
namespace vCardWizard.CsvMapping
{
    enum ECsvProfile
    {
        To = 1,
        Virtual = 2,
        User = 3,
    }
}
