using System;
using System.Globalization;

namespace MainData.Classes
{
    /// <summary>Three-part product version (major.minor.build), ordered part by part.</summary>
    public class ProductVersion : IComparable<ProductVersion>
    {
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Build { get; set; }

        public ProductVersion()
        {
        }

        public ProductVersion(int major, int minor, int build)
        {
            Major = major;
            Minor = minor;
            Build = build;
        }

        /// <summary>Parses "major.minor[.build[.revision]]"; throws on other text.</summary>
        public ProductVersion(string text)
        {
            var version = new Version(text);
            Major = version.Major;
            Minor = version.Minor;
            Build = version.Build < 0 ? 0 : version.Build;
        }

        public int CompareTo(ProductVersion other)
        {
            if (other == null)
            {
                return 1;
            }
            if (Major != other.Major)
            {
                return Major.CompareTo(other.Major);
            }
            return Minor != other.Minor ? Minor.CompareTo(other.Minor) : Build.CompareTo(other.Build);
        }

        public static bool operator <(ProductVersion a, ProductVersion b)
        {
            return Comparer(a, b) < 0;
        }

        public static bool operator >(ProductVersion a, ProductVersion b)
        {
            return Comparer(a, b) > 0;
        }

        private static int Comparer(ProductVersion a, ProductVersion b)
        {
            return a == null ? (b == null ? 0 : -1) : a.CompareTo(b);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", Major, Minor, Build);
        }
    }
}
