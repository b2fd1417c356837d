using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CardDav4Team;
using Microsoft.Win32;
using Xunit;

namespace vCardWizard.Tests
{
    /// <summary>Debian's radicale on 127.0.0.1 (free port), users from a plain htpasswd file, storage in a temp folder.</summary>
    public sealed class RadicaleFixture : IDisposable
    {
        readonly string m_dir = Path.Combine(Path.GetTempPath(), "radicale-" + Guid.NewGuid().ToString("N"));
        readonly Process m_process;
        public readonly string URL;
        public const string REG_PATH = @"Software\CardDav4Team\Tests";
        public readonly SessionClass Session = new SessionClass();

        public RadicaleFixture()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            URL = "http://127.0.0.1:" + port + "/";
            Directory.CreateDirectory(m_dir);
            File.WriteAllText(Path.Combine(m_dir, "users"), "alice:secret\n");
            File.WriteAllText(Path.Combine(m_dir, "config"), "[server]\nhosts = 127.0.0.1:" + port + "\n[auth]\ntype = htpasswd\nhtpasswd_filename = " + Path.Combine(m_dir, "users")
                + "\nhtpasswd_encryption = plain\ndelay = 0\n[rights]\ntype = owner_only\n[storage]\nfilesystem_folder = " + Path.Combine(m_dir, "collections") + "\n[logging]\nlevel = warning\n");
            m_process = Process.Start(new ProcessStartInfo("radicale", "--config " + Path.Combine(m_dir, "config")) { UseShellExecute = false, RedirectStandardError = true });
            m_process.ErrorDataReceived += (s, e) => { };
            m_process.BeginErrorReadLine();
            for (DateTime end = DateTime.Now.AddSeconds(20); ; Thread.Sleep(100))
            {
                try { using (TcpClient client = new TcpClient("127.0.0.1", port)) break; }
                catch (SocketException) { if (DateTime.Now > end || m_process.HasExited) throw new Exception("radicale did not start"); }
            }
            Session.Init("vCardWizard", "en", "", "", "k3y", 256, "CardDavTests/1.0", Type.Missing, Type.Missing, false);
            Login("alice", "secret").RegSave(REG_PATH, "alice");
        }

        /// <summary>Fills in and confirms the session's sign-in window, as the user does.</summary>
        public DavAuth Login(string user, string password)
        {
            DavAuth auth = Session.CreateDavAuth();
            Thread userThread = new Thread(() =>
            {
                for (DateTime end = DateTime.Now.AddSeconds(20); DateTime.Now < end; Thread.Sleep(50))
                {
                    try
                    {
                        Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name == "CloudLoginForm" && f.Visible);
                        if (form == null) continue;
                        form.Invoke(new Action(() =>
                        {
                            form.Controls["txtUser"].Text = user;
                            form.Controls["txtPassword"].Text = password;
                            ((Button)form.AcceptButton).PerformClick();
                        }));
                        return;
                    }
                    catch (InvalidOperationException) { }
                }
            });
            userThread.Start();
            Assert.True(Session.ShowCloudLogin(auth));
            userThread.Join();
            return auth;
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(REG_PATH, false);
            if (!m_process.HasExited) m_process.Kill();
            m_process.WaitForExit(5000);
            try { Directory.Delete(m_dir, true); } catch (IOException) { }
        }
    }

    /// <summary>The sign-in window is a WinForms dialog: these tests run alone, not beside other windows' tests.</summary>
    [CollectionDefinition("CardDav", DisableParallelization = true)]
    public class CardDavCollection { }

    [Collection("CardDav")]
    public class CardDavTests : IClassFixture<RadicaleFixture>
    {
        readonly RadicaleFixture m_server;
        readonly SessionClass m_session;

        public CardDavTests(RadicaleFixture server)
        {
            m_server = server;
            m_session = server.Session;
        }

        static string Cards(int count, string rev = "20200101T000000Z", int first = 1)
        {
            return string.Concat(Enumerable.Range(first, count).Select(i => "BEGIN:VCARD\r\nVERSION:3.0\r\nN:Person" + i + ";Test;;;\r\nFN:Test Person" + i
                + "\r\nTEL:+1555000" + i + "\r\nREV:" + rev + "\r\nEND:VCARD\r\n"));
        }

        /// <summary>The login the fixture saved, as the program loads it.</summary>
        DavAuth Auth()
        {
            DavAuth auth = m_session.CreateDavAuth();
            auth.RegLoad(RadicaleFixture.REG_PATH, "alice");
            return auth;
        }

        /// <summary>Discovery down to the home set, then a new address book there (extended MKCOL); its URL.</summary>
        string NewBook(string name, out CardDav dav, out string home)
        {
            dav = m_session.CreateCardDav(m_server.URL, Auth(), null);
            dav.QueryPrincipalURLs(out string principal, out string current, out string redirected);
            dav.QueryAddressBookHomeSetURL(principal, out home);
            dav.QueryAddAddressBook(home + name + "/", name, "Test book");
            return home + name + "/";
        }

        string NewBook(string name) => NewBook(name, out CardDav dav, out string home);

        class Progress : ICardDavReaderProgress, ICardDavWriterProgress
        {
            public Action OnWait;
            public int Begin = -1, Downloaded = -1;
            public int[] End;
            public void OnDownloadBegin() { }
            public void OnContactsDownloadBegin(int cContacts) { Begin = cContacts; }
            public void OnContactsDownloadProgress(int cDownloadedContacts, int cDowloadedBytes) { }
            public void OnContactsDownloadEnd(int cDownloadedContacts) { Downloaded = cDownloadedContacts; }
            public void OnPhotosDownloadStart(int cPhotos) { }
            public void OnPhotoDownloadStart(int iPhoto) { }
            public void OnPhotoDownloadProgress(int iPhoto, int cbBytes) { }
            public void OnPhotoDownloadEnd(int iPhoto, int hr) { }
            public void OnPhotosDownloadEnd(int cPhotos, int cErrors) { }
            public void OnDownloadEnd() { }
            public void OnWaitResponse() { OnWait?.Invoke(); }
            public void OnUploadBegin() { }
            public void OnDRPreviewBegin(int cServerContacts) { }
            public void OnDRPreviewProgress(int cDowloadedServerContacts, int cDowloadedBytes) { }
            public void OnDRPreviewEnd(int cDowloadedServerContacts) { }
            public void OnDRLocalBegin(int cServerContacts, int cUploadingBeforeDR) { }
            public void OnDRLocalProgress(int iCur, int cMax) { }
            public void OnDRLocalEnd(int cUploadingAfterDR) { }
            public void OnContactsUploadBegin(int cContacts) { Begin = cContacts; }
            public void OnContactsUploadProgress(int iContact, int hrContact) { }
            public void OnUploadEnd(int cItems, int cAdded, int cOverwrited, int cSkipped, int cErrors) { End = new[] { cItems, cAdded, cOverwrited, cSkipped, cErrors }; }
        }

        int[] Write(string book, string cards, EDRMethod eDR)
        {
            Progress progress = new Progress();
            m_session.CreateCardDavWriter(book, Auth()).WriteContactsEx(Encoding.UTF8.GetBytes(cards), null, eDR, null, null, true, progress);
            return progress.End;
        }

        [Fact]
        public void Auth_WrongPasswordGives401_SavedLoginLoads()
        {
            COMException ex = Assert.Throws<COMException>(() => m_session.CreateCardDavReader(m_server.URL, m_server.Login("alice", "wrong")).ReadContacts());
            Assert.Equal((int)ECardDavErrors.errStatusDenied, ex.ErrorCode);
            Assert.Equal(401, m_session.tools_HResult2HttpStatusCode(ex.ErrorCode));

            DavAuth loaded = m_session.CreateDavAuth();
            Assert.True(loaded.IsRegSaved(RadicaleFixture.REG_PATH, "alice"));
            loaded.RegLoad(RadicaleFixture.REG_PATH, "alice");
            m_session.CreateCardDavReader(m_server.URL, loaded).ReadContacts();
            loaded.Clear();
            Assert.Equal(401, m_session.tools_HResult2HttpStatusCode(Assert.Throws<COMException>(() => m_session.CreateCardDavReader(m_server.URL, loaded).ReadContacts()).ErrorCode));
        }

        [Fact]
        public void Discovery_WellKnownPrincipalHomeSet_ListsAddressBooks()
        {
            string book = NewBook("books", out CardDav dav, out string home);
            dav.QueryPrincipalURLs(out string principal, out string current, out string redirected);
            Assert.Equal(m_server.URL + "alice/", principal);
            Assert.Equal(m_server.URL, redirected);   // /.well-known/carddav redirects to the root
            CardDavAddressBook found = dav.QueryAddressBooks(home).Cast<CardDavAddressBook>().Single(b => b.URL == book);
            Assert.Equal("books", found.DisplayName);
        }

        [Fact]
        public void WriteThree_ThenReadThemBack()
        {
            string book = NewBook("rw");
            Assert.Equal(new[] { 3, 3, 0, 0, 0 }, Write(book, Cards(3), EDRMethod.TransferAll));

            Progress progress = new Progress();
            m_session.CreateCardDavReader(book, Auth()).ReadContactsEx(out CardDavContacts contacts, out CardDavContacts groups, progress, ECardDavReaderFlags.ToExportVCardsOnly | ECardDavReaderFlags.ToDonwloadVCardPhotos, null);
            string text = Encoding.UTF8.GetString((byte[])contacts.GetVCardsAsBinary(false, true));
            Assert.Equal(3, progress.Downloaded);
            Assert.Equal(3, Regex(text, "BEGIN:VCARD"));
            Assert.Contains("FN:Test Person2\r\n", text);
            Assert.Equal(0, Regex(text, "[^\r]\n"));
        }

        static int Regex(string text, string pattern) => System.Text.RegularExpressions.Regex.Matches(text, pattern).Count;

        [Fact]
        public void WriteAgain_DuplicateResolution_CountsPerMethod()
        {
            string book = NewBook("dr");
            Write(book, Cards(3), EDRMethod.TransferAll);
            // card 1 newer than the server copy, cards 2 and 3 older, card 4 new
            string again = Cards(1, "20240101T000000Z") + Cards(2, "20190101T000000Z", 2) + Cards(1, first: 4);
            Assert.Equal(new[] { 4, 1, 1, 2, 0 }, Write(book, again, EDRMethod.KeepNewest));
            Assert.Equal(new[] { 4, 0, 0, 4, 0 }, Write(book, again, EDRMethod.DoNotImport));
            Assert.Equal(new[] { 4, 4, 0, 0, 0 }, Write(book, again, EDRMethod.TransferAll));
            string text = m_session.CreateCardDavReader(book, Auth()).ReadContacts().GetVCardsAsText();
            Assert.Equal(8, Regex(text, "BEGIN:VCARD"));
            Assert.Equal(2, Regex(text, "REV:20240101T000000Z"));
        }

        [Fact]
        public void WriteAgain_QuotedPrintable21Card_IsSkipped()
        {
            string book = NewBook("qp");
            const string card = "BEGIN:VCARD\r\nVERSION:2.1\r\nN;CHARSET=utf-8;ENCODING=QUOTED-PRINTABLE:M=C3=BCller;J=C3=BCrgen\r\n"
                + "FN;CHARSET=utf-8;ENCODING=QUOTED-PRINTABLE:J=C3=BCrgen M=C3=BCller\r\nEND:VCARD\r\n";
            Write(book, card, EDRMethod.TransferAll);
            Assert.Equal(new[] { 1, 0, 0, 1, 0 }, Write(book, card, EDRMethod.KeepNewest));
        }

        [Fact]
        public void AbortFromWaitCallback_ThrowsRequestAborted()
        {
            string book = NewBook("abort");
            CardDavWriter writer = m_session.CreateCardDavWriter(book, Auth());
            Progress progress = new Progress();
            progress.OnWait = () => { if (progress.Begin >= 0) writer.Abort(); };
            COMException ex = Assert.Throws<COMException>(() => writer.WriteContactsEx(Encoding.UTF8.GetBytes(Cards(3)), null, EDRMethod.TransferAll, null, null, true, progress));
            Assert.Equal((int)ECardDavErrors.errRequestAborted, ex.ErrorCode);
            Assert.Null(progress.End);

            CardDavReader reader = m_session.CreateCardDavReader(book, Auth());
            Progress readProgress = new Progress { OnWait = () => reader.Abort() };
            ex = Assert.Throws<COMException>(() => reader.ReadContacts(readProgress));
            Assert.Equal((int)ECardDavErrors.errRequestAborted, ex.ErrorCode);
            Assert.Empty(reader.ReadContacts().GetHrefArray());   // the aborted upload sent nothing
        }

        [Fact]
        public void GoogleOAuth2_CodeExchangeAndRefresh_AgainstTokenEndpoint()
        {
            using (GoogleOAuth.TokenEndpoint google = new GoogleOAuth.TokenEndpoint("client-1", "secret-1"))
            using (RegistryKey settings = Registry.CurrentUser.CreateSubKey(@"Software\CardDav4Team"))
            {
                settings.SetValue("GoogleAuthURL", google.AuthURL);
                settings.SetValue("GoogleTokenURL", google.TokenURL);
                try
                {
                    GoogleOAuth2Token token = m_session.CreateDavAuthGoogle("client-1", "secret-1");
                    const string redirect = "http://localhost:8765/vCardWizard/";
                    string back = google.Authorize(token.GetRequestURL2(EGoogleOAuth2Scope.scope_userinfo_email, redirect));
                    string code = Uri.UnescapeDataString(back.Substring(back.IndexOf("code=") + 5).Split('&')[0]);

                    COMException ex = Assert.Throws<COMException>(() => token.QueryCreateEx(code, "http://localhost:1/other/", null));
                    Assert.Equal(400, m_session.tools_HResult2HttpStatusCode(ex.ErrorCode));
                    Assert.True(token.IsEmpty());

                    token.QueryCreateEx(code, redirect, null);
                    token.DisplayInfo = "Logged";
                    Assert.False(token.IsEmpty());
                    token.Clone().QueryRefresh(null);
                    Assert.Equal(2, google.AccessTokensIssued);
                }
                finally
                {
                    settings.DeleteValue("GoogleAuthURL");
                    settings.DeleteValue("GoogleTokenURL");
                }
            }
        }
    }
}
