using System;
using System.Collections.Generic;

namespace MainData.Classes
{
    /// <summary>What the updater knows of one of the vendor's products; stored in Products.xml.</summary>
    public class ProductInfo
    {
        public string Name { get; set; }
        public int Id { get; set; }
        public Guid GUID { get; set; }
        public Guid UserCLSID { get; set; }
        public ProductVersion CurrentVersion { get; set; } = new ProductVersion(0, 0, 0);
        public ProductVersion VersionOnServer { get; set; } = new ProductVersion(0, 0, 0);
        public bool HasUpdate { get; set; }
        public bool AutoUpdate { get; set; } = true;
        public bool Installed { get; set; }
        public DateTime InstallDate { get; set; }
        public bool IgnoreUpgrades { get; set; }
        public bool IgnoreNotifications { get; set; }
        public DateTime IgnoreDate { get; set; }
        public DateTime LicenseExpires { get; set; }
        public List<Notification> Notifications { get; set; } = new List<Notification>();
        public DateTime ReminderDate { get; set; }
    }
}
