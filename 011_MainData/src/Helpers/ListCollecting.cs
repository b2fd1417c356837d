using System;
using System.Collections.Generic;
using MainData.Classes;

namespace MainData.Helpers
{
    /// <summary>Picks the names of the products that need each kind of tray notice, in list order.</summary>
    public static class ListCollecting
    {
        /// <summary>Installed products whose licence notices have begun and that the user has not silenced.</summary>
        public static List<string> GetUpgradeList(Products products)
        {
            return Collect(products, p => !p.IgnoreUpgrades && !p.IgnoreNotifications && p.Notifications.Exists(n => n.Date.Date <= DateTime.Now.Date));
        }

        /// <summary>Installed products with an update that the user lets the updater check for.</summary>
        public static List<string> GetUpdateList(Products products)
        {
            return Collect(products, p => p.HasUpdate && p.AutoUpdate);
        }

        /// <summary>
        /// Installed products whose reminder date has come. A product without a reminder date gets
        /// one <paramref name="reminderIntervalDays"/> days ahead, and the list is saved.
        /// </summary>
        public static List<string> GetReminderList(ref Products products, string xmlPath, int reminderIntervalDays)
        {
            bool changed = false;
            foreach (ProductInfo product in products.GetInstalledProducts())
            {
                if (product.ReminderDate == DateTime.MinValue)
                {
                    product.ReminderDate = DateTime.Now.Date.AddDays(reminderIntervalDays);
                    changed = true;
                }
            }
            if (changed)
            {
                products.SaveToXml(xmlPath);
            }
            return Collect(products, p => p.ReminderDate.Date <= DateTime.Now.Date);
        }

        private static List<string> Collect(Products products, Predicate<ProductInfo> match)
        {
            var names = new List<string>();
            foreach (ProductInfo product in products.GetInstalledProducts())
            {
                if (match(product))
                {
                    names.Add(product.Name);
                }
            }
            return names;
        }
    }
}
