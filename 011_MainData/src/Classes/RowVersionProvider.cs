using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace MainData.Classes
{
    /// <summary>
    /// Keeps the row version of the last messages received from the vendor's message service, with
    /// the GUIDs of the products it was received for, in <see cref="Consts.RowVersionFile"/>. A
    /// product not seen before starts again from row version 0, so its older messages arrive too.
    /// </summary>
    public class RowVersionProvider
    {
        public int GetRowVersion()
        {
            string[] lines = Read();
            return lines.Length > 0 && int.TryParse(lines[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : 0;
        }

        public void SetRowVersion(int rowVersion)
        {
            string[] lines = Read();
            var known = new List<string>(lines.Length > 0 ? lines : new string[1]);
            known[0] = rowVersion.ToString(CultureInfo.InvariantCulture);
            Write(known);
        }

        public void ProcessForNewProducts(List<ProductInfo> products)
        {
            var lines = new List<string>(Read());
            if (lines.Count == 0)
            {
                lines.Add("0");
            }
            bool added = false;
            foreach (ProductInfo product in products)
            {
                string guid = product.GUID.ToString();
                if (!lines.Contains(guid))
                {
                    lines.Add(guid);
                    added = true;
                }
            }
            if (added)
            {
                lines[0] = "0";
                Write(lines);
            }
        }

        private static string[] Read()
        {
            try
            {
                return File.Exists(Consts.RowVersionFile) ? File.ReadAllLines(Consts.RowVersionFile) : new string[0];
            }
            catch (Exception)
            {
                return new string[0];
            }
        }

        private static void Write(List<string> lines)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Consts.RowVersionFile));
                File.WriteAllLines(Consts.RowVersionFile, lines.ToArray());
            }
            catch (Exception)
            {
            }
        }
    }
}
