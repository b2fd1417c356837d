/*
 * Wizard pages numbered one to four; None is zero.
 */
using System;

namespace vCardWizard
{
    enum EWizardPage
    {
        None = 0,
        Source = 1,
        Dest = 2,
        Summary = 3,
        Progress = 4,
    }
}
