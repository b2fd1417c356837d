/*
 * Three combinable bit flags; the zero value sets none of them.
 */
using System;

namespace vCardWizard
{
    [Flags]
    public enum CardEditorFlags
    {
        _Default = 0x0000,
        ReadOnly = 0x0001,
        ShutdownOnClose = 0x0002,
        ShowMainWizardOnClose = 0x0004,
    }
}
