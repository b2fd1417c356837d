/*
 * Reconciles the vendor's installed products, found in the machine-wide uninstall registry, with a
 * product list stored as XML, then merges per-product data from the update service into that list.
 * The first public method loads the file, matches each uninstall entry to the supported-product
 * resource tables and moves every product seen to the front of the list. It flags install-date
 * changes as reinstalls and marks the products not seen as uninstalled. Its reinstall list is then
 * handed to the second public method. That method matches server records by id and recomputes
 * update flags, license notifications and reminder dates. Both methods save the same file.
 */
using Logger;
using MainData.Classes;
using MainData.Enums;
using MainData.Helpers;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Auto_Updater
{
    static class ProductManagement
    {
        /// <summary>
        /// Machine-wide uninstall registry path whose subkeys are scanned; each subkey is one
        /// installed program.
        /// </summary>
        private const string UninstallKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
        /// <summary>
        /// Per-user registry root, read under the current-user hive, that holds one subkey per
        /// product with its AutoUpdate, CLSID, GUID and Reinstalled values.
        /// </summary>
        private const string CompanyKey = "SOFTWARE\\braveBex";
        /// <summary>
        /// Registry reads equal to this marker are treated the same as an empty or missing value.
        /// </summary>
        private const string NoEntry = "No Entry";

        #region Public
        /// <summary>
        /// Scans registry for all installed products.
        /// </summary>
        /// <param name="productList">List of products.</param>
        /// <param name="productXmlPath">Path to central XML file.</param>
        /// <param name="logger">Logger.</param>
        /// <param name="reinstalledProducts">List of reinstalled products.</param>
        public static void GetInstalledProducts(ref Products productList, string productXmlPath, FTLogger logger, out List<string> reinstalledProducts)
        {
            logger.Log("Scanning registry for installed products.", LogErrorTypes.Info);
            reinstalledProducts = new List<string>();
            try
            {
                // A missing or unreadable file falls back to an empty list, so every product found
                // below is inserted as new and none counts as reinstalled.
                productList = productList.LoadFromXml(productXmlPath);
            }
            catch (Exception ex)
            {
                logger.Log(ex, LogErrorTypes.Error);
                productList = new Products();
            }
            // Reset before the scan so the count reflects only products found this time.
            productList.InstalledProductsCount = 0;
            bool changed = false;
            // Tracks how many entries now sit at the front of the list; the cleanup loop after the
            // scan relies on this.
            int installedCount = 0;

            foreach (string subKey in RegistryHelper.GetSubKeys(Registry.LocalMachine, UninstallKey))
            {
                string keyPath = Path.Combine(UninstallKey, subKey);
                // Entries from any other publisher are skipped before any resource lookup.
                if (RegistryHelper.ReadRegistry(Registry.LocalMachine, keyPath, RegistryKeys.Publisher.ToString()) != "braveBex Corporation")
                {
                    continue;
                }

                ProductInfo product = new ProductInfo();
                product.Name = RegistryHelper.ReadRegistry(Registry.LocalMachine, keyPath, RegistryKeys.DisplayName.ToString());
                logger.Log("Checking if product " + product.Name + " is supported.", LogErrorTypes.Info);
                bool autoUpdate;
                // Resolves the display name to an id, CLSID and GUID through the resource tables;
                // an unmatched name yields id 0.
                ServerProductSend supported = ProductSupported(product.Name, out autoUpdate);
                product.Id = supported.Id;
                product.UserCLSID = supported.CLSID;
                product.GUID = supported.GUID;

                // Id 0 is the unsupported signal from the lookup, so these entries never enter the
                // list or the counts.
                if (string.IsNullOrEmpty(product.Name) || product.Name == NoEntry || product.Id == 0)
                {
                    logger.Log("Product not supported: " + product.Name, LogErrorTypes.Warning);
                    continue;
                }

                installedCount++;
                product.AutoUpdate = autoUpdate;
                product.Installed = true;
                productList.InstalledProductsCount++;

                try
                {
                    // Expects an eight-digit year-month-day value; a missing or malformed value
                    // throws and falls back to DateTime.MinValue.Date.
                    product.InstallDate = DateTime.ParseExact(RegistryHelper.ReadRegistry(Registry.LocalMachine, keyPath, RegistryKeys.InstallDate.ToString()), "yyyyMMdd", CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    product.InstallDate = DateTime.MinValue.Date;
                }

                try
                {
                    // An unparsable version is ignored, leaving CurrentVersion at whatever the new
                    // ProductInfo holds.
                    product.CurrentVersion = new ProductVersion(RegistryHelper.ReadRegistry(Registry.LocalMachine, keyPath, RegistryKeys.DisplayVersion.ToString()));
                }
                catch (Exception)
                {
                }

                // Matching is by name, so the stored entry keeps its own fields such as
                // LicenseExpires, Notifications, ReminderDate and IgnoreUpgrades.
                ProductInfo existing = productList.Exists(product.Name);
                if (existing == null)
                {
                    productList.FoundProducts.Insert(0, product);
                }
                else
                {
                    existing.CurrentVersion = product.CurrentVersion;
                    existing.Installed = product.Installed;
                    existing.Id = product.Id;
                    existing.UserCLSID = product.UserCLSID;
                    existing.GUID = product.GUID;
                    existing.AutoUpdate = product.AutoUpdate;

                    // A changed install date is taken as a reinstall. Earlier ignore choices are
                    // cleared, and AutoUpdate is forced back on, both in the list and in the
                    // product's per-user registry value.
                    if (existing.InstallDate != product.InstallDate)
                    {
                        existing.InstallDate = product.InstallDate;
                        if (!reinstalledProducts.Contains(product.Name))
                        {
                            reinstalledProducts.Add(product.Name);
                        }
                        existing.IgnoreDate = DateTime.MinValue;
                        existing.IgnoreUpgrades = false;
                        existing.AutoUpdate = true;
                        try
                        {
                            string resourceKey = GetProductResourceKey(product.Name);
                            if (!string.IsNullOrEmpty(resourceKey))
                            {
                                string registryKey = SupportedProductsRegistryKeys.ResourceManager.GetString(resourceKey);
                                if (!string.IsNullOrEmpty(registryKey))
                                {
                                    // Writes 1 as a DWord, so the next CheckUpdateAutomatically
                                    // read returns true for this product.
                                    RegistryHelper.WriteRegistry(Registry.CurrentUser, Path.Combine(CompanyKey, registryKey), RegistryKeys.AutoUpdate.ToString(), 1.ToString(CultureInfo.InvariantCulture), RegistryValueKind.DWord);
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // Moving the entry to index 0 keeps every product found this scan ahead of
                    // those not found. For example, stored [A,B,C] with C then A found becomes
                    // [C,A,B] and then [A,C,B].
                    productList.FoundProducts.Remove(existing);
                    productList.FoundProducts.Insert(0, existing);
                }
                changed = true;
                logger.Log("Found installed product: " + product.Name + " / CLSID: " + product.UserCLSID, LogErrorTypes.Info);
            }

            // Everything past the first installedCount entries was not seen this scan, so it is
            // marked uninstalled and its ignore settings are cleared. In the example, B at index 2
            // is reset.
            for (int i = installedCount; i < productList.FoundProducts.Count; i++)
            {
                productList.FoundProducts[i].Installed = false;
                productList.FoundProducts[i].IgnoreUpgrades = false;
                productList.FoundProducts[i].IgnoreNotifications = false;
                productList.FoundProducts[i].IgnoreDate = DateTime.MinValue;
                changed = true;
            }

            // Any found product or any leftover entry sets changed, so the file is written unless
            // the scan found nothing and the list was already empty.
            if (changed)
            {
                productList.SaveToXml(productXmlPath);
            }
            logger.Log("Finished scanning registry for installed products.", LogErrorTypes.Info);
        }
        
        /// <summary>
        /// Updates central XML file info from updater server.
        /// </summary>
        /// <param name="productList">List of products.</param>
        /// <param name="infoList">Info from server.</param>
        /// <param name="productXmlPath">Path to central XML file.</param>
        /// <param name="logger">Logger.</param>
        /// <param name="reminderInterval">Interval between reminders.</param>
        /// <param name="reinstalledProducts">List of reinstalled products.</param>
        public static void UpdateProductInfo(ref Products productList, AutoUpdateChecker.ServerProducts infoList, string productXmlPath, FTLogger logger, int reminderInterval, ref List<string> reinstalledProducts)
        {
            // Each server record is handled in its own try block, so one bad record is logged and
            // the rest are still merged; the file is saved afterwards regardless.
            foreach (AutoUpdateChecker.ServerProductInfo serverInfo in infoList.InstalledProducts)
            {
                try
                {
                    // Lookup is by id; server records for products not in the local list are
                    // ignored.
                    ProductInfo product = productList.Exists(serverInfo.Id);
                    if (product == null)
                    {
                        continue;
                    }

                    logger.Log("Info from server: ID - " + serverInfo.Id
                        + " / IgnoreNotifications - " + serverInfo.IgnoreNofications.ToString(CultureInfo.InvariantCulture)
                        + " / UpgradeDate - " + serverInfo.UpgradeDate.ToString(CultureInfo.InvariantCulture)
                        + " / VersionOnServer - " + serverInfo.VersionOnServer.Major
                        + "." + serverInfo.VersionOnServer.Minor
                        + "." + serverInfo.VersionOnServer.Build, LogErrorTypes.Info);

                    // The previous flag is kept to detect transitions after HasUpdate is
                    // recomputed.
                    bool hadUpdate = product.HasUpdate;
                    // Notifications are rebuilt only when the expiry actually changes, so their
                    // existing state is kept on repeated runs with the same date.
                    if (product.LicenseExpires != serverInfo.UpgradeDate)
                    {
                        product.LicenseExpires = serverInfo.UpgradeDate;
                        CalculateNotifications(product);
                    }
                    product.IgnoreNotifications = serverInfo.IgnoreNofications;
                    // A negative build number from the server is clamped to 0 before the version
                    // is compared.
                    product.VersionOnServer = new ProductVersion(serverInfo.VersionOnServer.Major, serverInfo.VersionOnServer.Minor, serverInfo.VersionOnServer.Build < 0 ? 0 : serverInfo.VersionOnServer.Build);
                    // An update counts only if the ignore date is before today and the installed
                    // version is lower than the server's.
                    product.HasUpdate = product.IgnoreDate < DateTime.Now.Date && product.CurrentVersion < product.VersionOnServer;

                    // A newly appeared update clears NotifyAfter so the list-wide notification is
                    // not deferred. Reinstalled products are excluded because their update state
                    // was just reset by the scan.
                    if (!hadUpdate && product.HasUpdate && !reinstalledProducts.Contains(product.Name))
                    {
                        productList.NotifyAfter = DateTime.MinValue.Date;
                    }
                    if (hadUpdate && !product.HasUpdate)
                    {
                        // When an update disappears, the reminder is pushed reminderInterval days
                        // past today; with 7, the reminder falls one week ahead.
                        product.ReminderDate = DateTime.Now.Date.AddDays(reminderInterval);
                    }
                }
                catch (Exception ex)
                {
                    logger.Log(ex, LogErrorTypes.Error);
                }
            }
            productList.SaveToXml(productXmlPath);
        }
        #endregion
        #region Private
        private static void CalculateNotifications(ProductInfo product)
        {
            // Clearing first means repeated calls replace the schedule rather than appending
            // duplicates.
            product.Notifications.Clear();
            // A MinValue expiry means no license date is known, so the list stays empty.
            if (product.LicenseExpires.Date != DateTime.MinValue.Date)
            {
                // Five notifications bracket the expiry: one month before, seven days before, on
                // the day, seven days after and one month after, all created with false.
                product.Notifications.Add(new Notification(product.LicenseExpires.AddMonths(-1), false));
                product.Notifications.Add(new Notification(product.LicenseExpires.AddDays(-7), false));
                product.Notifications.Add(new Notification(product.LicenseExpires, false));
                product.Notifications.Add(new Notification(product.LicenseExpires.AddDays(7), false));
                product.Notifications.Add(new Notification(product.LicenseExpires.AddMonths(1), false));
            }
        }

        /// <summary>
        /// Chains three resource tables: the display name gives a resource key, and the key gives
        /// the id and the registry subkey for CLSID, GUID and AutoUpdate.
        /// </summary>
        private static ServerProductSend ProductSupported(string productName, out bool autoUpdate)
        {
            string resourceKey = GetProductResourceKey(productName);
            int id;
            // If the name has no key or its id text is not an integer, the product is reported as
            // id 0 with an empty CLSID and a null GUID.
            if (!string.IsNullOrEmpty(resourceKey) && int.TryParse(SupportedProductsId.ResourceManager.GetString(resourceKey), out id))
            {
                autoUpdate = CheckUpdateAutomatically(resourceKey);
                return new ServerProductSend(id, GetProductCLSID(resourceKey), GetProductGUID(resourceKey));
            }
            autoUpdate = true;
            return new ServerProductSend(0, Guid.Empty, null);
        }

        private static string GetProductResourceKey(string productName)
        {
            // Enumerates the name table for the current UI culture, falling back to parent
            // cultures, and returns the key of the first value that equals the name exactly.
            foreach (DictionaryEntry entry in SupportedProductsNames.ResourceManager.GetResourceSet(Thread.CurrentThread.CurrentUICulture, true, true))
            {
                if (productName.Equals(entry.Value))
                {
                    return entry.Key.ToString();
                }
            }
            // An empty key tells callers the product is unknown; each caller checks for it before
            // using the key.
            return string.Empty;
        }

        private static bool CheckUpdateAutomatically(string name)
        {
            // Starts at 1, so a product without a registry subkey, or a failed read, defaults to
            // automatic updates.
            int value = 1;
            try
            {
                string registryKey = SupportedProductsRegistryKeys.ResourceManager.GetString(name);
                if (!string.IsNullOrEmpty(registryKey))
                {
                    string keyPath = Path.Combine(CompanyKey, registryKey);
                    string setting = RegistryHelper.ReadRegistry(Registry.CurrentUser, keyPath, RegistryKeys.AutoUpdate.ToString());
                    if (string.IsNullOrEmpty(setting) || setting == NoEntry)
                    {
                        // A missing setting is created as 1 and reported as true, so a first run
                        // enables automatic updates.
                        RegistryHelper.WriteRegistry(Registry.CurrentUser, keyPath, RegistryKeys.AutoUpdate.ToString(), 1.ToString(CultureInfo.InvariantCulture), RegistryValueKind.DWord);
                        return true;
                    }
                    // Any stored value other than the integer 1, including non-numeric text, means
                    // automatic updates are off.
                    return int.TryParse(setting, out value) && value == 1;
                }
                return value == 1;
            }
            catch (Exception)
            {
                return value == 1;
            }
        }

        private static Guid GetProductCLSID(string name)
        {
            try
            {
                string registryKey = SupportedProductsRegistryKeys.ResourceManager.GetString(name);
                if (!string.IsNullOrEmpty(registryKey))
                {
                    string value = RegistryHelper.ReadRegistry(Registry.CurrentUser, Path.Combine(CompanyKey, registryKey), RegistryKeys.CLSID.ToString());
                    if (!string.IsNullOrEmpty(value) && value != NoEntry)
                    {
                        // A value that is not valid GUID text throws inside the try and falls back
                        // to Guid.Empty.
                        return new Guid(value);
                    }
                }
                return Guid.Empty;
            }
            catch (Exception)
            {
                return Guid.Empty;
            }
        }

        private static Guid GetProductGUID(string name)
        {
            try
            {
                string registryKey = SupportedProductsRegistryKeys.ResourceManager.GetString(name);
                if (!string.IsNullOrEmpty(registryKey))
                {
                    string value = RegistryHelper.ReadRegistry(Registry.CurrentUser, Path.Combine(CompanyKey, registryKey), RegistryKeys.GUID.ToString());
                    if (!string.IsNullOrEmpty(value) && value != NoEntry)
                    {
                        // Malformed GUID text is caught the same way and returns Guid.Empty.
                        return new Guid(value);
                    }
                }
                return Guid.Empty;
            }
            catch (Exception)
            {
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Reads a one-shot flag. When the stored value is 1, it is reset to 0 before returning
        /// true, so a second call for the same product returns false.
        /// </summary>
        private static bool IsProductReinstalled(string name)
        {
            int value = 0;
            try
            {
                string registryKey = SupportedProductsRegistryKeys.ResourceManager.GetString(name);
                if (!string.IsNullOrEmpty(registryKey))
                {
                    string keyPath = Path.Combine(CompanyKey, registryKey);
                    string setting = RegistryHelper.ReadRegistry(Registry.CurrentUser, keyPath, RegistryKeys.Reinstalled.ToString());
                    if (!string.IsNullOrEmpty(setting) && setting != NoEntry && int.TryParse(setting, out value) && value == 1)
                    {
                        RegistryHelper.WriteRegistry(Registry.CurrentUser, keyPath, RegistryKeys.Reinstalled.ToString(), 0.ToString(CultureInfo.InvariantCulture), RegistryValueKind.DWord);
                        return true;
                    }
                }
                return value == 1;
            }
            catch (Exception)
            {
                return value == 1;
            }
        }
        #endregion
    }
}
