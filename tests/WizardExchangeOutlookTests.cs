using System;
using System.IO;
using System.Linq;
using System.Text;
using JaldaRel.IO;
using Microsoft.Win32;
using Redemption;
using vCardWizard.Factories;
using vCardWizard.Services;
using Xunit;

namespace vCardWizard.Tests
{
    /// <summary>
    /// The wizard's Exchange, Microsoft 365 and Outlook services against the mailbox stand-ins. They share the
    /// store variables of the process with the ZallaVo tests, so they run in that collection.
    /// </summary>
    [Collection("ZallaVo")]
    public class WizardExchangeOutlookTests : IDisposable
    {
        const string Url = "https://mail.zallavo.test/EWS/Exchange.asmx";
        const string User = "anna@zallavo.test";
        readonly string Product = "ExchangeOutlookTests" + Guid.NewGuid().ToString("N").Substring(0, 8);
        readonly string m_root = Path.Combine(Path.GetTempPath(), "wizard-mail-" + Guid.NewGuid().ToString("N"));

        class PasswordBox : IPasswordSource { public string Password { get; set; } }

        public WizardExchangeOutlookTests()
        {
            string server = Path.Combine(m_root, "ews", "mail.zallavo.test");
            Directory.CreateDirectory(Path.Combine(server, User));
            File.WriteAllText(Path.Combine(server, "domains.txt"), "zallavo.test\n");
            File.WriteAllText(Path.Combine(server, User, "account.txt"), "password=secret\nemail=anna@zallavo.test\nname=Anna\n");
            string m365 = Path.Combine(m_root, "ews", "outlook.office365.com", "bob");
            Directory.CreateDirectory(m365);
            File.WriteAllText(Path.Combine(m365, "account.txt"), "token=t0k\nemail=bob@m365.test\nname=Bob\n");
            Environment.SetEnvironmentVariable("EWS_STORE_DIR", Path.Combine(m_root, "ews"));
            Environment.SetEnvironmentVariable(RDOSession.StoreVariable, Path.Combine(m_root, "outlook"));

            if (Globals.Log == null)
                Globals.Log = Log.CreateDummyLog();
            if (Globals.Lang == null)
            {
                Globals.Lang = new LangEx(Globals.Log);
                Globals.Lang.Init(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "vCardWizard.EN.lng"), "vCardWizard");
            }
            Globals.MainThreadID = System.Threading.Thread.CurrentThread.ManagedThreadId;
            Globals.Lib4Team = Globals.Lib4Team ?? new JaldaRel.Licensing.Wrapper.CLib4Team("vCardWizard");
            Globals.Options = new OptionsEx(typeof(Globals).Assembly.Location, "braveBex", Product, Globals.Log);
            Globals.LibEws = new ZallaVo.Lib(Product, "test", null, null, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZallaVo.lng"));
        }

        public void Dispose()
        {
            Globals.LibEws.Done();
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\braveBex\" + Product, false);
            Directory.Delete(m_root, true);
        }

        static string Card(string first, string rev, string extra = "")
        {
            return "BEGIN:VCARD\r\nVERSION:3.0\r\nN:Lind;" + first + ";;;\r\nFN:" + first + " Lind\r\n" + extra + "REV:" + rev + "\r\nEND:VCARD\r\n";
        }

        static byte[] Bytes(params string[] cards) { return Encoding.UTF8.GetBytes(string.Concat(cards)); }

        static string Export(WizardService svc, int cMax = -1)
        {
            svc.ExportVersion = ECardVersion.v3;
            svc.ExportEncoding = TextEncoding.UTF8;
            Assert.True(svc.ExportCards(WizardService.EExportMode.Force, cMax));
            byte[] cards = svc.ExportedCards.GetSelectedCards();
            return cards == null ? string.Empty : Encoding.UTF8.GetString(cards);
        }

        static int Count(string cards, string what = "BEGIN:VCARD") { return cards.Split(new[] { what }, StringSplitOptions.None).Length - 1; }

        /// <summary>Logs in through the login window's model, as the window does; true when the window would close with OK.</summary>
        static bool LoginWindow(ZallaVo.Session session, string password, out ExchangeLoginVM vm)
        {
            bool ok = false;
            var box = new PasswordBox();
            vm = new ExchangeLoginVM(session, box) { OkAction = () => ok = true, Close = () => { } };
            vm.UserName = User;
            box.Password = password;
            vm.OnPasswordChanged();
            vm.UseServerUrl = true;
            vm.ServerUrl = Url;
            vm.IsRememberMe = true;
            vm.OkCommand.Execute(null);
            return ok;
        }

        [Fact]
        public void Exchange_PasswordLoginIsSaved_ReusedByTheService_ThenImportWithEachDR_AndExport()
        {
            ZallaVo.Session session = Globals.LibEws.CreateSession();
            ExchangeLoginVM vm;
            Assert.True(LoginWindow(session, "secret", out vm));
            // What the service does when the window closes with OK.
            Assert.True(session.Credentials.RegSave(Globals.Options.RegPath, "Exchange.Login"));

            var svc = (WizardServiceExchange)WizardServiceFactory.Construct(EWizardService.Exchange);
            Assert.True(svc.Login(ELoginFlags.Silent));
            Assert.Equal(User, svc.LoginName);
            Assert.Equal("Contacts", svc.DstFolderPath);

            Assert.True(svc.ImportCards(Bytes(Card("Ann", "20010101T000000Z"), Card("Ann", "20010101T000000Z")), EDuplicateResolution.TransferAll, 2));
            Assert.Equal(2, svc.ImportStats.Imported);
            Assert.True(svc.ImportCards(Bytes(Card("Ann", "20300101T000000Z"), Card("Ben", "20010101T000000Z")), EDuplicateResolution.DoNotImport, 2));
            Assert.Equal(1, svc.ImportStats.Imported);
            Assert.Equal(1, svc.ImportStats.SkippedDups);
            Assert.True(svc.ImportCards(Bytes(Card("Ben", "20300101T000000Z", "EMAIL;TYPE=INTERNET:ben@new.test\r\n"), Card("Ann", "20000101T000000Z")), EDuplicateResolution.KeepNewest, 2));
            Assert.Equal(1, svc.ImportStats.Imported);
            Assert.Equal(1, svc.ImportStats.SkippedDups);

            string cards = Export(svc);
            Assert.Equal(3, Count(cards));
            Assert.Equal(1, Count(cards, "ben@new.test"));
            Assert.Equal(3, svc.ExportStats.Exported);
        }

        [Fact]
        public void Exchange_WrongPassword_IsRefusedByTheWindow_AndSavedWrongCredentialsFailTheTransfer()
        {
            ZallaVo.Session session = Globals.LibEws.CreateSession();
            ExchangeLoginVM vm;
            Assert.True(LoginWindow(session, "secret", out vm));
            Assert.True(session.Credentials.RegSave(Globals.Options.RegPath, "Exchange.Login"));

            Assert.False(LoginWindow(Globals.LibEws.CreateSession(), "wrong", out vm));
            Assert.Equal(vm.TEXT_ERR_UNAUTHORIZED, vm.LoginErrorText);

            // The password changed on the server since it was saved.
            File.WriteAllText(Path.Combine(m_root, "ews", "mail.zallavo.test", User, "account.txt"), "password=changed\nemail=anna@zallavo.test\nname=Anna\n");
            var svc = (WizardServiceExchange)WizardServiceFactory.Construct(EWizardService.Exchange);
            Assert.True(svc.Login(ELoginFlags.Silent));
            Assert.Equal(EOverallProgressState.FinishedFailure, new WizardTransfer(new[] { svc }, new WizardServiceVcf { DstDir = m_root }).Run());
            Assert.Equal(WizardService.EFatalError.UnAuthorized, svc.ExportStats.FatalErrors);
        }

        [Fact]
        public void Microsoft365_GivenToken_LogsInAndExportsThroughTheSameSession()
        {
            // What the OAuth2 window does with the token the sign-in service returns.
            ZallaVo.Session session = Globals.LibEws.CreateSession();
            session.Credentials.eType = ZallaVo.SessionCredentials.EType.OAuth2;
            session.Credentials.IsRememberCredentials = true;
            session.Credentials.OAuth2Token = "t0k";
            Assert.True(session.Login(null).OK);
            Assert.True(session.Credentials.RegSave(Globals.Options.RegPath, "Microsoft365.Login"));

            var svc = WizardServiceFactory.Construct(EWizardService.Microsoft365);
            Assert.True(svc.Login(ELoginFlags.Silent));
            Assert.Equal("bob@m365.test", svc.LoginName);
            Assert.True(svc.ImportCards(Bytes(Card("Ann", "20010101T000000Z"), Card("Ben", "20010101T000000Z")), EDuplicateResolution.KeepNewest, 2));
            Assert.Equal(2, Count(Export(svc)));
        }

        [Fact]
        public void Outlook_ExportsAFolder_AndImportsIntoAnotherWithEachDR()
        {
            var outlook = new RDOSession();
            outlook.Logon();
            RDOFolder contacts = outlook.GetDefaultFolder(RdoDefaultFolder.Contacts);
            foreach (string first in new[] { "Ann", "Ben", "Cid" })
            {
                var item = (RDOContactItem)contacts.Items.Add(RDOContactItem.Class);
                item.FirstName = first;
                item.LastName = "Lind";
                item.FullName = first + " Lind";
                item.Email1Address = first.ToLower() + "@lind.test";
                item.MobileTelephoneNumber = "+1 555 0100";
                item.HomeAddressCity = "Oslo";
                item.Birthday = new DateTime(1980, 5, 17);
                item.Children = "Dag";
                item.Save();
            }

            var src = (WizardServiceOutlook)WizardServiceFactory.Construct(EWizardService.Outlook);
            Assert.True(src.IsAvailable);
            Assert.Equal(1, src.SrcFoldersCount);
            string cards = Export(src);
            Assert.Equal(3, Count(cards));
            Assert.Contains("ann@lind.test", cards);
            Assert.Equal(2, Count(Export(src, 2)));
            Assert.Equal(1, src.ExportStats.Skipped);

            // Another profile's Contacts folder.
            var dst = (WizardServiceOutlook)WizardServiceFactory.Construct(EWizardService.Outlook, "Work");
            Assert.EndsWith(@"\Contacts", dst.DstFolderPath);
            Assert.True(dst.ImportCards(Encoding.UTF8.GetBytes(cards), EDuplicateResolution.TransferAll, 3));
            Assert.Equal(3, dst.ImportStats.Imported);
            RDOContactItem ann = dst.DstFolder.Items.OfType<RDOContactItem>().First(c => c.FirstName == "Ann");
            Assert.Equal(new object[] { "ann@lind.test", "+1 555 0100", "Oslo", new DateTime(1980, 5, 17), "Dag" },
                new object[] { ann.Email1Address, ann.MobileTelephoneNumber, ann.HomeAddressCity, ann.Birthday.Date, ann.Children });

            Assert.True(dst.ImportCards(Encoding.UTF8.GetBytes(cards), EDuplicateResolution.DoNotImport, 3));
            Assert.Equal(new[] { 0, 3 }, new[] { dst.ImportStats.Imported, dst.ImportStats.SkippedDups });
            Assert.True(dst.ImportCards(Bytes(Card("Ann", "20300101T000000Z", "EMAIL;TYPE=INTERNET:ann@new.test\r\n"), Card("Ben", "20000101T000000Z")), EDuplicateResolution.KeepNewest, 2));
            Assert.Equal(new[] { 1, 1 }, new[] { dst.ImportStats.Imported, dst.ImportStats.SkippedDups });
            Assert.Equal(new[] { "ann@new.test", "ben@lind.test", "cid@lind.test" },
                dst.DstFolder.Items.OfType<RDOContactItem>().Select(c => c.Email1Address).OrderBy(s => s));
        }
    }
}
