using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using ZallaVo;

namespace vCardWizard.Tests
{
    /// <summary>The picker runs a modal loop over Application.OpenForms: no other test runs meanwhile.</summary>
    [CollectionDefinition("ZallaVo", DisableParallelization = true)]
    public class ZallaVoCollection { }

    /// <summary>ZallaVo sessions against a mailbox of the Exchange stand-in's local store.</summary>
    [Collection("ZallaVo")]
    public class ZallaVoTests : IDisposable
    {
        readonly string Product = "ZallaVoTests" + Guid.NewGuid().ToString("N").Substring(0, 8);
        const string Url = "https://mail.zallavo.test/EWS/Exchange.asmx";
        const string User = "anna@zallavo.test";
        readonly string m_store = Path.Combine(Path.GetTempPath(), "ewsstore-" + Guid.NewGuid().ToString("N"));
        readonly Lib m_lib;

        public ZallaVoTests()
        {
            string server = Path.Combine(m_store, "mail.zallavo.test");
            Directory.CreateDirectory(Path.Combine(server, User));
            File.WriteAllText(Path.Combine(server, "domains.txt"), "zallavo.test\n");
            File.WriteAllText(Path.Combine(server, User, "account.txt"), "password=secret\nemail=anna@zallavo.test\nname=Anna\n");
            Environment.SetEnvironmentVariable("EWS_STORE_DIR", m_store);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\braveBex\" + Product, false);
            m_lib = new Lib(Product, "test", null, null, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZallaVo.lng"));
        }

        public void Dispose()
        {
            m_lib.Done();
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\braveBex\" + Product, false);
            Directory.Delete(m_store, true);
            string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "braveBex", Product);
            if (Directory.Exists(log))
                Directory.Delete(log, true);
        }

        Session NewSession(string password = "secret", string url = Url)
        {
            Session s = m_lib.CreateSession();
            s.Credentials.Username = User;
            s.Credentials.Password = password;
            s.Credentials.ManualUrl = url;
            return s;
        }

        static string Card(string first, string last, string rev, string extra = "")
        {
            return "BEGIN:VCARD\r\nVERSION:3.0\r\nN:" + last + ";" + first + ";;;\r\nFN:" + first + " " + last + "\r\n" + extra + "REV:" + rev + "\r\nEND:VCARD\r\n";
        }

        static HResult Import(Session s, string folder, string cards, int eDR, out int imported, out int skippedDups, int cap = 0)
        {
            int skipped, errors;
            HResult hr = s.ImportFolder(folder, Encoding.UTF8.GetBytes(cards), eDR, out imported, out skipped, out skippedDups, out errors, cap);
            Assert.Equal(0, errors);
            return hr;
        }

        static string Export(Session s, string folder, int cap, out int exported, out int skipped)
        {
            byte[] buf;
            int errors;
            Assert.Equal(HResult.OK, s.ExportFolder(folder, out buf, out exported, out skipped, out errors, null, cap));
            return buf == null ? string.Empty : Encoding.UTF8.GetString(buf);
        }

        static int Count(Session s, string folder)
        {
            int n;
            Assert.Equal(HResult.OK, s.CountFolderContacts(folder, out n));
            return n;
        }

        [Fact]
        public void Login_WithPasswordAtUrl_OpensTheMailbox()
        {
            Session s = NewSession();
            Assert.True(s.Login(null).OK);
            Assert.Equal(Session.ELoggedMode.Logged, s.LoggedMode);
            Assert.Equal("Contacts", s.ContactsFolderDisplayName);
            Assert.StartsWith("1.10.", s.ContactsFolderID);

            // OAuth2 (Microsoft 365): the account is read back from a test post, which is then removed.
            string m365 = Path.Combine(m_store, "outlook.office365.com", "bob");
            Directory.CreateDirectory(m365);
            File.WriteAllText(Path.Combine(m365, "account.txt"), "token=t0k\nemail=bob@m365.test\nname=Bob\n");
            Session o = m_lib.CreateSession();
            o.Credentials.eType = SessionCredentials.EType.OAuth2;
            o.Credentials.OAuth2Token = "t0k";
            Assert.True(o.Login(null).OK);
            Assert.Equal("bob@m365.test", o.Credentials.OAuth2AccountDisplayName);
            Assert.DoesNotContain("<item", File.ReadAllText(Path.Combine(m365, "mailbox.xml")));
        }

        [Fact]
        public void Login_WrongPasswordOrHost_IsRefused_AndLaterCallsReportUnauthorized()
        {
            Session.LoginResult r = NewSession("wrong").Login(null);
            Assert.False(r.OK);
            Assert.Equal(HttpStatusCode.Unauthorized, r.peResponseCode);

            r = NewSession(url: "https://nowhere.zallavo.test/EWS/Exchange.asmx").Login(null);
            Assert.False(r.OK);
            Assert.Equal(WebExceptionStatus.NameResolutionFailure, r.peStatus);

            Session s = NewSession();
            Assert.True(s.Login(null).OK);
            int n;
            Assert.Equal(HResult.errUnauthorized, NewSession("wrong").CountFolderContacts(s.ContactsFolderID, out n));
        }

        [Fact]
        public void LoginWithAutodiscover_TriesCachedUrl_ThenDomainMap_ThenDiscovery()
        {
            Session s = NewSession(url: null);
            Assert.True(s.LoginWithAutodiscover(User, null).OK);
            Assert.Equal(Url, s.Credentials.Url);

            // Without discovery: a new library finds the server in the domain map it saved.
            File.Delete(Path.Combine(m_store, "mail.zallavo.test", "domains.txt"));
            var lib2 = new Lib(Product, "test", null, null, null, false);
            Session s2 = lib2.CreateSession();
            s2.Credentials.Username = User;
            s2.Credentials.Password = "secret";
            Assert.True(s2.LoginWithAutodiscover(User, null).OK);

            // Without the map either, only the session's cached URL is left.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\braveBex\" + Product, false);
            var lib3 = new Lib(Product, "test", null, null, null, false);
            Session s3 = lib3.CreateSession();
            s3.Credentials.Username = User;
            s3.Credentials.Password = "secret";
            Assert.False(s3.LoginWithAutodiscover(User, null).OK);
            Assert.True(s.LoginWithAutodiscover(User, null).OK);

            File.WriteAllText(Path.Combine(m_store, "mail.zallavo.test", "domains.txt"), "zallavo.test\n");
            Assert.Equal(HttpStatusCode.Unauthorized, NewSession("wrong", null).LoginWithAutodiscover(User, null).peResponseCode);
        }

        [Fact]
        public void Credentials_AreRememberedEncrypted_AndLoadedBack()
        {
            Session s = NewSession();
            Assert.True(s.Login(null).OK);
            string regPath = @"Software\braveBex\" + Product;
            Assert.True(s.Credentials.RegSave(regPath, "Exchange.Login"));
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(regPath))
                Assert.DoesNotContain("secret", Encoding.UTF8.GetString((byte[])k.GetValue("Exchange.Login")));

            Assert.True(s.Credentials.IsRegSaved(regPath, "Exchange.Login"));
            Session s2 = m_lib.CreateSession();
            Assert.True(s2.Credentials.RegLoad(regPath, "Exchange.Login"));
            Assert.Equal("secret", s2.Credentials.Password);
            Assert.Equal(Url, s2.Credentials.Url);
            Assert.Equal(Session.ELoggedMode.RegLoaded, s2.LoggedMode);
            Assert.Equal(s.ContactsFolderID, s2.ContactsFolderID);

            s.Credentials.Password = "secret;";
            Assert.True(s.Credentials.RegSave(regPath, "Exchange.Login"));
            Assert.True(s2.Credentials.RegLoad(regPath, "Exchange.Login"));
            Assert.Equal("secret;", s2.Credentials.Password);
        }

        /// <summary>Runs the picker, doing the steps on the open windows as they come up.</summary>
        static HResult Pick(Session s, Func<Form, bool> step, out string id, out string path)
        {
            EventHandler idle = (o, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    if ((f.Name == "FormPickFolder" || f.Name == "FormNewFolder") && f.Visible && step(f))
                        return;
            };
            Application.Idle += idle;
            try { return s.PickFolder(null, EPickFolderFlags.DefaultContactsImport, IntPtr.Zero, out id, out path); }
            finally { Application.Idle -= idle; }
        }

        static Control Find(Control c, string name)
        {
            return c.Name == name ? c : c.Controls.Cast<Control>().Select(x => Find(x, name)).FirstOrDefault(x => x != null);
        }

        static bool SelectAndOk(Form f, string folder)
        {
            var tree = (TreeView)Find(f, "tree");
            TreeNode node = tree.Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()).FirstOrDefault(n => n.Text == folder);
            if (node == null)
                return false;
            tree.SelectedNode = node;
            f.BeginInvoke(new Action(() => ((Button)Find(f, "btnOK")).PerformClick()));
            return true;
        }

        [Fact]
        public void PickFolder_ReturnsThePickedFolder_InALocalizedDialog()
        {
            Session s = NewSession();
            Assert.True(s.Login(null).OK);
            string title = null, id, path;
            HResult hr = Pick(s, f => { title = f.Text; return SelectAndOk(f, "Contacts"); }, out id, out path);
            Assert.Equal(HResult.OK, hr);
            Assert.Equal("Pick Exchange folder", title);
            Assert.Equal("Contacts", path);
            Assert.Equal(s.ContactsFolderID, id);
        }

        [Fact]
        public void PickFolder_NewButton_CreatesAContactFolder()
        {
            Session s = NewSession();
            Assert.True(s.Login(null).OK);
            bool clicked = false;
            string id, path;
            HResult hr = Pick(s, f =>
            {
                if (f.Name == "FormNewFolder")
                {
                    Find(f, "txtName").Text = "Team";
                    f.BeginInvoke(new Action(() => ((Button)Find(f, "btnOK")).PerformClick()));
                    return true;
                }
                if (!clicked)
                {
                    clicked = true;
                    f.BeginInvoke(new Action(() => ((Button)Find(f, "btnNew")).PerformClick()));
                    return true;
                }
                return SelectAndOk(f, "Team");
            }, out id, out path);
            Assert.Equal(HResult.OK, hr);
            Assert.Equal("Team", path);
            Assert.Equal(0, Count(s, id));
        }

        [Fact]
        public void Import_Count_Export_RoundTrip_WithTheFreeCap()
        {
            Session s = NewSession();
            Assert.True(s.Login(null).OK);
            string contacts = s.ContactsFolderID;
            string cards = Card("Jane", "Doe", "20200101T000000Z", "TEL;TYPE=CELL:555-1\r\nEMAIL;TYPE=INTERNET:jane@doe.test\r\n")
                + Card("John", "Roe", "20200101T000000Z", "PHOTO;ENCODING=b;TYPE=PNG:iVBORw0KGgoAAAA=\r\n")
                + Card("Max", "Poe", "20200101T000000Z");
            int imported, dups, exported, skipped;
            Assert.Equal(HResult.OK, Import(s, contacts, cards, 0, out imported, out dups));
            Assert.Equal(3, imported);
            Assert.Equal(3, Count(s, contacts));

            string all = Export(s, contacts, 0, out exported, out skipped);
            Assert.Equal(3, exported);
            Assert.Contains("555-1", all);
            Assert.Contains("jane@doe.test", all);
            Assert.Contains("iVBORw0KGgoAAAA=", all.Replace("\r\n ", ""));

            string capped = Export(s, contacts, 2, out exported, out skipped);
            Assert.Equal(2, exported);
            Assert.Equal(1, skipped);
            Assert.Equal(2, capped.Split(new[] { "BEGIN:VCARD" }, StringSplitOptions.None).Length - 1);

            Assert.Equal(HResult.OK, Import(s, contacts, Card("A", "One", "20200101T000000Z") + Card("B", "Two", "20200101T000000Z"), 0, out imported, out dups, 1));
            Assert.Equal(1, imported);
            Assert.Equal(4, Count(s, contacts));
        }

        [Fact]
        public void Import_ResolvesDuplicates_ByEachMethod()
        {
            Session s = NewSession();
            Assert.True(s.Login(null).OK);
            string contacts = s.ContactsFolderID;
            int imported, dups, exported, skipped;
            Assert.Equal(HResult.OK, Import(s, contacts, Card("Jane", "Doe", "20000101T000000Z", "TEL;TYPE=CELL:111\r\n"), 0, out imported, out dups));

            // KeepNewest: the newer card replaces the item, the old one goes to Deleted Items.
            Assert.Equal(HResult.OK, Import(s, contacts, Card("Jane", "Doe", "20990101T000000Z", "TEL;TYPE=CELL:222\r\n"), 1, out imported, out dups));
            Assert.Equal(1, imported);
            Assert.Equal(1, Count(s, contacts));
            Assert.Contains("222", Export(s, contacts, 0, out exported, out skipped));
            Assert.Equal(1, Count(s, "2.10."));

            // DoNotImport: the duplicate is skipped.
            Assert.Equal(HResult.OK, Import(s, contacts, Card("Jane", "Doe", "20990101T000000Z") + Card("Max", "Poe", "20000101T000000Z"), 2, out imported, out dups));
            Assert.Equal(1, imported);
            Assert.Equal(1, dups);
            Assert.Equal(2, Count(s, contacts));

            // TransferAll: everything is created.
            Assert.Equal(HResult.OK, Import(s, contacts, Card("Jane", "Doe", "20990101T000000Z"), 0, out imported, out dups));
            Assert.Equal(3, Count(s, contacts));
        }

        [Fact]
        public void Errors_AreLogged_InTheLibrarysLogFolder()
        {
            Session s = NewSession();
            Assert.True(s.Login(null).OK);
            byte[] buf;
            int exported, skipped, errors;
            Assert.Equal(HResult.errUnknown, s.ExportFolder("1.10.nosuchfolder", out buf, out exported, out skipped, out errors));
            string err = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "braveBex", Product, "ZallaVo.err");
            Assert.Contains("Session.ExportFolder", File.ReadAllText(err));
        }
    }
}
