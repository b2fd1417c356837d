/*
 * Quote character choice; double quotes is zero, the enum default value.
 */
namespace vCardWizard.CsvMapping
{
    enum ECsvTextQualifer
    {
        DoubleQuotes = 0,//see standard
        SingleQuote = 1,
    }
}
