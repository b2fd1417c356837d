/*
 * Separator bit flags that may be combined; Default has the same bit as Comma.
 */
using System;

namespace vCardWizard.CsvMapping
{
    [Flags]
    enum ECsvSeparators
    {
        Comma = 0x1, //default
        Semicolon = 0x2,
        Tab = 0x4,
        Space = 0x8,

        Default = Comma,
    }
}
