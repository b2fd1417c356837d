/*
 * Globals for the CSV mapping wizard: the error code an exception carries.
 */
using System;

namespace vCardWizard
{
    static partial class Globals
    {
        /// <summary> The HRESULT of an exception (a sharing violation gives 0x80070020); null without one. </summary>
        public static int? GetExceptionHResult(Exception e)
        {
            return e == null ? (int?)null : e.HResult;
        }
    }
}
