/*
 * Services numbered from one; Files aliases Vcf, so both equal 2.
 */
namespace vCardWizard
{
    public enum EWizardService
    {
        Outlook = 1,
        Vcf = 2,
        Xls = 3,
        Exchange = 4,
        Csv = 5,
        CsvRemap = 6,
        Google = 7,
        iCloud = 8,
        Microsoft365 = 9,
        Files = Vcf,
    }
}
