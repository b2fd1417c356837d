/*
 * Spreadsheet extension choices; xlsx is zero, so it is the default value.
 */
namespace vCardWizard.Services
{
    public enum EXlsDstExt
    {
#pragma warning disable CA_1712
        xlsx = 0,
        xls = 1,
#pragma warning restore CA_1712
    }
}
