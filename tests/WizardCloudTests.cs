using System;
using System.IO;
using System.Linq;
using System.Text;
using CardDav4Team;
using JaldaRel.IO;
using Microsoft.Win32;
using vCardWizard.Factories;
using vCardWizard.Services;
using Xunit;

namespace vCardWizard.Tests
{
    /// <summary> The iCloud and Google services as the factory makes them, against radicale and the Google token stand-in. </summary>
    [Collection("CardDav")]
    public class WizardCloudTests : IClassFixture<RadicaleFixture>, IDisposable
    {
        const string SETTINGS = @"Software\CardDav4Team";
        readonly RadicaleFixture m_server;

        static WizardCloudTests()
        {
            Globals.Log = Globals.Log ?? Log.CreateDummyLog();
            if (Globals.Lang == null)
            {
                var lang = new LangEx(Globals.Log);
                lang.Init(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "vCardWizard.EN.lng"), "vCardWizard");
                Globals.Lang = lang;
            }
        }

        public WizardCloudTests(RadicaleFixture server)
        {
            m_server = server;
            Globals.Options = new OptionsEx(null, "vCardWizardTests", "Cloud");
            Globals.MainThreadID = System.Threading.Thread.CurrentThread.ManagedThreadId;
        }

        public void Dispose()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SETTINGS)) key.DeleteValue(Settings.CloudURL, false);
            Registry.CurrentUser.DeleteSubKeyTree(Globals.Options.RegPath, false);
        }

        static string Cards(int count, string rev = "20200101T000000Z", int first = 1)
        {
            return string.Concat(Enumerable.Range(first, count).Select(i => "BEGIN:VCARD\r\nVERSION:3.0\r\nN:Person" + i + ";Test;;;\r\nFN:Test Person" + i
                + "\r\nREV:" + rev + "\r\nEND:VCARD\r\n"));
        }

        static int Count(byte[] cards) { return cards == null ? 0 : Encoding.UTF8.GetString(cards).Split(new[] { "BEGIN:VCARD" }, StringSplitOptions.None).Length - 1; }

        /// <summary> A new address book as the iCloud server, and the account saved as the iCloud login. </summary>
        WizardService Cloud(string book, string password = "secret")
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SETTINGS)) key.SetValue(Settings.CloudURL, NewBook(book));
            var auth = (DavAuthClass)Globals.CardDav.CreateDavAuth();
            auth.UserName = "alice";
            auth.Password = password;
            auth.RegSave(Globals.Options.RegPath, WizardServiceCloud.REG_LOGIN);
            WizardService service = WizardServiceFactory.Construct(EWizardService.iCloud);
            Assert.True(service.Login(ELoginFlags.NoLoginIfItSaved));
            Assert.Equal("alice", service.LoginName);
            return service;
        }

        /// <summary> A new address book of the fixture's user; its URL. </summary>
        string NewBook(string name)
        {
            DavAuth auth = m_server.Session.CreateDavAuth();
            auth.RegLoad(RadicaleFixture.REG_PATH, "alice");
            CardDav dav = m_server.Session.CreateCardDav(m_server.URL, auth, null);
            dav.QueryPrincipalURLs(out string principal, out string current, out string redirected);
            dav.QueryAddressBookHomeSetURL(principal, out string home);
            dav.QueryAddAddressBook(home + name + "/", name, "Test book");
            return home + name + "/";
        }

        static int[] Import(WizardService service, string cards, EDuplicateResolution eDR)
        {
            Assert.True(service.ImportCards(Encoding.UTF8.GetBytes(cards), eDR, Count(Encoding.UTF8.GetBytes(cards))));
            var stats = service.ImportStats;
            return new[] { stats.Selected, stats.Imported, stats.Skipped, stats.SkippedDups, stats.Errors };
        }

        class Progress : WizardService.IProgress
        {
            public bool Started, Cancel;
            public bool IsCancelling() { return Cancel && Started; }
            public void OnProgress(WizardService service, double dblProgress) { Started = true; }
        }

        [Fact]
        public void Cloud_ImportWithEachDuplicateResolution_ThenExportAll_LogoutForgetsLogin()
        {
            WizardService service = Cloud("dr");
            Assert.Equal(new[] { 3, 3, 0, 0, 0 }, Import(service, Cards(3), EDuplicateResolution.TransferAll));
            // card 1 newer than the server copy, cards 2 and 3 older, card 4 new
            string again = Cards(1, "20240101T000000Z") + Cards(2, "20190101T000000Z", 2) + Cards(1, first: 4);
            Assert.Equal(new[] { 4, 2, 2, 2, 0 }, Import(service, again, EDuplicateResolution.KeepNewest));
            Assert.Equal(new[] { 4, 0, 4, 4, 0 }, Import(service, again, EDuplicateResolution.DoNotImport));
            Assert.Equal(new[] { 4, 4, 0, 0, 0 }, Import(service, again, EDuplicateResolution.TransferAll));

            Assert.True(service.ExportCards(WizardService.EExportMode.Normal, -1));
            Assert.Equal(8, service.ExportStats.Exported);
            Assert.Equal(8, Count(service.ExportedCards.GetSelectedCards()));

            service.Logout();
            Assert.False(WizardServiceFactory.Construct(EWizardService.iCloud).Login(ELoginFlags.NoLoginIfItSaved));
        }

        [Fact]
        public void Cloud_WrongPassword_EndsUnAuthorized()
        {
            WizardService service = Cloud("auth", "wrong");
            Assert.False(service.ExportCards(WizardService.EExportMode.Normal, -1));
            Assert.Equal(WizardService.EFatalError.UnAuthorized, service.ExportStats.FatalErrors);
            Assert.False(service.ImportCards(Encoding.UTF8.GetBytes(Cards(2)), EDuplicateResolution.TransferAll, 2));
            Assert.Equal(WizardService.EFatalError.UnAuthorized, service.ImportStats.FatalErrors);
            Assert.Equal(2, service.ImportStats.Errors);
        }

        [Fact]
        public void Cloud_CancelDuringTransfer_EndsCancelled()
        {
            WizardService service = Cloud("abort");
            service.OnProgress = new Progress { Cancel = true };
            Assert.False(service.ImportCards(Encoding.UTF8.GetBytes(Cards(3)), EDuplicateResolution.TransferAll, 3));
            Assert.Equal(3, service.ImportStats.Skipped);
            Assert.Equal(WizardService.EFatalError.None, service.ImportStats.FatalErrors);

            service.OnProgress = null;
            Assert.True(service.ExportCards(WizardService.EExportMode.Normal, -1));
            Assert.Equal(0, service.ExportStats.Exported);
        }

        [Fact]
        public void Google_CodeExchangeWithStandIn_ThenWriteAndReadWithBearerToken()
        {
            string book = NewBook("google");
            using (var google = new GoogleOAuth.TokenEndpoint("client-1", "secret-1"))
            using (var carddav = new GoogleOAuth.BearerProxy(m_server.URL, google, "alice:secret"))
            using (RegistryKey settings = Registry.CurrentUser.CreateSubKey(SETTINGS))
            {
                settings.SetValue(Settings.GoogleAuthURL, google.AuthURL);
                settings.SetValue(Settings.GoogleTokenURL, google.TokenURL);
                settings.SetValue(Settings.GoogleCardDavURL, carddav.URL + new Uri(book).AbsolutePath.TrimStart('/'));
                Globals.Options.WriteStringOptionCU("Google.ClientID", "client-1");
                Globals.Options.WriteStringOptionCU("Google.ClientSecret", "secret-1");
                try
                {
                    // the sign-in of GoogleLoginWnd: consent in the browser, the code back to the loopback address
                    GoogleOAuth2Token token = Globals.CardDav.CreateDavAuthGoogle("client-1", "secret-1");
                    const string redirect = "http://localhost:8765/vCardWizard/";
                    string back = google.Authorize(token.GetRequestURL2(EGoogleOAuth2Scope.goasCardDAV | EGoogleOAuth2Scope.scope_userinfo_email, redirect));
                    Assert.Contains("carddav", Uri.UnescapeDataString(back));
                    token.QueryCreateEx(Uri.UnescapeDataString(back.Substring(back.IndexOf("code=") + 5).Split('&')[0]), redirect, null);
                    token.QueryDisplayInfoFromCardDAV(null);
                    token.RegSave(Globals.Options.RegPath, WizardServiceGoogle.REG_LOGIN);

                    WizardService service = WizardServiceFactory.Construct(EWizardService.Google);
                    Assert.True(service.Login(ELoginFlags.NoLoginIfItSaved));
                    Assert.Equal("alice", service.LoginName);
                    Assert.Equal(new[] { 2, 2, 0, 0, 0 }, Import(service, Cards(2), EDuplicateResolution.TransferAll));
                    Assert.True(service.ExportCards(WizardService.EExportMode.Normal, -1));
                    Assert.Equal(2, Count(service.ExportedCards.GetSelectedCards()));
                    Assert.Equal(3, google.AccessTokensIssued);   // the code, then a refresh before each transfer
                }
                finally
                {
                    settings.DeleteValue(Settings.GoogleAuthURL);
                    settings.DeleteValue(Settings.GoogleTokenURL);
                    settings.DeleteValue(Settings.GoogleCardDavURL);
                }
            }
        }
    }
}
