/*
 * The icons of Resource.Designer.cs are files embedded from the Icons folder; the resource manager
 * of that class is pointed at them here.
 */
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Resources;

namespace ZallaVo.Properties
{
    internal partial class Resource
    {
        static Resource()
        {
            resourceMan = new IconResourceManager();
        }

        private class IconResourceManager : ResourceManager
        {
            public override object GetObject(string name, CultureInfo culture)
            {
                Stream s = typeof(Resource).Assembly.GetManifestResourceStream("ZallaVo.Properties.Icons." + name + ".ico");
                return s == null ? null : new Icon(s);
            }
        }
    }
}
