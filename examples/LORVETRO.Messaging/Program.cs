/*
 * Runs one check of the vendor's messages for one product and prints the mails it put into the
 * mailbox (the Outlook stand-in, stubs/Redemption).
 *   LORVETROMessagingExample.exe [server-url product-guid product-id]
 * Without arguments it serves the messages of the sample folder beside it on 127.0.0.1 with the
 * message-service stand-in (stubs/NotificationsServer). A second run adds no mail: the ids of the
 * messages already delivered are kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORVETRO.Messaging;
using MainData;
using MainData.Classes;
using Microsoft.Win32;
using NotificationsServer;
using Redemption;

namespace LORVETROMessagingExample
{
    static class Program
    {
        static void Main(string[] args)
        {
            MessageService server = args.Length < 3 ? new MessageService(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample")) : null;
            string url = server?.MessagesUrl ?? args[0];
            var product = new ProductInfo
            {
                Name = "Sample product",
                GUID = server == null ? new Guid(args[1]) : new Guid("0d5c3e8a-6b1f-4a27-9c4e-2f7a8b6d1e30"),
                Id = server == null ? int.Parse(args[2]) : 7,
                Installed = true
            };
            Directory.CreateDirectory(Consts.DataFolder);
            var session = new RDOSession();
            session.Logon();
            RDOItems inbox = session.GetDefaultFolder(RdoDefaultFolder.Inbox).Items;
            var before = new HashSet<string>(inbox.Select(m => m.EntryID));

            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\braveBex\braveBex-Updater"))
            {
                object previous = key.GetValue("NotificationsUrl");
                key.SetValue("NotificationsUrl", url);
                try
                {
                    Console.WriteLine("Checking " + url + " ...");
                    MessageObserver.Instance.StartProcessingForProducts(new List<ProductInfo> { product });
                    MessageObserver.Instance.Wait();
                }
                finally
                {
                    if (previous == null) key.DeleteValue("NotificationsUrl", false);
                    else key.SetValue("NotificationsUrl", previous);
                    server?.Dispose();
                }
            }

            List<RDOMail> created = inbox.Where(m => !before.Contains(m.EntryID)).ToList();
            Console.WriteLine($"{created.Count} mail(s) created in {session.StorePath}");
            foreach (RDOMail mail in created)
            {
                Console.WriteLine($"  \"{mail.Subject}\" from {mail.SenderName} <{mail.SenderEmailAddress}> to {mail.To}, {mail.Attachments.Count} inline image(s)");
            }
        }
    }
}
