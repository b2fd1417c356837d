/*
 * Combinable directory-picker options, with preset combinations for source and destination
 * folders.
 */
using System;

namespace vCardWizard
{
    [Flags]
    public enum EPickDirectoryFlags
    {
        None = 0x0,
        ShowNewFolderButton   = 0x1,
        CheckReadPermissions  = 0x2,
        CheckWritePermissions = 0x4,
        Silent = 0x8,

        Default4Src = CheckReadPermissions,
        /// <summary>
        /// The destination preset 0x7 sets all three bits except Silent.
        /// </summary>
        Default4Dst = (CheckWritePermissions | ShowNewFolderButton | CheckReadPermissions),
    }
}
