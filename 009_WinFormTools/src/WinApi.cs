using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace WinFormTools
{
    internal static class WinApi
    {
        [DllImport("user32.dll", EntryPoint = "PostMessage")]
        static extern bool PostMessageWin32(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary> Posts a message to the window's queue </summary>
        public static bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                return PostMessageWin32(hWnd, msg, wParam, lParam);
            //  no user32 under Mono: its WinForms driver keeps the message queue
            Type xplat = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI");
            MethodInfo post = xplat.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .First(mi => mi.Name == "PostMessage" && mi.GetParameters().Length == 4 && mi.GetParameters()[1].ParameterType.IsEnum);
            Type msgType = post.GetParameters()[1].ParameterType;
            return (bool)post.Invoke(null, new object[] { hWnd, Enum.ToObject(msgType, msg), wParam, lParam });
        }

        /// <summary> DPI of the primary screen relative to 96 </summary>
        public static SizeF PrimaryDPIScaleFactor
        {
            get
            {
                using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                    return new SizeF(g.DpiX / 96f, g.DpiY / 96f);
            }
        }

        public static int ScaleY(int y, SizeF dpiScale)
        {
            return (int)Math.Round(y * dpiScale.Height);
        }
    }
}
