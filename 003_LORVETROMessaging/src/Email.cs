using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using System.Xml.Serialization;
using Ionic.Zip;
using MainData;
using MainData.Enums;
using Redemption;

namespace LORVETRO.Messaging
{
    public class Email
    {
        private readonly string emailFolderPath;
        private readonly string htmlFile;
        private Guid productGuid;
        private string smtpAddress;

        public string SenderName;
        public string SenderEmailAddress;
        public string SenderEmailType;

        public string SentOnBehalfOfName;
        public string SentOnBehalfOfEmailAddress;

        public string SenderEntryID;

        private bool isPublished;
        public bool IsPublished
        {
            get
            {
                return isPublished;
            }
            set
            {
                isPublished = value;
                if (isPublished)
                {
                    DeleteEmailSource();
                }
            }
        }

        public static string To;
        public static string UserFirstName;
        public static string UserLastName;

        public string HtmlBody;
        public string Subject;

        public DateTime Expiration;
        public DateTime CreateFrom;

        public bool IsTimeToPublish
        {
            get
            {
                return DateTime.Now.ToUniversalTime() >= CreateFrom.ToUniversalTime() && (DateTime.Now.ToUniversalTime() <= Expiration.ToUniversalTime());
            }
        }

        public bool IsWellGenerated;

        public Dictionary<string, string> Resources { get; } = new Dictionary<string, string>();

        private Guid? id;
        public Guid Id
        {
            get
            {
                if (!id.HasValue)
                {
                    try
                    {
                        string folderName = emailFolderPath.Replace(Consts.EmailsFolder, "").Split('\\', '/')[1];
                        id = new Guid(folderName);
                    }
                    catch (Exception)
                    {
                        id = new Guid();
                    }
                }
                return id.Value;
            }
        }

        public Email(string emailPath, Guid guid, DateTime? createFrom = null, DateTime? expiration = null)
        {
            productGuid = guid;
            emailFolderPath = emailPath;
            string settingsFile = null;
            try
            {
                htmlFile = CommonHelper.FirstOrDefault(Directory.GetFiles(emailFolderPath), x => x.ToLower().EndsWith(".htm") || x.ToLower().EndsWith(".html"));
                if (CommonHelper.IsNullOrWhiteSpace(htmlFile))
                {
                    string subFolder = CommonHelper.FirstOrDefault(Directory.GetDirectories(emailFolderPath));
                    if (!CommonHelper.IsNullOrWhiteSpace(subFolder))
                    {
                        emailFolderPath = subFolder;
                        htmlFile = CommonHelper.FirstOrDefault(Directory.GetFiles(emailFolderPath), x => x.ToLower().Contains(".htm") || x.ToLower().EndsWith(".html"));
                    }
                }

                if (CommonHelper.IsNullOrWhiteSpace(htmlFile))
                {
                    IsPublished = true;
                    return;
                }

                if (File.Exists(Path.Combine(emailFolderPath, "done.dat")))
                {
                    IsPublished = true;
                    return;
                }
            }
            catch (Exception e)
            {
                CommonHelper.Logger.Log(string.Format("Error finding html\n{0}", e), LogErrorTypes.Error);
                IsPublished = true;
            }
            settingsFile = Path.Combine(emailFolderPath, "info.xml");
            if (File.Exists(settingsFile) || (createFrom.HasValue && expiration.HasValue))
            {
                if (!LoadSettings(settingsFile, createFrom, expiration))
                {
                    IsPublished = true;
                    return;
                }
            }
            else
            {
                IsPublished = true;
                return;
            }

        }

        public static Email FromUrl(Message msg, ProductGuidGetter productGuidGetter)
        {
            string tempFile = Path.Combine(Path.GetTempPath(), Path.GetFileName(msg.Link));
            try
            {
                using (var client = new WebClient())
                {
                    client.DownloadFile(msg.Link, tempFile);
                }
            }
            catch (Exception e)
            {
                CommonHelper.Logger.Log(string.Format("Error downloading file\n{0}", e), LogErrorTypes.Error);
                return null;
            }

            string folder = Path.Combine(Consts.EmailsFolder, msg.Id.ToString("N"));

            try
            {
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                var zip = Ionic.Zip.ZipFile.Read(tempFile);
                string baseFolder = Path.GetFullPath(folder);
                foreach (ZipEntry entry in zip.Entries)
                {
                    string target = Path.GetFullPath(Path.Combine(baseFolder, entry.FileName));
                    if (!IsInsideFolder(target, baseFolder))
                    {
                        CommonHelper.Logger.Log(string.Format("Skipping zip entry [{0}] outside of directory [{1}]", entry.FileName, folder), LogErrorTypes.Warning);
                        continue;
                    }
                    entry.Extract(folder, ExtractExistingFileAction.OverwriteSilently);
                }
                zip.Dispose();
                File.Delete(tempFile);
            }
            catch (Exception e)
            {
                CommonHelper.Logger.Log(string.Format("Error unziping file [{0}] to directory [{1}]\n{2}", tempFile, folder, e), LogErrorTypes.Error);
                return null;
            }

            return new Email(folder, productGuidGetter.GetGuidForProduct(msg.ProductId), msg.Date, msg.ExpirationDate);

        }

        private static bool IsInsideFolder(string path, string baseFolder)
        {
            string root = baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseFolder : baseFolder + Path.DirectorySeparatorChar;
            return path.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private void SetHtmlBody(string value)
        {
            HtmlBody = value.Replace("%FIRSTNAME%", UserFirstName)
                .Replace("%LASTNAME%", UserLastName)
                .Replace("%GUID%", productGuid.ToString())
                .Replace("%EMAIL%", smtpAddress)
                .Replace("%MSGID%", Id.ToString());
            int titleStart = value.IndexOf("<title>", StringComparison.CurrentCultureIgnoreCase) + 7;
            int titleEnd = value.IndexOf("</title>", StringComparison.CurrentCultureIgnoreCase);
            Subject = value.Substring(titleStart, titleEnd - titleStart);

            int imagePos = 0;
            while (true)
            {
                int lastImage = value.IndexOf("?cid:path", imagePos, StringComparison.CurrentCultureIgnoreCase);
                if (lastImage < 0)
                {
                    break;
                }
                int startHref = value.LastIndexOf("=\"", lastImage, StringComparison.CurrentCultureIgnoreCase);
                string fileName = value.Substring(startHref + 2, lastImage - startHref + 7);
                string tempName = fileName.Substring(0, fileName.Length - 9).ToLower().Replace("'", "").Replace("\"", "").Replace("file://", "").Replace("/", @"\");
                if (tempName.StartsWith(".") || tempName.StartsWith(@"\"))
                {
                    tempName = tempName.Substring(1);
                }
                if (!Resources.ContainsKey(fileName))
                {
                    string fileDestination = Path.Combine(emailFolderPath, tempName);
                    if (File.Exists(fileDestination))
                    {
                        Resources.Add(fileName, fileDestination);
                    }
                }
                imagePos = lastImage + 9;
            }
        }

        private bool LoadSettings(string settingsFile, DateTime? createFrom = null, DateTime? expiration = null)
        {
            Settings settings = null;
            try
            {
                var reader = new XmlSerializer(typeof(Settings));
                using (var file = new FileStream(settingsFile, FileMode.OpenOrCreate))
                {
                    var xmlFile = System.Xml.XmlReader.Create(file);
                    try
                    {
                        settings = (Settings)reader.Deserialize(xmlFile);
                    }
                    catch (Exception)
                    {
                        settings = new Settings();
                    }
                }
                if (createFrom.HasValue && expiration.HasValue)
                {
                    settings.CreateFrom = createFrom.Value;
                    settings.Expiration = expiration.Value;
                    settings.ProductGuid = productGuid;
                    using (var file = new FileStream(settingsFile, FileMode.Truncate))
                    {
                        reader.Serialize(file, settings);
                    }
                }
            }
            catch (Exception e)
            {
                CommonHelper.Logger.Log(string.Format("Error on loading settings\n{0}", e), LogErrorTypes.Error);
                return false;
            }

            if (settings.IsSenderSet)
            {
                SenderName = SentOnBehalfOfName = settings.SenderName;
                SenderEmailAddress = SentOnBehalfOfEmailAddress = settings.SenderEmailAddress;
                SenderEmailType = settings.SenderEmailType ?? "SMTP";
            }
            CreateFrom = settings.CreateFrom;
            Expiration = settings.Expiration;

            if (settings.ProductGuid.HasValue)
            {
                productGuid = settings.ProductGuid.Value;
            }

            return true;
        }

        public string GetSenderEntryID(IRDOSession session)
        {
            try
            {
                if (!CommonHelper.IsNullOrWhiteSpace(SenderName) && !CommonHelper.IsNullOrWhiteSpace(SenderEmailAddress) && CommonHelper.IsNullOrWhiteSpace(SenderEntryID))
                {
                    return session.CreateOneOffEntryID(SenderName, SenderEmailType, SenderEmailAddress, true, true);
                }
            }
            catch (Exception e)
            {
                CommonHelper.Logger.Log(string.Format("Failed to GetCustomSenderEntryID\n{0}", e), LogErrorTypes.Error);
            }
            return null;
        }

        private void LoadProperties(IRDOSession session, DefaultEmailSettings settings)
        {
            if (IsPublished || IsWellGenerated)
            {
                return;
            }

            SenderEntryID = GetSenderEntryID(session) ?? settings.DefaultSenderEntryID;
            if (CommonHelper.IsNullOrWhiteSpace(SenderName) || CommonHelper.IsNullOrWhiteSpace(SenderEmailAddress))
            {
                SenderEmailAddress = settings.DefaultSenderEmailAddress;
                SenderEmailType = settings.DefaultSenderEmailType;
                SenderName = settings.DefaultSenderName;
                SentOnBehalfOfEmailAddress = settings.DefaultSentOnBehalfOfEmailAddress;
                SentOnBehalfOfName = settings.DefaultSentOnBehalfOfName;
            }
            To = settings.To;
            smtpAddress = settings.SmtpAddress;
            UserLastName = settings.UserLastName;
            UserFirstName = settings.UserFirstName;

            try
            {
                using (var reader = new StreamReader(htmlFile))
                {
                    SetHtmlBody(reader.ReadToEnd());
                    IsWellGenerated = true;
                }
            }
            catch (Exception e)
            {
                CommonHelper.Logger.Log(string.Format("Failed to parse html\n{0}", e), LogErrorTypes.Error);
                IsPublished = true;
            }

        }

        public bool CanBePublished(IRDOSession session, DefaultEmailSettings settings)
        {
            if (IsPublished)
            {
                return false;
            }

            if (!IsTimeToPublish)
            {
                return false;
            }

            if (!IsWellGenerated)
            {
                LoadProperties(session, settings);
            }
            return IsWellGenerated;

        }

        private void DeleteEmailSource()
        {
            try
            {
                if (!Directory.Exists(emailFolderPath))
                {
                    return;
                }

                string parentFolder = Directory.GetParent(emailFolderPath).ToString();
                File.Create(Path.Combine(emailFolderPath, "done.dat")).Close();

                Directory.Delete(emailFolderPath, true);
                if (Directory.Exists(emailFolderPath))
                {
                    Directory.Delete(emailFolderPath);
                }
                if (!parentFolder.Equals(Consts.EmailsFolder, StringComparison.CurrentCultureIgnoreCase))
                {
                    Directory.Delete(parentFolder, true);
                }
            }
            catch (Exception e)
            {
                CommonHelper.Logger.Log(string.Format("Failed to delete directory\n{0}", e), LogErrorTypes.Error);
            }
        }

    }
}
