/*
 * Exposes a native module handle for loading embedded Windows resources.
 */
using System;
using System.Runtime.InteropServices;

namespace vCardWizardProPlus
{
    public class Lib
    {
        public IntPtr HMODULE
        {
            get
            {
                // Uses the runtime type, so a subclass elsewhere reports its own module.
                return Marshal.GetHINSTANCE(this.GetType().Module);
            }
        }
    }
}
