/*
 * Maps an EWizardService value to a new service object and to its matching screen model, so each
 * wizard step pairs a WizardService with a WizardServiceVM of the same kind. Both factories create
 * a fresh instance on every call and hold no state. The service factory is static, while the VM
 * factory must be instantiated first. The optional parameter is read only for Outlook, and unknown
 * values yield null rather than throwing.
 */
namespace vCardWizard.Factories
{
 
    using global::vCardWizard.Services;
    using global::vCardWizard.ServicesVM;
    
    /// <summary> Constructs a new <see cref="WizardService"/> object of a specific type based on parameterised values.</summary>
    class WizardServiceFactory
    {
        /// <summary>Creates a new object with the <see cref="WizardService"/> base class.</summary>
        /// <param name="eService">The type of the new service object to create.</param>
        public static WizardService Construct(EWizardService eService, object oParam = null)
        {
            // Each case creates a new instance, so calling twice with the same value gives two
            // independent services.
            switch (eService)
            {
                case EWizardService.Google:
                    return new WizardServiceGoogle();

                case EWizardService.iCloud:
                    return new WizardServiceCloud();

                case EWizardService.Vcf:
                    return new WizardServiceVcf();

                case EWizardService.Outlook:
                    // Only the Outlook service uses oParam, passed on in its string form; null
                    // stays null, and the other services ignore the parameter.
                    return new WizardServiceOutlook(oParam == null ? null : oParam.ToString());

                case EWizardService.Exchange:
                    return new WizardServiceExchange();

                case EWizardService.Microsoft365:
                    return new WizardServiceMicrosoft365();

                case EWizardService.Csv:
                    return new WizardServiceCsv();

                case EWizardService.Xls:
                    return new WizardServiceXls();

                case EWizardService.CsvRemap:
                    return new WizardServiceCsvRemap();

                default:
                    // An enum value without a case returns null, so callers must check the result
                    // before use.
                    return null;
            }
        }
    }

    /// <summary> Constructs a new <see cref="WizardServiceVM"/> object of a specific type based on parameterised values.</summary>
    class WizardServiceVMFactory
    {
        /// <summary>Creates a new object with the <see cref="WizardServiceVM"/> base class.</summary>
        /// <param name="eService">The type of the new service object to create.</param>
        /// <param name="oParam">An object parameterising the construct.</param>
        public WizardServiceVM Construct(EWizardService eService, object oParam = null)
        {
            switch (eService)
            {
                case EWizardService.Outlook:
                    // Mirrors the service factory: the Outlook VM gets oParam as a string, or
                    // null.
                    return new WizardServiceOutlookVM(oParam == null ? null : oParam.ToString());

                case EWizardService.Vcf:
                    return new WizardServiceVcfVM();

                case EWizardService.iCloud:
                    return new WizardServiceCloudVM();

                case EWizardService.Google:
                    return new WizardServiceGoogleVM();

                case EWizardService.Exchange:
                    return new WizardServiceExchangeVM();

                case EWizardService.Microsoft365:
                    return new WizardServiceMicrosoft365VM();

                case EWizardService.Csv:
                    // The CSV VM is the only one that is told its service kind explicitly.
                    return new WizardServiceCsvVM(EWizardService.Csv);

                case EWizardService.Xls:
                    return new WizardServiceXlsVM();

                case EWizardService.CsvRemap:
                    return new WizardServiceCsvRemapVM();

                default:
                    return null;
            }
        }
    }
}
