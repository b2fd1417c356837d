using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace MainData.Classes
{
    /// <summary>The updater's product list, kept in order (products found by the last scan first) and stored as XML.</summary>
    public class Products
    {
        public List<ProductInfo> FoundProducts { get; set; } = new List<ProductInfo>();
        public int InstalledProductsCount { get; set; }
        public DateTime NotifyAfter { get; set; }

        /// <summary>Reads a list saved by <see cref="SaveToXml"/>; throws when the file is missing or unreadable.</summary>
        public Products LoadFromXml(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return (Products)new XmlSerializer(typeof(Products)).Deserialize(stream);
            }
        }

        public void SaveToXml(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            using (var stream = File.Create(path))
            {
                new XmlSerializer(typeof(Products)).Serialize(stream, this);
            }
        }

        public ProductInfo Exists(string name)
        {
            return FoundProducts.Find(p => p.Name == name);
        }

        public ProductInfo Exists(int id)
        {
            return FoundProducts.Find(p => p.Id == id);
        }

        public void MoveToEnd(string name)
        {
            ProductInfo product = Exists(name);
            if (product != null)
            {
                FoundProducts.Remove(product);
                FoundProducts.Add(product);
            }
        }

        public IEnumerable<ProductInfo> GetInstalledProducts()
        {
            return FoundProducts.FindAll(p => p.Installed);
        }

        public IEnumerable<ServerProductSend> GetInstalledProductsIds()
        {
            return FoundProducts.FindAll(p => p.Installed).ConvertAll(p => new ServerProductSend(p.Id, p.UserCLSID, p.GUID));
        }
    }
}
