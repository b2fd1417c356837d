using System;
using System.Windows;

namespace vCardWizard.ServicesVM
{
    /// <summary>
    /// Google service.
    /// </summary>
    internal class WizardServiceGoogleVM : WizardServiceVM, IDisposable
    {
        /// <summary>
        /// Ctor.
        /// </summary>
        internal WizardServiceGoogleVM()
            : base(EWizardService.Google,
                   ESupported.Login,
                   Globals.Lang.TEXT_SERVICE_GOOGLE,
                   Globals.Lang.TEXT_SERVICE_GOOGLE_LOGIN,
                   Globals.Lang.TEXT_SERVICE_GOOGLE_LOGIN_MNU,
                   string.Empty, string.Empty,
                   string.Empty, string.Empty,
                   null)
        {
        }//WizardServiceGoogleVM

        /// <summary>
        /// Dtor.
        /// </summary>
        ~WizardServiceGoogleVM() { Dispose(); }
        /// <summary>
        /// Dispose.
        /// </summary>
        public void Dispose() { Service.Dispose(); }
    }//WizardServiceGoogleVM
}//ns
