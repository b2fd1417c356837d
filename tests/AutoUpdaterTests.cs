using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Auto_Updater;
using Auto_Updater.AutoUpdateChecker;
using LORVETRO.Messaging;
using Logger;
using MainData;
using MainData.Classes;
using Microsoft.Win32;
using NotificationsServer;
using Redemption;
using Xunit;

namespace vCardWizard.Tests
{
    /// <summary>
    /// Runs the updater's start (MainApplication.Main) in this process against the update-server
    /// stand-in, with one installed product ("Brave Product 1", id 1) seeded in the Mono registry.
    /// </summary>
    [Collection("MainData")]
    public class AutoUpdaterTests : IDisposable
    {
        const string UpdaterKey = @"SOFTWARE\braveBex\braveBex-Updater";
        const string ProductKey = @"SOFTWARE\braveBex\Product1";
        const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\BraveProduct1";
        static readonly string[] UpdaterValues = { "StartDelay", "CheckInterval", "ReminderInterval", "CheckDate", "Enabled", "Language", "LastNotificationsShown" };

        readonly string root = Path.Combine(Path.GetTempPath(), "autoupdater-" + Guid.NewGuid().ToString("N"));
        readonly string versions;
        readonly string oldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        readonly UpdateServer.Server server;

        public AutoUpdaterTests()
        {
            Directory.CreateDirectory(root);
            Consts.DataFolder = Path.Combine(root, "data");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
            ClearRegistry();
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(UninstallKey))
            {
                key.SetValue("Publisher", "braveBex Corporation");
                key.SetValue("DisplayName", "Brave Product 1");
                key.SetValue("DisplayVersion", "1.0.0");
                key.SetValue("InstallDate", "20260101");
            }
            SetUpdater("StartDelay", 0);
            SetUpdater("Language", "EN");

            versions = Path.Combine(root, "versions.txt");
            File.WriteAllText(versions, "");
            string url = $"http://127.0.0.1:{FreePort()}/";
            server = new UpdateServer.Server(url, versions);
            server.Start();
            Auto_Updater.Properties.Settings.Default["Auto_Updater_AutoUpdateChecker_Checker"] = url + "Checker.asmx";
        }

        public void Dispose()
        {
            server.Dispose();
            ClearRegistry();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfigHome);
            Directory.Delete(root, true);
        }

        static void ClearRegistry()
        {
            Registry.LocalMachine.DeleteSubKeyTree(UninstallKey, false);
            Registry.CurrentUser.DeleteSubKeyTree(ProductKey, false);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(UpdaterKey))
            {
                foreach (string name in UpdaterValues)
                {
                    key.DeleteValue(name, false);
                }
            }
        }

        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        static void SetUpdater(string name, object value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(UpdaterKey))
                key.SetValue(name, value);
        }

        static object Read(string path, string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path))
                return key?.GetValue(name);
        }

        /// <summary>Polls the condition; one that throws (a file being written) counts as not yet.</summary>
        static bool WaitFor(Func<bool> condition, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (true)
            {
                try
                {
                    if (condition())
                    {
                        return true;
                    }
                }
                catch (InvalidOperationException)
                {
                }
                if (DateTime.Now > end)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
        }

        static object Call(object target, string method, params object[] args)
        {
            Type type = target as Type ?? target.GetType();
            return type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
                       .Invoke(target is Type ? null : target, args);
        }

        static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        static DateTime CheckDate() => DateTime.ParseExact((string)Read(UpdaterKey, "CheckDate"), CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, CultureInfo.InvariantCulture);

        static string Log() => File.ReadAllText(LogManager.Instance.GetLogger().FilePath);

        static Products Saved() => new Products().LoadFromXml(MainApplication.ProductXmlPath);

        /// <summary>
        /// The running tray's product list. While the tray runs, the tests read this rather than
        /// Products.xml: a read could overlap the tray's own write of the file, which then fails.
        /// </summary>
        static Products Live(FormTray tray) => Field<Products>(tray, "productList");

        /// <summary>
        /// Runs the steps of MainApplication.Main after its argument handling (Main itself needs
        /// an entry assembly, which a test host lacks) on a UI thread, and returns that thread.
        /// </summary>
        static Thread StartRun()
        {
            var thread = new Thread(() =>
            {
                typeof(MainApplication).GetField("_logger", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, LogManager.Instance.GetLogger());
                bool onlyMessages = !(bool)Call(typeof(MainApplication), "IsEnabled");
                if (!onlyMessages)
                {
                    Call(typeof(MainApplication), "ParseIntervals");
                }
                MainApplication.ScheduleTask();
                Call(typeof(MainApplication), "ExecProgram", onlyMessages);
                MessageObserver.Instance.Wait();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return thread;
        }

        static FormTray WaitForTray()
        {
            FormTray tray = null;
            Assert.True(WaitFor(() => (tray = Application.OpenForms.OfType<FormTray>().FirstOrDefault()) != null), "the tray did not start");
            return tray;
        }

        /// <summary>
        /// The balloon closes (as on its timeout), so the tray's balloon loop stops calling into the
        /// UI from its pool thread, which this long-lived test process would otherwise keep doing.
        /// </summary>
        static void CloseBalloon(FormTray tray)
        {
            Call(tray, "NtfIconBalloonTipClosed", tray, EventArgs.Empty);
        }

        /// <summary>Left click on the tray icon, handled on the tray's thread.</summary>
        static void LeftClick(FormTray tray)
        {
            tray.BeginInvoke((Action)(() => Call(tray, "NtfIconMouseUp", tray, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0))));
        }

        static void Answer<TForm>(DialogResult result, bool check) where TForm : Form
        {
            TForm form = null;
            Assert.True(WaitFor(() => (form = Application.OpenForms.OfType<TForm>().FirstOrDefault(f => f.Visible)) != null), typeof(TForm).Name + " did not open");
            form.Invoke((Action)(() =>
            {
                IEnumerable<Control> all = form.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).ToList();
                all.Concat(all.SelectMany(c => c.Controls.Cast<Control>())).OfType<CheckBox>().Single().Checked = check;
                form.DialogResult = result;
            }));
            Assert.True(WaitFor(() => !form.Visible));
        }

        static void ClickMenu(FormTray tray, string tag)
        {
            tray.Invoke((Action)(() =>
            {
                var items = Field<ContextMenuStrip>(tray, "ctxMenuTray").Items.Cast<ToolStripItem>().ToList();
                items.AddRange(items.OfType<ToolStripMenuItem>().SelectMany(m => m.DropDownItems.Cast<ToolStripItem>()).ToList());
                ToolStripItem item = items.FirstOrDefault(i => tag.Equals(i.Tag));
                Assert.True(item != null, "no menu item " + tag + " in " + string.Join(", ", items.Select(i => i.Tag)));
                item.PerformClick();
            }));
        }

        [Fact]
        public void UpdateCheck_NewerVersionOnServer_TrayOffersUpdate_RetryKeepsIt_IgnoreClosesIt()
        {
            File.WriteAllText(versions, "1 1.2.3 - false\n2 9.0.0 - false\n");
            Thread run = StartRun();
            FormTray tray = WaitForTray();

            ProductInfo product = Saved().Exists(1);
            Assert.True(product.HasUpdate);
            Assert.Equal("1.2.3", product.VersionOnServer.ToString());
            Assert.True(Field<NotifyIcon>(tray, "ntfIcon").Visible);
            Assert.True(WaitFor(() => Field<bool>(tray, "balloonIsShowing")), "no balloon shown");
            CloseBalloon(tray);

            LeftClick(tray);
            Answer<FormUpdate>(DialogResult.Retry, true);
            Assert.True(WaitFor(() => Equals(0, Read(ProductKey, "AutoUpdate"))));
            Assert.True(run.IsAlive);

            LeftClick(tray);
            Answer<FormUpdate>(DialogResult.Ignore, false);
            Assert.True(run.Join(TimeSpan.FromSeconds(20)));
            product = Saved().Exists(1);
            Assert.False(product.HasUpdate);
            Assert.Equal(DateTime.Today.AddMonths(1).AddDays(-1), product.IgnoreDate);
            Assert.Equal(1, Read(ProductKey, "AutoUpdate"));
            Assert.Equal(DateTime.Today.AddMonths(1), CheckDate());
        }

        [Fact]
        public void Upgrade_LicenceNoticeDue_BalloonMarksItShown_FormUpgradeStoresIgnore_CloseMovesCheckToTomorrow_IgnoreLastsAcrossStart()
        {
            DateTime expires = DateTime.Today.AddDays(7);
            File.WriteAllText(versions, $"1 1.0.0 {expires:yyyy-MM-dd} false\n");
            Thread run = StartRun();
            FormTray tray = WaitForTray();

            Assert.True(WaitFor(() => Live(tray).Exists(1).Notifications.Any(n => n.Shown)), "no balloon shown");
            CloseBalloon(tray);
            List<Notification> notices = Live(tray).Exists(1).Notifications;
            Assert.Equal(new[] { expires.AddMonths(-1), expires.AddDays(-7), expires, expires.AddDays(7), expires.AddMonths(1) }, notices.Select(n => n.Date));
            Assert.Equal(new[] { true, true, false, false, false }, notices.Select(n => n.Shown));

            LeftClick(tray);
            Answer<FormUpgrade>(DialogResult.Cancel, true);
            Assert.True(WaitFor(() => Live(tray).Exists(1).IgnoreUpgrades));
            Assert.True(run.IsAlive);

            ClickMenu(tray, "Close");
            Assert.True(run.Join(TimeSpan.FromSeconds(20)));
            Assert.Equal(DateTime.Today.AddDays(1), CheckDate());
            ProductInfo saved = Saved().Exists(1);
            Assert.True(saved.IgnoreUpgrades);
            Assert.Equal(new[] { true, true, false, false, false }, saved.Notifications.Select(n => n.Shown));

            // The next start scans the installed products again and keeps the choice.
            Assert.True(StartRun().Join(TimeSpan.FromSeconds(20)));
            Assert.True(Saved().Exists(1).IgnoreUpgrades);
        }

        [Fact]
        public void Reminder_DueDateMovedByInterval_Menu_LinkLanguageAndNotifyLater()
        {
            new Products
            {
                FoundProducts = { new ProductInfo { Name = "Brave Product 1", Id = 1, Installed = true, InstallDate = new DateTime(2026, 1, 1), ReminderDate = DateTime.Today.AddDays(-1) } }
            }.SaveToXml(MainApplication.ProductXmlPath);
            SetUpdater("ReminderInterval", 30);
            Thread run = StartRun();
            FormTray tray = WaitForTray();
            Assert.True(WaitFor(() => Live(tray).Exists(1).ReminderDate == DateTime.Today.AddDays(30)), "no balloon shown");
            CloseBalloon(tray);

            var menu = Field<ContextMenuStrip>(tray, "ctxMenuTray");
            LeftClick(tray);
            Assert.True(WaitFor(() => menu.Visible), "left click shows no menu");
            ClickMenu(tray, "http://update.vendor.example/check_update.asp?prid=1&CLSID=&vers=1.0.0&lang=EN");
            Assert.True(WaitFor(() => Log().Contains("Could not open http://update.vendor.example/check_update.asp?prid=1&CLSID=&vers=1.0.0&lang=EN")));

            ClickMenu(tray, "GR");
            Assert.Equal("GR", Read(UpdaterKey, "Language"));
            ClickMenu(tray, "http://update.vendor.example/check_update.asp?prid=1&CLSID=&vers=1.0.0&lang=GR");

            ClickMenu(tray, "NotifyLater");
            Assert.True(run.Join(TimeSpan.FromSeconds(20)));
            Assert.Equal(DateTime.Today.AddDays(14), Saved().NotifyAfter);
            Assert.Equal(DateTime.Today.AddDays(30), Saved().Exists(1).ReminderDate);
        }

        /// <summary>Writes a key of the Mono registry kept in files: folder/values.xml.</summary>
        static void WriteKey(string folder, string values)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "values.xml"), "<values>" + values + "</values>");
        }

        string ChildUpdaterKey => Path.Combine(root, "home", ".mono", "registry", "CurrentUser", "software", "bravebex", "bravebex-updater");

        /// <summary>
        /// Starts AutoUpdater.exe with its own Mono registry (HOME and MONO_REGISTRY_PATH under the
        /// test folder; StartDelay 0 unless seeded); returns the updater key's values.xml and log.
        /// </summary>
        string[] RunExe(string argument, int seconds = 60)
        {
            string home = Path.Combine(root, "home");
            if (!File.Exists(Path.Combine(ChildUpdaterKey, "values.xml")))
            {
                WriteKey(ChildUpdaterKey, "<value name=\"StartDelay\" type=\"int\">0</value>");
            }
            var start = new ProcessStartInfo("mono", "\"" + new Uri(typeof(MainApplication).Assembly.CodeBase).LocalPath + "\" " + argument) { UseShellExecute = false };
            start.EnvironmentVariables["HOME"] = home;
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(home, ".config");
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(root, "machine");
            start.EnvironmentVariables["PATH"] = AppDomain.CurrentDomain.BaseDirectory + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            using (Process process = Process.Start(start))
            {
                Assert.True(process.WaitForExit(seconds * 1000));
                Assert.Equal(0, process.ExitCode);
            }
            string log = Path.Combine(home, ".config", "braveBex", "braveBex-Updater", "Logs", "AutoUpdater.log");
            string[] result = { File.ReadAllText(Path.Combine(ChildUpdaterKey, "values.xml")), File.ReadAllText(log) };
            File.Delete(log);
            return result;
        }

        [Fact]
        public void EnableDisable_FirstArgumentWritesEnabled_DisabledOrSwitchRunChecksOnlyMessages()
        {
            string[] run = RunExe("Disable");
            Assert.Contains("<value name=\"Enabled\"\ntype=\"int\">0</value>", run[0]);
            Assert.DoesNotContain("StartDelay from the registry", run[1]);
            Assert.Contains("Application closed.", run[1]);

            // Every start keeps the logon task (schtasks stand-in): created first, then pointed at the program again.
            string exe = new Uri(typeof(MainApplication).Assembly.CodeBase).LocalPath;
            string taskFile = Path.Combine(root, "home", ".config", "schtasks", "braveBex updater.xml");
            System.Xml.Linq.XDocument task = System.Xml.Linq.XDocument.Load(taskFile);
            Assert.Equal(new[] { Auto_Updater.Texts.OtherTexts.OtherTexts.TaskDescription, exe }, new[] { "Description", "Command" }.Select(n => task.Descendants().Single(e => e.Name.LocalName == n).Value));
            Assert.Single(task.Descendants().Where(e => e.Name.LocalName == "LogonTrigger"));
            File.WriteAllText(taskFile, task.ToString().Replace(exe, "old.exe"));

            run = RunExe("Enable");
            Assert.Contains("<value name=\"Enabled\"\ntype=\"int\">1</value>", run[0]);
            Assert.Contains("Parsed StartDelay from the registry - 0", run[1]);
            Assert.Contains("Did not find any installed products.", run[1]);
            Assert.Contains(exe, File.ReadAllText(taskFile));

            run = RunExe(Consts.CheckOnlyMessages);
            Assert.Contains("<value name=\"Enabled\"\ntype=\"int\">1</value>", run[0]);
            Assert.DoesNotContain("StartDelay from the registry", run[1]);
        }

        [Fact]
        public void MessageOnlyRun_ObserverDeliversMessage_NoServerCheck()
        {
            Guid productGuid = Guid.NewGuid();
            WriteKey(Path.Combine(root, "home", ".mono", "registry", "CurrentUser", "software", "bravebex", "product1"), $"<value name=\"GUID\" type=\"string\">{productGuid}</value>");
            WriteKey(Path.Combine(root, "machine", "LocalMachine", "software", "microsoft", "windows", "currentversion", "uninstall", "braveproduct1"),
                     "<value name=\"Publisher\" type=\"string\">braveBex Corporation</value><value name=\"DisplayName\" type=\"string\">Brave Product 1</value>");
            string messages = Path.Combine(root, "messages");
            Guid id = Guid.NewGuid();
            Directory.CreateDirectory(Path.Combine(messages, id.ToString("N")));
            File.WriteAllText(Path.Combine(messages, id.ToString("N"), "page.html"), "<html><head><title>News</title></head><body>For %GUID%</body></html>");
            File.WriteAllText(Path.Combine(messages, "messages.json"), $"[{{\"Id\":\"{id}\",\"ProductId\":1,\"Link\":\"{id:N}\",\"Date\":\"{DateTime.Now.AddDays(-1):s}\",\"ExpirationDate\":\"{DateTime.Now.AddDays(1):s}\"}}]");
            Environment.SetEnvironmentVariable(RDOSession.StoreVariable, Path.Combine(root, "mailbox"));
            try
            {
                string[] run;
                using (var service = new MessageService(messages))
                {
                    WriteKey(ChildUpdaterKey, $"<value name=\"NotificationsUrl\" type=\"string\">{service.MessagesUrl}</value>");
                    run = RunExe(Consts.CheckOnlyMessages, 300);
                }
                var session = new RDOSession();
                session.Logon();
                RDOMail mail = Assert.Single(session.GetDefaultFolder(RdoDefaultFolder.Inbox).Items);
                Assert.Equal("News", mail.Subject);
                Assert.Contains("For " + productGuid, mail.HTMLBody);
                Assert.DoesNotContain("CheckDate", run[0]);
                Assert.DoesNotContain("Sending installed products ids", run[1]);
            }
            finally
            {
                Environment.SetEnvironmentVariable(RDOSession.StoreVariable, null);
            }
        }

        [Fact]
        public void Rules_EnabledFlag_IntervalDefaults_NoticeSpacing()
        {
            foreach (var (stored, enabled) in new (object, bool)[] { (1, true), (0, false), (2, false), ("x", true), (null, true) })
            {
                if (stored == null)
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(UpdaterKey, true)) key.DeleteValue("Enabled", false);
                else
                    SetUpdater("Enabled", stored);
                Assert.Equal(enabled, (bool)Call(typeof(MainApplication), "IsEnabled"));
            }

            typeof(MainApplication).GetField("_logger", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, LogManager.Instance.GetLogger());
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(UpdaterKey, true)) key.DeleteValue("StartDelay", false);
            SetUpdater("CheckInterval", "soon");
            Call(typeof(MainApplication), "ParseIntervals");
            Assert.Equal(new object[] { 1, 1, 90 }, new[] { "StartDelay", "CheckInterval", "ReminderInterval" }.Select(n => Read(UpdaterKey, n)));
            Assert.Equal(90, MainApplication.ReminderInterval);

            SetUpdater("LastNotificationsShown", DateTime.Now.AddHours(-23).ToString("s"));
            Assert.False((bool)Call(typeof(MainApplication), "IsTimeToShowNotifications"));
            SetUpdater("LastNotificationsShown", DateTime.Now.AddHours(-24).ToString("s"));
            Assert.True((bool)Call(typeof(MainApplication), "IsTimeToShowNotifications"));
        }

        [Fact]
        public void UpdateProductInfo_ComparesVersions_RebuildsNoticesOnNewExpiry_HonoursIgnoreDate()
        {
            var list = new Products();
            list.FoundProducts.Add(new ProductInfo { Name = "Brave Product 1", Id = 1, Installed = true, CurrentVersion = new ProductVersion(1, 10, 0) });
            list.FoundProducts.Add(new ProductInfo { Name = "Brave Product 2", Id = 2, Installed = true, CurrentVersion = new ProductVersion(1, 2, 0), HasUpdate = true, IgnoreDate = DateTime.Today });
            list.FoundProducts.Add(new ProductInfo { Name = "Brave Product 3", Id = 3, Installed = true, CurrentVersion = new ProductVersion(3, 0, 0) });
            ServerProductInfo Info(int id, int major, int minor, int build, DateTime upgrade) =>
                new ServerProductInfo { Id = id, UpgradeDate = upgrade, VersionOnServer = new ServerVersion { Major = major, Minor = minor, Build = build } };
            var fromServer = new ServerProducts
            {
                InstalledProducts = new[] { Info(1, 1, 9, 5, new DateTime(2027, 5, 10)), Info(2, 1, 3, 0, DateTime.MinValue), Info(3, 3, 0, -1, DateTime.MinValue), Info(9, 9, 9, 9, DateTime.MinValue) }
            };
            var reinstalled = new List<string>();
            string path = Path.Combine(root, "Products.xml");

            ProductManagement.UpdateProductInfo(ref list, fromServer, path, LogManager.Instance.GetLogger(), 7, ref reinstalled);

            Assert.Equal(new[] { false, false, false }, list.FoundProducts.Select(p => p.HasUpdate));
            Assert.Equal(DateTime.Today.AddDays(7), list.Exists(2).ReminderDate);
            Assert.Equal("3.0.0", list.Exists(3).VersionOnServer.ToString());
            Assert.Equal(new DateTime(2027, 4, 10), list.Exists(1).Notifications[0].Date);
            Assert.Empty(list.Exists(2).Notifications);

            list.Exists(1).Notifications[0].Shown = true;
            fromServer.InstalledProducts[0].VersionOnServer.Minor = 11;
            ProductManagement.UpdateProductInfo(ref list, fromServer, path, LogManager.Instance.GetLogger(), 7, ref reinstalled);
            Assert.True(list.Exists(1).HasUpdate);
            Assert.True(list.Exists(1).Notifications[0].Shown);
            Assert.Equal(DateTime.MinValue, list.NotifyAfter);
            Assert.Equal(5, new Products().LoadFromXml(path).Exists(1).Notifications.Count);
        }
    }
}
