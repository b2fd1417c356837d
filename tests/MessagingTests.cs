using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using LORVETRO.Messaging;
using MainData;
using MainData.Classes;
using MainData.Enums;
using Microsoft.Win32;
using Newtonsoft.Json;
using NotificationsServer;
using Redemption;
using Xunit;

namespace vCardWizard.Tests
{
    [Collection("MainData")]
    public class MessagingTests : IDisposable
    {
        const string UpdaterKey = @"SOFTWARE\braveBex\braveBex-Updater";
        readonly string root = Path.Combine(Path.GetTempPath(), "msgtests-" + Guid.NewGuid().ToString("N"));
        readonly string serverDir;
        readonly Guid productGuid = Guid.NewGuid();
        readonly List<object> messages = new List<object>();

        public MessagingTests()
        {
            serverDir = Path.Combine(root, "server");
            Directory.CreateDirectory(serverDir);
            Consts.DataFolder = Path.Combine(root, "data");
            Directory.CreateDirectory(Consts.DataFolder);
            Environment.SetEnvironmentVariable(RDOSession.StoreVariable, Path.Combine(root, "mailbox"));
        }

        public void Dispose()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(UpdaterKey, true))
                key?.DeleteValue("NotificationsUrl", false);
            Directory.Delete(root, true);
        }

        Guid AddMessage(DateTime from, DateTime to, string sender = null, bool link = true)
        {
            Guid id = Guid.NewGuid();
            string dir = Path.Combine(serverDir, id.ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "page.html"), "<html><head><title>Offer " + id + "</title></head><body>Dear %FIRSTNAME% %LASTNAME% (%EMAIL%) "
                + "<a href=\"http://vendor.example/?p=%GUID%&m=%MSGID%\">more</a><img src=\"logo.png?cid:path\"></body></html>");
            File.WriteAllText(Path.Combine(dir, "info.xml"), sender == null ? "<Settings />"
                : $"<Settings><SenderName>{sender}</SenderName><SenderEmailAddress>news@vendor.example</SenderEmailAddress></Settings>");
            File.WriteAllBytes(Path.Combine(dir, "logo.png"), new byte[] { 137, 80, 78, 71, 1, 2, 3 });
            messages.Add(link ? (object)new { Id = id, ProductId = 7, Title = "t", Link = id.ToString("N"), Date = from, ExpirationDate = to }
                              : new { Id = id, ProductId = 7, Title = "t", Date = from, ExpirationDate = to });
            File.WriteAllText(Path.Combine(serverDir, "messages.json"), JsonConvert.SerializeObject(messages));
            return id;
        }

        List<ProductInfo> Products() => new List<ProductInfo> { new ProductInfo { Id = 7, GUID = productGuid, CurrentVersion = new ProductVersion(1, 2, 3) } };

        static void PointAt(string url) => Registry.CurrentUser.CreateSubKey(UpdaterKey).SetValue("NotificationsUrl", url);

        [Fact]
        public void Observer_PutsNewMessagesIntoMailboxOnce_SkipsExpiredAndAlreadySent()
        {
            DateTime now = DateTime.Now;
            Guid a = AddMessage(now.AddDays(-1), now.AddDays(10), "Support Team");
            Guid b = AddMessage(now.AddDays(-1), now.AddDays(10));
            AddMessage(now.AddDays(-10), now.AddDays(-1));
            Guid sent = AddMessage(now.AddDays(-1), now.AddDays(10));
            File.WriteAllText(Consts.PreviouslyGeneratedFile, JsonConvert.SerializeObject(new[] { sent }));
            string mailbox = Environment.GetEnvironmentVariable(RDOSession.StoreVariable);
            Directory.CreateDirectory(mailbox);
            using (var owner = File.Create(Path.Combine(mailbox, "owner.xml")))
                new XmlSerializer(typeof(RDOAddressEntry)).Serialize(owner, new RDOAddressEntry { Name = "Anna Berg", SMTPAddress = "anna@example.test", FirstName = "Anna", LastName = "Berg" });

            using (var server = new MessageService(serverDir))
            {
                PointAt(server.MessagesUrl);
                var observer = (MessageObserver)Activator.CreateInstance(typeof(MessageObserver), true);
                observer.StartProcessingForProducts(Products());
                var waiter = new Thread(observer.Wait);
                waiter.Start();
                string log = Logger.LogManager.Instance.GetLogger().FilePath;
                Assert.True(waiter.Join(TimeSpan.FromMinutes(5)), File.Exists(log) ? File.ReadAllText(log) : "no log");
            }

            var session = new RDOSession();
            session.Logon();
            List<RDOMail> mails = session.GetDefaultFolder(RdoDefaultFolder.Inbox).Items.ToList();
            Assert.Equal(new[] { a, b }.Select(id => "Offer " + id).OrderBy(s => s), mails.Select(m => m.Subject).OrderBy(s => s));
            foreach (RDOMail mail in mails)
            {
                Guid id = mail.Subject == "Offer " + a ? a : b;
                Assert.Contains($"Dear Anna Berg (anna@example.test) <a href=\"http://vendor.example/?p={productGuid}&m={id}\">", mail.HTMLBody);
                RDOAttachment logo = Assert.Single(mail.Attachments);
                Assert.Contains($"<img src=\"cid:{logo.ContentID}\">", mail.HTMLBody);
                Assert.Equal(7, logo.Data.Length);
                Assert.Equal("Anna Berg [anna@example.test]", mail.To);
                Assert.Equal(id == a ? "Support Team" : "Vendor Corp.", mail.SenderName);
            }
            Assert.Empty(Directory.GetDirectories(Consts.EmailsFolder));
            Assert.Equal(new[] { a, b, sent }.OrderBy(g => g), JsonConvert.DeserializeObject<List<Guid>>(File.ReadAllText(Consts.PreviouslyGeneratedFile)).OrderBy(g => g));
        }

        [Fact]
        public void GetMessages_MarksMessageWithoutLinkFake_AsksOnlyForNewerRowsUntilANewProduct()
        {
            DateTime now = DateTime.Now;
            Guid withLink = AddMessage(now, now.AddDays(1));
            Guid noLink = AddMessage(now, now.AddDays(1), link: false);
            using (var server = new MessageService(serverDir))
            {
                PointAt(server.MessagesUrl);
                new RowVersionProvider().ProcessForNewProducts(Products());
                Assert.Equal(ActionResult.Success, EmailChecker.GetMessages(Products(), out List<Message> got));
                Assert.Equal(new[] { withLink, noLink }, got.Select(m => m.Id));
                Assert.False(got[0].IsFake);
                Assert.StartsWith(server.BaseUrl, got[0].Link);
                Assert.True(got[1].IsFake);

                Assert.Equal(ActionResult.Success, EmailChecker.GetMessages(Products(), out got));
                Assert.Null(got);

                var more = Products();
                more.Add(new ProductInfo { Id = 8, GUID = Guid.NewGuid() });
                new RowVersionProvider().ProcessForNewProducts(more);
                Assert.Equal(ActionResult.Success, EmailChecker.GetMessages(more, out got));
                Assert.Equal(2, got.Count);
            }
        }

        [Fact]
        public void GetMessages_ServerError_NeedsRepeat_ClientError_Fails()
        {
            File.WriteAllText(Path.Combine(serverDir, "messages.json"), "[ {");
            using (var server = new MessageService(serverDir))
            {
                PointAt(server.MessagesUrl);
                Assert.Equal(ActionResult.NeedRepeat, EmailChecker.GetMessages(Products(), out _));
                PointAt(server.BaseUrl + "missing");
                Assert.Equal(ActionResult.Fail, EmailChecker.GetMessages(Products(), out _));
            }
        }

        [Fact]
        public void Email_CanBePublished_OnlyInsideItsWindow()
        {
            DateTime now = DateTime.Now;
            Guid id = AddMessage(now, now);
            string dir = Path.Combine(serverDir, id.ToString("N"));
            var settings = new DefaultEmailSettings("V", "v@vendor.example", "SMTP", "u@example.test", "U", "U", "", "E");
            Assert.False(new Email(dir, productGuid, now.AddHours(1), now.AddDays(1)).CanBePublished(null, settings));
            Assert.False(new Email(dir, productGuid, now.AddDays(-2), now.AddDays(-1)).CanBePublished(null, settings));
            Assert.True(new Email(dir, productGuid, now.AddHours(-1), now.AddDays(1)).CanBePublished(null, settings));
        }
    }
}
