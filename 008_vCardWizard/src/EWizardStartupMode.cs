namespace vCardWizard
{
    // Operation Mode Required For Each UI Elements //Similar Command Line Argumanets
    // d2c_si:Import From Cloud 
    // d2g_si: Import From Google
    // d2e_si: Import From Exchange
    // d2v_si: Import From Csv
    // d2x_si: Import From Xls -
    // c2d_so: Export To Cloud 
    // g2d_so: Export To Google
    // e2d_so: Export To Exchange
    // v2d_so: Export To Csv
    // x2d_so: Export To Xls -
    // m2d_si: CsvMappingWizard (Csv Mapping After Import/Export)
    // c2a_cv: CloudCardViewer
    // c2u_ce: CardEditor
    //Silent Import:
    //d2c_si.exe /src=Outlook /registered_user=USER_NAME /registered_code="XXXX-XXXX-XXXX-XXXX" /dst=CloudVcf /dstdir="C:\Contacts" 
    //Silent Export (for which CloudType you should refer to the relevant tables):
    //c2d_so.exe /src="C:\MyContacts.vcf" /registered_user=USER_NAME /registered_code="XXXX-XXXX-XXXX-XXXX" /dst=Outlook
    /// <summary>
    /// Ensure All Export To Cloud Part Calling With All For Testing Or Any Code Cleaning Operation
    /// </summary>
    public enum EWizardStartupMode
    {
        All = -1,
        Default = 0,
        ImportFromCloud,
        ImportFromGoogle,
        ImportFromExchange,
        ImportFromCsv,
        ImportFromXls,
        ExportToCloud,
        ExportToGoogle,
        ExportToExchange,
        ExportToCsv,
        ExportToXls,
        CsvMappingWizard,
        CardViewer,
        CardEditor,
    }
}
