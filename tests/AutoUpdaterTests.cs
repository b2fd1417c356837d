using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Auto_Updater;
using LORVETRO.Messaging;
using Logger;
using MainData;
using MainData.Classes;
using Microsoft.Win32;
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
            //Directory.Delete(root, true);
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

        static bool WaitFor(Func<bool> condition, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < end)
            {
                Thread.Sleep(50);
            }
            return condition();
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

        static Products Saved() => new Products().LoadFromXml(MainApplication.ProductXmlPath);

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
            tray.Invoke((Action)(() => Field<ContextMenuStrip>(tray, "ctxMenuTray").Items.Cast<ToolStripItem>()
                                         .Concat(Field<ContextMenuStrip>(tray, "ctxMenuTray").Items.OfType<ToolStripMenuItem>().SelectMany(m => m.DropDownItems.Cast<ToolStripItem>()))
                                         .First(i => tag.Equals(i.Tag)).PerformClick()));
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
            Assert.Equal(DateTime.Today.AddMonths(1), DateTime.ParseExact((string)Read(UpdaterKey, "CheckDate"),
                         System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}
