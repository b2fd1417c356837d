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

        public RadicaleFixture()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            URL = "http://127.0.0.1:" + port + "/";
            Directory.CreateDirectory(m_dir);
            File.WriteAllText(Path.Combine(m_dir, "users"), string.Join("\n", new[] { "auth", "books", "rw", "dr", "abort" }.Select(u => u + ":secret")) + "\n");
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
        }

        public void Dispose()
        {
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
        const int E_ABORT = unchecked((int)0x800704D3);
        readonly RadicaleFixture m_server;
        readonly SessionClass m_session = new SessionClass();

        public CardDavTests(RadicaleFixture server)
        {
            m_server = server;
            m_session.Init("vCardWizard", "en", "", "", "k3y", 256, "CardDavTests/1.0", Type.Missing, Type.Missing, false);
        }

        static string Cards(int count, string rev = "20200101T000000Z", int first = 1)
        {
            return string.Concat(Enumerable.Range(first, count).Select(i => "BEGIN:VCARD\r\nVERSION:3.0\r\nN:Person" + i + ";Test;;;\r\nFN:Test Person" + i
                + "\r\nTEL:+1555000" + i + "\r\nREV:" + rev + "\r\nEND:VCARD\r\n"));
        }

        /// <summary>Fills in and confirms the session's sign-in window, as the user does.</summary>
        DavAuth Login(string user, string password)
        {
            DavAuth auth = m_session.CreateDavAuth();
            Thread user32 = new Thread(() =>
            {
                Form form = null;
                for (DateTime end = DateTime.Now.AddSeconds(10); form == null && DateTime.Now < end; Thread.Sleep(20))
                    form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name == "CloudLoginForm" && f.Visible);
                form.Invoke(new Action(() =>
                {
                    form.Controls["txtUser"].Text = user;
                    form.Controls["txtPassword"].Text = password;
                    ((Button)form.AcceptButton).PerformClick();
                }));
            });
            user32.Start();
            Assert.True(m_session.ShowCloudLogin(auth));
            user32.Join();
            return auth;
        }

        /// <summary>Discovery down to the home set, then a new address book there (extended MKCOL).</summary>
        CardDav NewBook(DavAuth auth, out string home)
        {
            CardDav dav = m_session.CreateCardDav(m_server.URL, auth, null);
            dav.QueryPrincipalURLs(out string principal, out string current, out string redirected);
            dav.QueryAddressBookHomeSetURL(principal, out home);
            dav.QueryAddAddressBook(home + "contacts/", "Contacts", "Test book");
            return dav;
        }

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

        int[] Write(DavAuth auth, string cards, EDRMethod eDR)
        {
            Progress progress = new Progress();
            m_session.CreateCardDavWriter(m_server.URL, auth).WriteContactsEx(Encoding.UTF8.GetBytes(cards), null, eDR, null, null, true, progress);
            return progress.End;
        }

        [Fact]
        public void Auth_WrongPasswordGives401_SavedLoginLoadsAgain()
        {
            COMException ex = Assert.Throws<COMException>(() => m_session.CreateCardDavReader(m_server.URL, Login("auth", "wrong")).ReadContacts());
            Assert.Equal((int)ECardDavErrors.errStatusDenied, ex.ErrorCode);
            Assert.Equal(401, m_session.tools_HResult2HttpStatusCode(ex.ErrorCode));

            Login("auth", "secret").RegSave(@"Software\CardDav4Team\Tests", "Login");
            DavAuth loaded = m_session.CreateDavAuth();
            Assert.True(loaded.IsRegSaved(@"Software\CardDav4Team\Tests", "Login"));
            loaded.RegLoad(@"Software\CardDav4Team\Tests", "Login");
            Registry.CurrentUser.DeleteSubKey(@"Software\CardDav4Team\Tests");
            Assert.Empty(m_session.CreateCardDavReader(m_server.URL, loaded).ReadContacts().GetHrefArray());
        }

        [Fact]
        public void Discovery_WellKnownPrincipalHomeSet_ListsAddressBooks()
        {
            CardDav dav = NewBook(Login("books", "secret"), out string home);
            dav.QueryPrincipalURLs(out string principal, out string current, out string redirected);
            Assert.Equal(m_server.URL + "books/", principal);
            Assert.Equal(m_server.URL, redirected);   // /.well-known/carddav redirects to the root
            CardDavAddressBooks books = dav.QueryAddressBooks(home);
            Assert.Equal(1, books.Count);
            Assert.Equal("Contacts", books[0].DisplayName);
            Assert.Equal(home + "contacts/", books[0].URL);
        }

        [Fact]
        public void WriteThree_ThenReadThemBack()
        {
            DavAuth auth = Login("rw", "secret");
            NewBook(auth, out string home);
            Assert.Equal(new[] { 3, 3, 0, 0, 0 }, Write(auth, Cards(3), EDRMethod.TransferAll));

            Progress progress = new Progress();
            m_session.CreateCardDavReader(m_server.URL, auth).ReadContactsEx(out CardDavContacts contacts, out CardDavContacts groups, progress, ECardDavReaderFlags.ToExportVCardsOnly | ECardDavReaderFlags.ToDonwloadVCardPhotos, null);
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
            DavAuth auth = Login("dr", "secret");
            NewBook(auth, out string home);
            Write(auth, Cards(3), EDRMethod.TransferAll);
            // card 1 newer than the server copy, cards 2 and 3 older, card 4 new
            string again = Cards(1, "20240101T000000Z") + Cards(2, "20190101T000000Z", 2) + Cards(1, first: 4);
            Assert.Equal(new[] { 4, 1, 1, 2, 0 }, Write(auth, again, EDRMethod.KeepNewest));
            Assert.Equal(new[] { 4, 0, 0, 4, 0 }, Write(auth, again, EDRMethod.DoNotImport));
            Assert.Equal(new[] { 4, 4, 0, 0, 0 }, Write(auth, again, EDRMethod.TransferAll));
            string text = m_session.CreateCardDavReader(m_server.URL, auth).ReadContacts().GetVCardsAsText();
            Assert.Equal(8, Regex(text, "BEGIN:VCARD"));
            Assert.Equal(2, Regex(text, "REV:20240101T000000Z"));
        }

        [Fact]
        public void AbortFromWaitCallback_ThrowsRequestAborted()
        {
            DavAuth auth = Login("abort", "secret");
            NewBook(auth, out string home);
            CardDavWriter writer = m_session.CreateCardDavWriter(m_server.URL, auth);
            Progress progress = new Progress();
            progress.OnWait = () => { if (progress.Begin >= 0) writer.Abort(); };
            COMException ex = Assert.Throws<COMException>(() => writer.WriteContactsEx(Encoding.UTF8.GetBytes(Cards(3)), null, EDRMethod.TransferAll, null, null, true, progress));
            Assert.Equal(E_ABORT, ex.ErrorCode);
            Assert.Null(progress.End);

            CardDavReader reader = m_session.CreateCardDavReader(m_server.URL, auth);
            Progress readProgress = new Progress { OnWait = () => reader.Abort() };
            ex = Assert.Throws<COMException>(() => reader.ReadContacts(readProgress));
            Assert.Equal(E_ABORT, ex.ErrorCode);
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
