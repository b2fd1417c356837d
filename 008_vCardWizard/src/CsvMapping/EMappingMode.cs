/*
 * Two mapping modes with implicit numbers: Set is zero, the other is one.
 */
namespace vCardWizard.CsvMapping
{
    enum EMappingMode
    {
        Set,
        Append_NameValue_byCrLf
    }
}
