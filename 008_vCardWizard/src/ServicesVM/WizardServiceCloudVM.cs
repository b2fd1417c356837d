using System;
using System.Windows;

namespace vCardWizard.ServicesVM
{
    /// <summary>
    /// iCloud service.
    /// </summary>
    internal class WizardServiceCloudVM : WizardServiceVM, IDisposable
    {
        /// <summary>
        /// Ctor.
        /// </summary>
        internal WizardServiceCloudVM()
            : base(EWizardService.iCloud,
                   ESupported.Login,
                   Globals.Lang.TEXT_SERVICE_CLOUD,
                   Globals.Lang.TEXT_SERVICE_CLOUD_LOGIN,
                   Globals.Lang.TEXT_SERVICE_CLOUD_LOGIN_MNU,
                   string.Empty, string.Empty,
                   string.Empty, string.Empty,
                   null)
        {
        }//WizardServiceCloudVM

        /// <summary>
        /// Dtor.
        /// </summary>
        ~WizardServiceCloudVM() { Dispose(); }
        /// <summary>
        /// Dispose.
        /// </summary>
        public void Dispose() { Service.Dispose(); }
    }//WizardServiceCloudVM
}//ns
