/*
 * Runs a hidden form whose tray icon lists the products that need an upgrade, an update or a
 * licence reminder, shows one balloon per pending notice and reacts to clicks. The constructors
 * store the shared product list and the name lists, then set the UI culture from the saved
 * language. FillContextMenu then builds the menu and also fills notifyList and firstNotify. If
 * notifyList is not empty, once the form has loaded a thread-pool loop has its balloons shown one at
 * a time on the UI thread and waits on balloonIsShowing, which the balloon event handlers set and
 * clear. Balloon clicks and left clicks go through ManageNotificationClicks, which opens a dialog
 * or a link, stores the user's choices in the product XML or the registry, and may close the form.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using Auto_Updater.Texts.OtherTexts;
using Auto_Updater.Texts.ReminderTexts;
using Auto_Updater.Texts.UpgradeTexts;
using Auto_Updater.Texts.UpdateTexts;
using LORVETRO.Messaging;
using Logger;
using MainData.Classes;
using MainData.Enums;
using MainData.Helpers;
using Microsoft.Win32;
using Timer = System.Windows.Forms.Timer;

namespace Auto_Updater
{
    public partial class FormTray : Form
    {
        #region Constructors
        /// <summary>
        /// Only builds the designer controls; the lists, logger and product data stay null, so the
        /// menu and notification paths need one of the other constructors.
        /// </summary>
        public FormTray()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the tray for one kind of list: isUpgradeList true treats list as upgrade names,
        /// false as reminder names; updateList stays null either way.
        /// </summary>
        public FormTray(ref Products productList, ref List<string> list, bool isUpgradeList, ref FTLogger logger)
        {
            this.InitializeComponent();
            this.logger = logger;
            this.productList = productList;
            notifyList = new List<NotifyObject>();
            // The language comes from the registry, or from the thread's UI culture when none is
            // stored, and is lowercased so comparisons and culture names use forms such as en.
            language = this.GetLanguage().ToLower();
            // The culture must be set before FillContextMenu so the menu texts and ntfIcon.Text
            // come from the chosen language's resources.
            Thread.CurrentThread.CurrentUICulture = GetCulture(language);
            if (isUpgradeList)
            {
                upgradeList = list;
                FillContextMenu();
            }
            else
            {
                reminderList = list;
                FillContextMenu();
            }
            ntfIcon.Text = OtherTexts.ContextTitle;
        }

        /// <summary>
        /// Builds the tray for upgrades and updates together; reminderList stays null, so no
        /// reminder items or balloons appear.
        /// </summary>
        public FormTray(ref Products productList, ref List<string> upgradeList, ref List<string> updateList, ref FTLogger logger)
        {
            this.InitializeComponent();
            this.logger = logger;
            this.productList = productList;
            this.upgradeList = upgradeList;
            this.updateList = updateList;
            notifyList = new List<NotifyObject>();
            language = this.GetLanguage().ToLower();
            Thread.CurrentThread.CurrentUICulture = GetCulture(language);
            FillContextMenu();
            ntfIcon.Text = OtherTexts.ContextTitle;
        }
        #endregion

        #region Fields
        /// <summary>
        /// Shared with the caller; every change made here, such as shown flags, reminder dates, the
        /// postpone date or ignore choices, is written back through SaveToXml to
        /// MainApplication.ProductXmlPath.
        /// </summary>
        private readonly Products productList;
        private readonly FTLogger logger;

        private readonly List<string> upgradeList;
        private readonly List<string> updateList;
        private readonly List<string> reminderList;
        /// <summary>
        /// Rebuilt by every FillContextMenu call and read by the pool thread in ThreadPoolCallback,
        /// with one entry per balloon to show.
        /// </summary>
        private readonly List<NotifyObject> notifyList;
        /// <summary>
        /// The notice whose balloon is on screen: set by the pool thread before each balloon, read
        /// by the shown and clicked handlers, and cleared when the balloon closes.
        /// </summary>
        private NotifyObject currentNotify;
        /// <summary>
        /// The first product met by FillContextMenu, whether or not it is due; a left click on the
        /// icon acts on it when the menu holds a single product.
        /// </summary>
        private NotifyObject firstNotify;

        /// <summary>
        /// Set by BalloonTipShown and cleared by BalloonTipClosed and ManageNotificationClicks; the
        /// pool thread waits while it is true, so balloons are shown one at a time.
        /// </summary>
        private bool balloonIsShowing;

        /// <summary>
        /// Non-null only while its dialog is open, which keeps a second click from opening another
        /// copy.
        /// </summary>
        private FormUpgrade formUpgrade;
        private FormUpdate formUpdate;

        /// <summary>
        /// Lowercased two-letter code used for the UI culture and, uppercased, as the lang value in
        /// the product links.
        /// </summary>
        private string language;
        #endregion

        #region Form Events

        #region Load
        /// <summary>
        /// The form exists only to own the tray icon and its menu, so it hides itself; it stays out
        /// of the taskbar from InitializeComponent on, as setting that here would make Mono create
        /// the handle again and load the form twice. The handle exists now, so the balloon loop can
        /// show its balloons through it; with nothing due in notifyList, which FillContextMenu
        /// filled, the loop is never started and the icon only offers its menu.
        /// </summary>
        private void FormTrayLoad(object sender, EventArgs e)
        {
            Visible = false;
            if (notifyList.Count > 0)
            {
                RunNotificationThread();
            }
        }

        /// <summary>
        /// Mono shows the form after Load whatever Load set, so it is hidden again here.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            base.SetVisibleCore(value);
            if (value)
            {
                base.SetVisibleCore(false);
            }
        }
        #endregion

        #endregion

        #region Other Functions

        #region Notifications threading

        /// <summary>
        /// Runs the loop off the UI thread, because it sleeps for an hour between balloons; each
        /// balloon itself is shown on the UI thread, as Mono draws none made on another thread.
        /// </summary>
        private void RunNotificationThread()
        {
            ThreadPool.QueueUserWorkItem(this.ThreadPoolCallback);
        }

        /// <summary>
        /// Walks notifyList in order: it shows one balloon, waits until the balloon is closed or
        /// handled, then sleeps an hour before the next. With three entries, the last balloon
        /// appears at least two hours after the first. Count is read on each pass, so if a language
        /// change rebuilds the list, the loop follows the new list from the current index on.
        /// </summary>
        private void ThreadPoolCallback(Object threadContext)
        {
            for (int i = 0; i < notifyList.Count; i++)
            {
                NotifyObject currNotify = notifyList[i];
                // Published for the balloon event handlers, which need to know which product the
                // balloon is about.
                currentNotify = currNotify;
                // The texts are read on the UI thread too, whose UI culture follows the current
                // language, including one chosen during the hour-long sleep.
                Invoke((MethodInvoker)delegate
                {
                    switch (currNotify.Type)
                    {
                        case NotificationType.Upgrade:
                            // The upgrade text depends on how far the licence expiry date is from
                            // today; 60000 is the balloon timeout in milliseconds.
                            ntfIcon.ShowBalloonTip(60000, string.Format(UpgradeTexts.TrayUpgradeTitle, currNotify.Name),
                                                   GetUpgradeNotifyText(currNotify.Date, currNotify.Name),
                                                   ToolTipIcon.None);
                            break;
                        case NotificationType.Update:
                            ntfIcon.ShowBalloonTip(60000, string.Format(UpdateTexts.TrayUpdateTitle, currNotify.Name),
                                                   string.Format(UpdateTexts.TrayUpdate, currNotify.Name), ToolTipIcon.None);
                            break;
                        case NotificationType.Reminder:
                            ntfIcon.ShowBalloonTip(60000, ReminderTexts.TrayReminderTitle,
                                                   string.Format(ReminderTexts.TrayReminder, currNotify.Name),
                                                   ToolTipIcon.None);
                            break;
                    }
                });
                // Polls every five seconds until BalloonTipClosed or a click handler clears
                // balloonIsShowing.
                while (true && this.balloonIsShowing)
                {
                    Application.DoEvents();
                    Thread.Sleep(5000);
                }
                // Keeps consecutive balloons at least one hour apart.
                Thread.Sleep(new TimeSpan(1, 0, 0));
            }
        }
        #endregion

        #region Ntf Events
        /// <summary>
        /// Records what follows from a balloon actually being displayed; Update notices change
        /// nothing here.
        /// </summary>
        private void NtfIconBalloonTipShown(object sender, EventArgs e)
        {
            balloonIsShowing = true;
            if (currentNotify != null)
            {
                switch (currentNotify.Type)
                {
                    case NotificationType.Upgrade:
                        // Exists returns null for a name not in the product list, and then nothing
                        // is marked.
                        ProductInfo info = productList.Exists(currentNotify.Name);
                        if (info == null)
                        {
                            return;
                        }
                        bool shouldSave = false;
                        // Every unshown notification dated today or earlier is marked shown, so
                        // FillContextMenu will not queue this product again for the same notices;
                        // with one notice dated yesterday and one next week, only yesterday's is
                        // marked.
                        foreach (Notification notification in info.Notifications)
                        {
                            if (!notification.Shown)
                            {
                                if (notification.Date <= DateTime.Now.Date)
                                {
                                    shouldSave = true;
                                    notification.Shown = true;
                                }
                            }
                        }
                        // Writes the XML only when at least one flag changed.
                        if (shouldSave)
                        {
                            productList.SaveToXml(MainApplication.ProductXmlPath);
                        }
                        break;
                    case NotificationType.Reminder:
                        ProductInfo reminderInfo = productList.Exists(currentNotify.Name);
                        if (reminderInfo != null)
                        {
                            // Moves the next reminder MainApplication.ReminderInterval days past
                            // today; with an interval of 7, a reminder seen today becomes due
                            // again in a week.
                            reminderInfo.ReminderDate = DateTime.Now.Date.AddDays(MainApplication.ReminderInterval);
                            productList.SaveToXml(MainApplication.ProductXmlPath);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Closing the balloon, whether by timeout or by the user, releases the wait loop in
        /// ThreadPoolCallback.
        /// </summary>
        private void NtfIconBalloonTipClosed(object sender, EventArgs e)
        {
            balloonIsShowing = false;
            currentNotify = null;
        }

        private void NtfIconBalloonTipClicked(object sender, EventArgs e)
        {
            // currentNotify is passed by ref with isFirstNotify false, so the field itself is
            // cleared after the click is handled.
            ManageNotificationClicks(ref currentNotify, false);
        }
        #endregion

        #region TrayContextMenu Events
        /// <summary>
        /// Product items carry their update-check link in Tag, and Process.Start hands it to the
        /// system's default handler for that link.
        /// </summary>
        private void ProductToolStripMenuItemClick(object sender, EventArgs e)
        {
            ToolStripItem item = (ToolStripItem)sender;
            if (item.Tag != null && !string.IsNullOrEmpty(item.Tag.ToString()))
            {
                OpenLink(item.Tag.ToString());
            }
        }

        /// <summary>
        /// Language items carry the suffix of their resource key, such as EN, in Tag.
        /// </summary>
        private void LanguageToolStripMenuItemClick(object sender, EventArgs e)
        {
            ToolStripItem item = (ToolStripItem)sender;
            if (item.Tag != null && !string.IsNullOrEmpty(item.Tag.ToString()))
            {
                // A tag that is not a member name of Languages makes Enum.Parse throw.
                Languages lang = (Languages)Enum.Parse(typeof(Languages), item.Tag.ToString());
                // Each case does the same steps for its language: check mark, lowercased code, UI
                // culture, a rebuilt menu with new texts and links, and the stored registry value.
                // The culture is set before the rebuild so the rebuilt menu uses it.
                switch (lang)
                {
                    case Languages.EN:
                        ((ToolStripMenuItem)item).Checked = true;
                        language = Languages.EN.ToString().ToLower();
                        Thread.CurrentThread.CurrentUICulture = GetCulture(language);
                        FillContextMenu();
                        WriteLanguage(Languages.EN.ToString());
                        break;
                    case Languages.GR:
                        ((ToolStripMenuItem)item).Checked = true;
                        language = Languages.GR.ToString().ToLower();
                        Thread.CurrentThread.CurrentUICulture = GetCulture(language);
                        FillContextMenu();
                        WriteLanguage(Languages.GR.ToString());
                        break;
                    case Languages.FR:
                        ((ToolStripMenuItem)item).Checked = true;
                        language = Languages.FR.ToString().ToLower();
                        Thread.CurrentThread.CurrentUICulture = GetCulture(language);
                        FillContextMenu();
                        WriteLanguage(Languages.FR.ToString());
                        break;
                    case Languages.HU:
                        ((ToolStripMenuItem)item).Checked = true;
                        language = Languages.HU.ToString().ToLower();
                        Thread.CurrentThread.CurrentUICulture = GetCulture(language);
                        FillContextMenu();
                        WriteLanguage(Languages.HU.ToString());
                        break;
                }
                // The tooltip is reset after the switch so it shows the new culture's title.
                ntfIcon.Text = OtherTexts.ContextTitle;
            }
        }

        /// <summary>
        /// Postpones all notices to 14 days from today through the product list's NotifyAfter,
        /// saves, and closes the tray.
        /// </summary>
        private void NotifyLaterToolStripMenuItemClick(object sender, EventArgs e)
        {
            productList.NotifyAfter = DateTime.Now.Date.AddDays(14);
            productList.SaveToXml(MainApplication.ProductXmlPath);
            Close();
        }

        /// <summary>
        /// Asks MainApplication to schedule the next check for tomorrow, then closes without saving
        /// any product data.
        /// </summary>
        private void CloseToolStripMenuItemClick(object sender, EventArgs e)
        {
            MainApplication.ScheduleCheck(DateTime.Now.Date.AddDays(1));
            this.Close();
        }
        #endregion

        #region ContextMenu

        /// <summary>
        /// Rebuilds the whole menu and, alongside it, notifyList and firstNotify, so it alone
        /// decides which balloons will be shown. The order is title and separator, sorted product
        /// items, separator and language submenu, then separator, postpone and close. It is called
        /// from the constructors and after every language change; the links embed the language, so
        /// they must be rebuilt then.
        /// </summary>
        private void FillContextMenu()
        {
            // Reset here because each rebuild recomputes them from the lists.
            firstNotify = null;
            ctxMenuTray.Items.Clear();
            // The title is a bold label rather than a menu item, so clicking it does nothing.
            ToolStripItem title = new ToolStripLabel(OtherTexts.ContextTitle, null, false);
            title.Font = new Font(
                title.Font.FontFamily,
                title.Font.SizeInPoints,
                FontStyle.Bold,
                title.Font.Unit,
                title.Font.GdiCharSet,
                title.Font.GdiVerticalFont);
            title.Tag = "Title";
            ctxMenuTray.Items.Add(title);

            ToolStripItem topSeparator = new ToolStripSeparator
            {
                Tag = "TopSeparator"
            };
            ctxMenuTray.Items.Add(topSeparator);

            if (notifyList != null)
            {
                notifyList.Clear();
            }

            // Product items from all three lists are gathered here and sorted together before
            // being added.
            ArrayList itemsToSort = new ArrayList();

            if (upgradeList != null && upgradeList.Count > 0)
            {
                foreach (string productName in upgradeList)
                {
                    ProductInfo info = productList.Exists(productName);
                    if (info != null)
                    {
                        // Substring(6) drops the first six characters of the stored name for the
                        // label, so names are expected to be at least six characters long; the
                        // full name goes into Name for the duplicate check below. Tag holds the
                        // update-check link built from the product id, the user CLSID (empty when
                        // it is Guid.Empty), the current version and the uppercased language.
                        ToolStripItem upgItem = new ToolStripMenuItem(info.Name.Substring(6), null,
                                                                  ProductToolStripMenuItemClick)
                        {
                            Tag =
                                string.Format(
                                    "http://update.vendor.example/check_update.asp?prid={0}&CLSID={1}&vers={2}&lang={3}",
                                    info.Id,
                                    info.UserCLSID == Guid.Empty ? string.Empty : (object)info.UserCLSID,
                                    info.CurrentVersion,
                                    language.ToUpper())
                        };
                        upgItem.Name = info.Name;
                        itemsToSort.Add(upgItem);

                        // add ends false when the product has an unshown notification dated today
                        // or earlier, and only then is an upgrade balloon queued; a product whose
                        // notices are all shown or still in the future gets a menu item but no
                        // balloon.
                        bool add = true;
                        foreach (Notification notification in info.Notifications)
                        {
                            if (!notification.Shown)
                            {
                                if (notification.Date <= DateTime.Now.Date)
                                {
                                    add = false;
                                    break;
                                }
                            }
                        }
                        if (!add && notifyList != null)
                        {
                            notifyList.Add(new NotifyObject(info.Name, info.LicenseExpires, upgItem.Tag.ToString(), NotificationType.Upgrade));
                        }
                        // firstNotify takes the first product met in list order, whether or not a
                        // balloon is queued for it.
                        if (firstNotify == null)
                        {
                            firstNotify = new NotifyObject(info.Name, info.LicenseExpires, upgItem.Tag.ToString(), NotificationType.Upgrade);
                        }
                    }
                }
            }
            if (updateList != null && updateList.Count > 0)
            {
                foreach (string productName in updateList)
                {
                    ProductInfo info = productList.Exists(productName);
                    if (info != null)
                    {
                        ToolStripItem upItem = new ToolStripMenuItem(info.Name.Substring(6), null,
                                                                  ProductToolStripMenuItemClick)
                        {
                            Tag =
                                string.Format(
                                    "http://update.vendor.example/check_update.asp?prid={0}&CLSID={1}&vers={2}&lang={3}",
                                    info.Id,
                                    info.UserCLSID == Guid.Empty ? string.Empty : (object)info.UserCLSID,
                                    info.CurrentVersion,
                                    language.ToUpper())
                        };
                        upItem.Name = info.Name;
                        itemsToSort.Add(upItem);

                        // Only the product named first in updateList gets a balloon, and that
                        // product is also moved to the end of productList through MoveToEnd.
                        if (updateList[0] == info.Name && notifyList != null)
                        {
                            notifyList.Add(new NotifyObject(info.Name, upItem.Tag.ToString()));
                            productList.MoveToEnd(info.Name);
                        }
                        if (firstNotify == null)
                        {
                            firstNotify = new NotifyObject(info.Name, upItem.Tag.ToString());
                        }
                    }
                }
            }
            if (reminderList != null && reminderList.Count > 0)
            {
                foreach (string productName in reminderList)
                {
                    ProductInfo info = productList.Exists(productName);
                    if (info != null && notifyList != null)
                    {
                        // Reminder items show the product name inside the ContextReminder text and
                        // have no Name set; every reminder product found queues a balloon.
                        ToolStripItem reminItem = new ToolStripMenuItem(string.Format(ReminderTexts.ContextReminder, info.Name.Substring(6)), null,
                                                                  ProductToolStripMenuItemClick)
                        {
                            Tag =
                                string.Format(
                                    "http://update.vendor.example/check_update.asp?prid={0}&CLSID={1}&vers={2}&lang={3}",
                                    info.Id,
                                    info.UserCLSID == Guid.Empty ? string.Empty : (object)info.UserCLSID,
                                    info.CurrentVersion,
                                    language.ToUpper())
                        };
                        itemsToSort.Add(reminItem);

                        // For reminders, the reminder date is the date carried by the notice.
                        notifyList.Add(new NotifyObject(info.Name, info.ReminderDate, reminItem.Tag.ToString(), NotificationType.Reminder));
                        if (firstNotify == null)
                        {
                            firstNotify = new NotifyObject(info.Name, info.ReminderDate, reminItem.Tag.ToString(), NotificationType.Reminder);
                        }
                    }
                }
            }
            // ToolStripItemComparer sets one order for the items from all lists.
            itemsToSort.Sort(new ToolStripItemComparer());
            for (int i = 0; i < itemsToSort.Count; i++)
            {
                // A product named in both the upgrade and the update list yields two items with
                // the same Name, and only the first one after sorting is added. Reminder items have
                // no Name; Mono's ContainsKey would match them with the unnamed fixed items.
                string itemName = ((ToolStripMenuItem)itemsToSort[i]).Name;
                if (string.IsNullOrEmpty(itemName) || !ctxMenuTray.Items.ContainsKey(itemName))
                {
                    ctxMenuTray.Items.Add((ToolStripMenuItem)itemsToSort[i]);
                }
            }

            ToolStripMenuItem languageMenu = new ToolStripMenuItem(OtherTexts.ContextLanguage);
            ArrayList languageMenuItems = new ArrayList();
            // Every OtherTexts resource key that starts with Lang becomes a language item,
            // labelled with its value and tagged with the rest of the key, so a key LangEN gives
            // the tag EN. With tryParents true, a culture without its own resource set falls back
            // to its parent's set.
            foreach (DictionaryEntry entry in OtherTexts.ResourceManager.GetResourceSet(CultureInfo.CurrentUICulture, false, true))
            {
                string langKeyPrefix = "Lang";
                if (entry.Key.ToString().StartsWith(langKeyPrefix))
                {
                    ToolStripMenuItem langMenu = new ToolStripMenuItem(entry.Value.ToString(), null,
                                                                 LanguageToolStripMenuItemClick)
                    {
                        Tag = entry.Key.ToString().Substring(langKeyPrefix.Length)
                    };
                    // The item matching the current language, compared without case, is checked.
                    if (string.Compare(langMenu.Tag.ToString(), this.language, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        langMenu.Checked = true;
                    }
                    languageMenuItems.Add(langMenu);
                }
            }
            languageMenuItems.Sort(new ToolStripItemComparer());
            for (int i = 0; i < languageMenuItems.Count; i++)
            {
                languageMenu.DropDownItems.Add((ToolStripMenuItem)languageMenuItems[i]);
            }
            ToolStripItem middleSeparator = new ToolStripSeparator
            {
                Tag = "MiddleSeparator"
            };
            ctxMenuTray.Items.Add(middleSeparator);
            ctxMenuTray.Items.Add(languageMenu);
            
            // Fixed bottom items for postponing and closing. Counting the title, three separators
            // and the language menu, the menu holds seven items besides the products.
            ToolStripMenuItem notifyLaterMenuItem = new ToolStripMenuItem(OtherTexts.ContextNotifyLater, null,
                                                              NotifyLaterToolStripMenuItemClick)
            {
                Tag = "NotifyLater"
            };

            ToolStripMenuItem closeMenuItem = new ToolStripMenuItem(OtherTexts.ContextClose, null,
                                                              CloseToolStripMenuItemClick)
            {
                Tag = "Close"
            };

            ToolStripItem bottomSeparator = new ToolStripSeparator
                                          {
                                              Tag = "BottomSeparator"
                                          };
            ctxMenuTray.Items.Add(bottomSeparator);
            ctxMenuTray.Items.Add(notifyLaterMenuItem);
            ctxMenuTray.Items.Add(closeMenuItem);
        }
        #endregion

        #region Manage Notification Clicks

        private void NtfIconMouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // NotifyIcon opens its ContextMenuStrip only on a right click, so the non-public
                // ShowContextMenu is invoked through reflection to let a left click show the same
                // menu. This happens when there are two or more products (seven fixed items plus
                // products, so more than eight) or when the first item is a reminder. With a
                // single upgrade or update product the menu holds eight items, and the left click
                // opens that product's dialog directly.
                if (ctxMenuTray.Items.Count > 8 || firstNotify.Type == NotificationType.Reminder)
                {
                    MethodInfo mi = typeof(NotifyIcon).GetMethod("ShowContextMenu",
                                             BindingFlags.Instance | BindingFlags.NonPublic);
                    // Mono's NotifyIcon has no such method; the menu is then shown at the cursor.
                    if (mi != null)
                    {
                        mi.Invoke(ntfIcon, null);
                    }
                    else
                    {
                        ctxMenuTray.Show(Cursor.Position);
                    }
                }
                else
                {
                    // isFirstNotify true keeps firstNotify set, so later left clicks still work.
                    ManageNotificationClicks(ref firstNotify, true);
                }
            }
        }

        /// <summary>
        /// Handles one notice and then clears the caller's field through ref, unless it is the
        /// first-notify object.
        /// </summary>
        private void ManageNotificationClicks(ref NotifyObject notifyObject, bool isFirstNotify)
        {
            switch (notifyObject.Type)
            {
                case NotificationType.Upgrade:
                    // A second click while the dialog is open only brings that dialog to the
                    // front.
                    if (formUpgrade == null)
                    {
                        bool ignoreUpgrades = false;
                        ProductInfo info = productList.Exists(notifyObject.Name);
                        if (info != null)
                        {
                            ignoreUpgrades = info.IgnoreUpgrades;
                        }
                        formUpgrade = new FormUpgrade(notifyObject, ignoreUpgrades);
                        // The dialog's choice is copied into the local during FormClosing; an
                        // exception while reading it is swallowed and the earlier value is kept.
                        formUpgrade.FormClosing += (e, j) =>
                            {
                                try
                                {
                                    ignoreUpgrades = formUpgrade.IgnoreUpgrades;
                                }
                                catch (Exception)
                                {
                                }
                            };
                        // Clearing the field once the dialog has closed lets the next click open a
                        // new one.
                        formUpgrade.FormClosed += (e, j) =>
                            {
                                formUpgrade = null;
                            };
                        // OK and Cancel both store a changed ignore choice; OK also closes the
                        // tray, while Cancel leaves it running. Other results change nothing.
                        switch (formUpgrade.ShowDialog(this))
                        {
                            case DialogResult.OK:
                                if (info != null)
                                {
                                    if (ignoreUpgrades != info.IgnoreUpgrades)
                                    {
                                        info.IgnoreUpgrades = ignoreUpgrades;
                                        productList.SaveToXml(MainApplication.ProductXmlPath);
                                    }
                                }
                                Close();
                                break;
                            case DialogResult.Cancel:
                                if (info != null)
                                {
                                    if (ignoreUpgrades != info.IgnoreUpgrades)
                                    {
                                        info.IgnoreUpgrades = ignoreUpgrades;
                                        productList.SaveToXml(MainApplication.ProductXmlPath);
                                    }
                                }
                                break;
                        }
                    }
                    else
                    {
                        formUpgrade.BringToFront();
                    }
                    break;
                case NotificationType.Update:
                    if (formUpdate == null)
                    {
                        // The dialog works with the inverse of AutoUpdate: doNotAutoCheck true
                        // means automatic checks are off.
                        bool doNotAutoCheck = false;
                        ProductInfo info = productList.Exists(notifyObject.Name);
                        if (info != null)
                        {
                            doNotAutoCheck = !info.AutoUpdate;
                        }
                        formUpdate = new FormUpdate(notifyObject, doNotAutoCheck);
                        formUpdate.FormClosing += (s, args) =>
                        {
                            try
                            {
                                doNotAutoCheck = formUpdate.DoNotCheck;
                            }
                            catch (Exception)
                            {
                            }
                        };
                        formUpdate.FormClosed += (s, args) =>
                            {
                                formUpdate = null;
                            };
                        // Ignore clears HasUpdate, sets IgnoreDate to one month ahead less a day
                        // (day 10 of one month gives day 9 of the next), saves and closes. Retry
                        // and Cancel move the product to the end of the list and save, and OK only
                        // closes.
                        switch (formUpdate.ShowDialog(this))
                        {
                            case DialogResult.Ignore:
                                if (info != null)
                                {
                                    info.HasUpdate = false;
                                    info.IgnoreDate = DateTime.Now.Date.AddMonths(1).AddDays(-1);
                                    productList.SaveToXml(MainApplication.ProductXmlPath);
                                }
                                Close();
                                break;
                            case DialogResult.Retry:
                                productList.MoveToEnd(notifyObject.Name);
                                productList.SaveToXml(MainApplication.ProductXmlPath);
                                break;
                            case DialogResult.OK:
                                Close();
                                break;
                            case DialogResult.Cancel:
                                productList.MoveToEnd(notifyObject.Name);
                                productList.SaveToXml(MainApplication.ProductXmlPath);
                                break;
                        }
                        // Runs after every dialog result, even for a product not in the list, and
                        // writes the possibly changed choice as the registry AutoUpdate flag.
                        UpdateAutoUpdateCheckRegistry(notifyObject.Name, !doNotAutoCheck);
                    }
                    else
                    {
                        formUpdate.BringToFront();
                    }
                    break;
                case NotificationType.Reminder:
                    // Reminders open no dialog: the link is opened and the tray closes.
                    OpenLink(notifyObject.Link);
                    Close();
                    break;
            }
            // Clearing the flag lets the pool thread move on even if no BalloonTipClosed event
            // follows.
            balloonIsShowing = false;
            if (!isFirstNotify)
            {
                notifyObject = null;
            }
        }
        #endregion

        /// <summary>
        /// Maps the product name to a registry key through two resource tables. The key of the
        /// SupportedProductsNames entry whose value equals the name is looked up in
        /// SupportedProductsRegistryKeys, and the flag is written as a DWORD 1 or 0 under that
        /// subkey of the current user's software key. An unknown name or an empty registry key
        /// writes nothing, and any exception is logged rather than thrown.
        /// </summary>
        private void UpdateAutoUpdateCheckRegistry(string productName, bool autoUpdate)
        {
            try
            {
                foreach (DictionaryEntry entry in SupportedProductsNames.ResourceManager.GetResourceSet(Thread.CurrentThread.CurrentUICulture, true, true))
                {
                    if (productName.Equals(entry.Value))
                    {
                        string registryKey = SupportedProductsRegistryKeys.ResourceManager.GetString(entry.Key.ToString());
                        if (string.IsNullOrEmpty(registryKey))
                        {
                            break;
                        }
                        RegistryHelper.WriteRegistry(Registry.CurrentUser, Path.Combine("SOFTWARE\\braveBex",
                                                                    registryKey), RegistryKeys.AutoUpdate.ToString(),
                                         autoUpdate ? 1.ToString(CultureInfo.InvariantCulture) : 0.ToString(CultureInfo.InvariantCulture), RegistryValueKind.DWord);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Log(ex, LogErrorTypes.Error);
            }
        }

        /// <summary>
        /// Chooses the balloon text from the number of days between the expiry date and today. Five
        /// days ahead gives TrayWillExpire with 5, today gives TrayNowExpires, 30 days past gives
        /// TrayExpired with 30, and 91 or more days past gives TrayExpired3Months. Exactly 90 days
        /// past still uses TrayExpired.
        /// </summary>
        private string GetUpgradeNotifyText(DateTime upgradeDate, string productName)
        {
            if (upgradeDate > DateTime.Now.Date)
            {
                return string.Format(UpgradeTexts.TrayWillExpire, productName,
                                     (upgradeDate - DateTime.Now.Date).Days);
            }
            if (upgradeDate == DateTime.Now.Date)
            {
                return string.Format(UpgradeTexts.TrayNowExpires, productName);
            }
            if ((DateTime.Now.Date - upgradeDate).Days > 90)
            {
                return string.Format(UpgradeTexts.TrayExpired3Months, productName);
            }
            return string.Format(UpgradeTexts.TrayExpired, productName,
                                 (DateTime.Now.Date - upgradeDate).Days);
        }

        
        /// <summary>
        /// The culture for a lowercased language code. A code the system knows no culture for,
        /// such as gr under Mono, gives the invariant culture and so the neutral texts.
        /// </summary>
        private static CultureInfo GetCulture(string name)
        {
            try
            {
                return new CultureInfo(name, false);
            }
            catch (CultureNotFoundException)
            {
                return CultureInfo.InvariantCulture;
            }
        }

        /// <summary>
        /// Hands a link to the system's handler for it; where there is none, as on a machine
        /// without a browser, the failure is logged.
        /// </summary>
        private void OpenLink(string link)
        {
            try
            {
                Process.Start(link);
            }
            catch (Win32Exception ex)
            {
                logger.Log("Could not open " + link + ": " + ex.Message, LogErrorTypes.Warning);
            }
        }

        #region Language / GetRegistry
        /// <summary>
        /// Stores the chosen language code, such as EN, as a string value under the updater's key
        /// in the current user's registry; a false result is logged as a warning and an exception
        /// as an error, and nothing is thrown.
        /// </summary>
        private void WriteLanguage(string lang)
        {
            try
            {
                if (
                    !RegistryHelper.WriteRegistry(Registry.CurrentUser,
                                  Path.Combine("SOFTWARE\\braveBex",
                                               "braveBex-Updater"),
                                  RegistryKeys.Language.ToString(), lang,
                                  RegistryValueKind.String))
                {
                    logger.Log("Could not write new language value to registry.", LogErrorTypes.Warning);
                }
            }
            catch (Exception ex)
            {
                logger.Log(new Exception("Could not write default StartDelay value to registry.", ex), LogErrorTypes.Error);
            }
        }

        /// <summary>
        /// Reads the stored language; an empty value, the No Entry marker or an exception falls
        /// back to the thread's two-letter UI language, such as en, so a value is always returned.
        /// </summary>
        private string GetLanguage()
        {
            string lang;
            try
            {
                lang = RegistryHelper.ReadRegistry(Registry.CurrentUser,
                                                   Path.Combine("SOFTWARE\\braveBex", "braveBex-Updater"),
                                                   RegistryKeys.Language.ToString());
                if (string.IsNullOrEmpty(lang) || lang == RegistryHelper.NoEntry)
                {
                    lang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
                    logger.Log("Could not parse language from the registry.. Assuming it is default: " + lang,
                                    LogErrorTypes.Warning);
                }
                else
                {
                    logger.Log("Parsed language from registry, current language is: " + lang,
                                    LogErrorTypes.Information);
                }
            }
            catch (Exception)
            {
                lang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
                logger.Log("Could not parse language from the registry.. Assuming it is default: " + lang,
                                LogErrorTypes.Warning);
            }

            return lang;
        }
        #endregion
        #endregion
    }
}
