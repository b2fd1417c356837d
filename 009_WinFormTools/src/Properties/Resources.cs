/*
 * The bitmaps of the please-wait spinner: horizontal strips of square frames, one per DPI scale,
 * embedded as PNG files from the Resources folder.
 */
using System.Drawing;

namespace WinFormTools.Properties
{
    internal static class Resources
    {
        static Bitmap Load(string name)
        {
            return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("WinFormTools.Resources." + name + ".png"));
        }

        internal static Bitmap Loading { get { return Load("Loading"); } }
        internal static Bitmap Loading125 { get { return Load("Loading125"); } }
        internal static Bitmap Loading150 { get { return Load("Loading150"); } }
        internal static Bitmap Loading200 { get { return Load("Loading200"); } }
    }
}
