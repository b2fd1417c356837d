/*
 * Callback contract that receives a native window handle when the dialog initializes.
 */
using System;

namespace PickFolder4Team
{
    interface ICallbacks
    {
        void OnDlgInit(IntPtr hwnd);
    }
}
