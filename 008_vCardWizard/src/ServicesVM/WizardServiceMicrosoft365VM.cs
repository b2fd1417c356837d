/*
 * Sets up the Microsoft 365 wizard service by reusing the Exchange service and giving its base
 * constructor the Microsoft 365 kind, supported features and texts.
 */
using System;

namespace vCardWizard.ServicesVM
{
    class WizardServiceMicrosoft365VM : WizardServiceExchangeVM, IDisposable
    {
        /// <summary>
        /// Only Login and Selection are flagged as supported, and the final argument is passed as
        /// null.
        /// </summary>
        internal WizardServiceMicrosoft365VM () 
            : base(
                  EWizardService.Microsoft365,
                  ESupported.Login | ESupported.Selection,
                  Globals.Lang.TEXT_SERVICE_MICROSOFT365,
                  Globals.Lang.TEXT_SERVICE_MICROSOFT365_LOGIN,
                  Globals.Lang.TEXT_SERVICE_MICROSOFT365_LOGIN_MNU,
                  Globals.Lang.TEXT_SERVICE_MICROSOFT365_SRC_SEL,
                  Globals.Lang.TEXT_SERVICE_MICROSOFT365_SRC_SEL_MNU,
                  Globals.Lang.TEXT_SERVICE_MICROSOFT365_DST_SEL,
                  Globals.Lang.TEXT_SERVICE_MICROSOFT365_DST_SEL_MNU,
                  null
                )
        {
        }
        /// <summary>
        /// The finalizer runs the inherited Dispose when the object is collected.
        /// </summary>
        ~WizardServiceMicrosoft365VM() { Dispose(); }
    }
}
