/*
 * Defines the CSV remap wizard service as a thin subclass of the CSV service that differs only in
 * the service kind it hands to the base and its display name.
 */
using CardConverter4Team;
using System.Windows;
using System.Windows.Controls;
using WinFormTools;

namespace vCardWizard.ServicesVM
{
    /// <summary>
    /// CardConverter4Team.CSV oriented WizardService
    /// </summary>
    class WizardServiceCsvRemapVM : WizardServiceCsvVM
    {
        #region Fields / Const
        private const string MODULENAME = nameof(WizardServiceCsvRemapVM);       // internal Module name
        #endregion

        #region Ctor
        /// <summary>
        /// Passing EWizardService.CsvRemap tags the inherited CSV behaviour with this service kind;
        /// the base constructor finishes before Name is set below.
        /// </summary>
        internal WizardServiceCsvRemapVM() : base(EWizardService.CsvRemap)
        {
            // Reads the text from the current language table once, when the instance is built.
            Name = Globals.Lang.TEXT_SERVICE_CSVREMAP;
        }
        #endregion 
    }
}
