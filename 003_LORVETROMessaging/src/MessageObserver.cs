using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using LORVETRO.Messaging.Redemption;
using MainData;
using MainData.Classes;
using MainData.Enums;
using Newtonsoft.Json;

namespace LORVETRO.Messaging
{
    public class MessageObserver
    {
        private readonly List<ProductInfo> foundProducts;
        private static MessageObserver instance;

        private Queue emailsToCreateQ;
        private Queue emailsToDownloadQ;

        public volatile bool IsInitialized;
        ManualResetEvent creatorThreadInitialized;
        ManualResetEvent downloaderThreadInitialized;

        Thread outlookMailsCreator;
        Thread emailsDownloader;
        Thread messagesReceiver;

        private DefaultEmailSettings? defaultEmailSettings;

        private ProductGuidGetter productGuidGetter;

        public static MessageObserver Instance => instance ?? (instance = new MessageObserver());
        private MessageObserver()
        {
            foundProducts = new List<ProductInfo>();
        }

        public void Initialize()
        {
        }

        public void StartProcessingForProducts(List<ProductInfo> installedProducts)
        {
            if (IsInitialized)
            {
                return;
            }
            IsInitialized = true;
            foundProducts.AddRange(installedProducts);
            new RowVersionProvider().ProcessForNewProducts(foundProducts);
            productGuidGetter = new ProductGuidGetter(foundProducts);

            creatorThreadInitialized = new ManualResetEvent(false);
            downloaderThreadInitialized = new ManualResetEvent(false);

            outlookMailsCreator = new Thread(OutlookMailsCreator);
            outlookMailsCreator.SetApartmentState(ApartmentState.STA);
            outlookMailsCreator.Start();

            emailsDownloader = new Thread(EmailsDownloader);
            emailsDownloader.Start();

            messagesReceiver = new Thread(MessagesReceiver);
            messagesReceiver.Start();
        }

        private void OutlookMailsCreator()
        {
            emailsToCreateQ = Queue.Synchronized(new Queue());
            var emailsToCreate = new List<Email>();

            var previouslySent = LoadPreviouslySent();

            Action<object> toSendEmails = obj =>
            {
                using (var redemption = new RedemptionObjects())
                {
                    GetDefaultEmailSettings(redemption.Session);
                    foreach (var email in CommonHelper.Where(emailsToCreate, x=>x.CanBePublished(redemption.Session, defaultEmailSettings.Value) && !previouslySent.Contains(x.Id)))
                    {
                        email.IsPublished = OutlookMailCreator.AddEmail(email, redemption.Session);
                        if (email.IsPublished)
                        {
                            emailsToCreate.Remove(email);
                            previouslySent.Add(email.Id);
                        }
                    }
                }
            };

            creatorThreadInitialized.Set();

            while (true)
            {
                bool exitCalled = false;
                while (emailsToCreateQ.Count > 0)
                {
                    Email m = (Email)emailsToCreateQ.Dequeue();
                    if (m == null)
                    {
                        exitCalled = true;
                        continue;
                    }
                    emailsToCreate.Add(m);
                }

                toSendEmails(null);

                if (exitCalled)
                {
                    break;
                }

                Thread.Sleep(TimeSpan.FromSeconds(15));
            }

            toSendEmails(null);
            SaveResults(previouslySent, emailsToCreate);
        }

        private void EmailsDownloader()
        {
            creatorThreadInitialized.WaitOne();
            emailsToDownloadQ = Queue.Synchronized(new Queue());
            var emailsToDownload = new List<Message>();
            Action<object> downloadEmails = s =>
            {
                foreach (var message in emailsToDownload.ToArray())
                {
                    var email = Email.FromUrl(message, productGuidGetter);
                    if (email != null)
                    {
                        emailsToCreateQ.Enqueue(email);
                        emailsToDownload.Remove(message);
                    }
                }
            };

            string folder = Consts.EmailsFolder;
            if (Directory.Exists(folder))
            {
                foreach (var dir in Directory.GetDirectories(folder))
                {
                    emailsToCreateQ.Enqueue(new Email(dir, productGuidGetter.GetGuidForProduct(-1)));
                }
            }

            downloaderThreadInitialized.Set();

            while (true)
            {
                bool exitCalled = false;
                while (emailsToDownloadQ.Count > 0)
                {
                    Message m = (Message)emailsToDownloadQ.Dequeue();
                    if (m == null)
                    {
                        exitCalled = true;
                        continue;
                    }
                    emailsToDownload.Add(m);
                }
                downloadEmails(null);
                if (exitCalled)
                {
                    break;
                }

                Thread.Sleep(TimeSpan.FromSeconds(15));
            }
            downloadEmails(null);

            emailsToCreateQ.Enqueue(null);
        }

        private void MessagesReceiver()
        {
            downloaderThreadInitialized.WaitOne();

            for (int i = 0; i < 3; i++)
            {
                List<Message> messages;
                var res = EmailChecker.GetMessages(foundProducts, out messages);
                if (res == ActionResult.Success && messages != null)
                {
                    foreach (var message in messages)
                    {
                        if (message.IsFake)
                        {
                            continue;
                        }
                        if (message.IsExpired)
                        {
                            continue;
                        }
                        emailsToDownloadQ.Enqueue(message);
                    }
                }
                if (res != ActionResult.NeedRepeat)
                {
                    break;
                }
                if (i != 2)
                {
                    Thread.Sleep(TimeSpan.FromMinutes(15));
                }
            }

            Thread.Sleep(TimeSpan.FromSeconds(15));
            emailsToDownloadQ.Enqueue(null);
        }
        private void SaveResults(List<Guid> list, List<Email> emails)
        {
            try
            {
                File.WriteAllText(Consts.PreviouslyGeneratedFile, JsonConvert.SerializeObject(list));

                foreach (var email in emails)
                {
                    email.IsPublished = list.Contains(email.Id);
                }
            }
            catch (Exception e)
            {
                CommonHelper.Logger.Log($"Failed to save previously saved Ids\n{e}", LogErrorTypes.Error);
            }
        }
        private List<Guid> LoadPreviouslySent()
        {
            try
            {
                if (File.Exists(Consts.PreviouslyGeneratedFile))
                {
                    return JsonConvert.DeserializeObject<List<Guid>>(File.ReadAllText(Consts.PreviouslyGeneratedFile)) ?? new List<Guid>();
                }
                return new List<Guid>();
            }
            catch (Exception)
            {
                return new List<Guid>();
            }
        }

        public void Wait()
        {
            if (!IsInitialized)
            {
                return;
            }
            messagesReceiver.Join();
            emailsDownloader.Join();
            outlookMailsCreator.Join();
        }

        private void GetDefaultEmailSettings(global::Redemption.IRDOSession session)
        {
            if (defaultEmailSettings.HasValue)
            {
                return;
            }
            global::Redemption.RDOAddressEntry currentUser = null;
            try
            {
                string senderEmailAddress = "info@vendor.example";
                string senderEmailName = "Vendor Corp.";
                string senderEmailType = "SMTP";

                string senderEntryID = session.CreateOneOffEntryID(senderEmailName, senderEmailType, senderEmailAddress, true, true);
                currentUser = session.CurrentUser;

                var name = currentUser?.Name;
                var smtp = currentUser?.SMTPAddress;

                var userAddress = "UNKNOWN".Equals(name, StringComparison.CurrentCultureIgnoreCase) || CommonHelper.IsNullOrWhiteSpace(name) && CommonHelper.IsNullOrWhiteSpace(smtp) ? "Vendor [info@vendor.example]" : $"{name} [{smtp}]";
                
                string userFirstName = currentUser?.FirstName ?? "Customer";
                string userLastName = currentUser?.LastName ?? string.Empty;

                defaultEmailSettings = new DefaultEmailSettings(senderEmailName, senderEmailAddress, senderEmailType, smtp, userAddress, userFirstName, userLastName, senderEntryID);
            }
            finally
            {
                ComAutoreleasePool.ReleaseComObject(currentUser);
            }
        }
    }

}
