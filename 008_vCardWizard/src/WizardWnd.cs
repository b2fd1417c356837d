/*
 * The wizard's main window, as the owner of the dialogs that the pages and services open.
 */
using System.Windows;

namespace vCardWizard
{
    public static class WizardWnd
    {
        public static Window Instance { get; internal set; }
    }
}
