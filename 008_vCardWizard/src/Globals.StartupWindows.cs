/*
 * The windows that the CSV mapping wizard, card viewer and card editor startup modes open instead
 * of the wizard.
 */
using System.Windows;
using vCardWizard.CsvMapping;

namespace vCardWizard
{
    static partial class Globals
    {
        static partial void CreateStartupWindow(EWizardStartupMode eMode, ref Window wnd)
        {
            switch (eMode)
            {
                case EWizardStartupMode.CsvMappingWizard:
                    wnd = new CsvMapping1Wnd(new CsvMappingData());
                    break;
                case EWizardStartupMode.CardViewer:
                    wnd = new CardEditorWnd(null, CardEditorFlags.ReadOnly | CardEditorFlags.ShutdownOnClose);
                    break;
                case EWizardStartupMode.CardEditor:
                    wnd = new CardEditorWnd(null, CardEditorFlags.ShutdownOnClose);
                    break;
            }
        }
    }
}
