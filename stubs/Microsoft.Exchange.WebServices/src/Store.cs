/*
 * Stand-in for an Exchange server: the local mailbox store behind this replacement of the Exchange
 * Web Services managed client. Every answer of ExchangeService comes from files on this machine.
 *
 * Store folder: the EWS_STORE_DIR environment variable, else "EwsStore" in the local application
 * data folder. Layout:
 *   <store>/<host>/domains.txt        e-mail domains the server answers autodiscover for, one a line
 *   <store>/<host>/<user>/account.txt  lines key=value: password, email, name, token (OAuth2)
 *   <store>/<host>/<user>/mailbox.xml  folders, items and the change counter (made on first use)
 * <host> is the host of ExchangeService.Url (":port" written as "_port"); the URL path must end
 * with /EWS/Exchange.asmx. A missing host folder answers as a name that does not resolve, a wrong
 * user, password or token as HTTP 401.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    internal class StoreFolder
    {
        public string Id, ParentId, DisplayName, FolderClass;
        public WellKnownFolderName? WellKnown;
        public bool Hidden, Deleted;
        public long CreatedRev, Rev;
    }

    internal class StoreAttachment
    {
        public string Id, Name;
        public bool IsContactPhoto;
        public byte[] Content;
    }

    internal class StoreItem
    {
        public string Id, FolderId, ItemClass;
        public DateTime LastModified;
        public List<KeyValuePair<string, string>> Props = new List<KeyValuePair<string, string>>();
        public List<StoreAttachment> Attachments = new List<StoreAttachment>();
    }

    /// <summary>One mailbox, loaded from and saved to its mailbox.xml under a lock per file.</summary>
    internal class Mailbox
    {
        static readonly Dictionary<string, object> s_locks = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public string File;
        public Dictionary<string, string> Account;
        public long Rev;
        public List<StoreFolder> Folders = new List<StoreFolder>();
        public List<StoreItem> Items = new List<StoreItem>();

        public static string StoreDir
        {
            get
            {
                string s = Environment.GetEnvironmentVariable("EWS_STORE_DIR");
                return !string.IsNullOrEmpty(s) ? s : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EwsStore");
            }
        }

        public static string ServerDir(Uri url)
        {
            return Path.Combine(StoreDir, url.IsDefaultPort ? url.Host.ToLowerInvariant() : url.Host.ToLowerInvariant() + "_" + url.Port);
        }

        public static Dictionary<string, string> ReadAccount(string sDir)
        {
            string f = Path.Combine(sDir, "account.txt");
            if (!System.IO.File.Exists(f))
                return null;
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in System.IO.File.ReadAllLines(f))
            {
                int i = line.IndexOf('=');
                if (i > 0)
                    map[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
            }
            return map;
        }

        /// <summary>Finds the mailbox the service's URL and credentials open, or throws as the server would.</summary>
        public static string Authenticate(ExchangeService service, out Dictionary<string, string> account)
        {
            account = null;
            Uri url = service.Url;
            if (url == null)
                throw new ServiceLocalException("The Url property on the ExchangeService object must be set.");
            string sServer = ServerDir(url);
            if (!Directory.Exists(sServer))
                throw new ServiceRequestException("The request failed. The remote name could not be resolved: '" + url.Host + "'",
                    new WebException("The remote name could not be resolved: '" + url.Host + "'", null, WebExceptionStatus.NameResolutionFailure, null));
            if (!url.AbsolutePath.EndsWith("/EWS/Exchange.asmx", StringComparison.OrdinalIgnoreCase))
                throw HttpError(HttpStatusCode.NotFound);

            var oauth = service.Credentials as OAuthCredentials;
            var web = service.Credentials as WebCredentials;
            foreach (string sDir in Directory.GetDirectories(sServer))
            {
                var acc = ReadAccount(sDir);
                if (acc == null)
                    continue;
                string v;
                bool ok = oauth != null
                    ? !string.IsNullOrEmpty(oauth.Token) && acc.TryGetValue("token", out v) && v == oauth.Token
                    : web != null && string.Equals(Path.GetFileName(sDir), UserKey(web.User, web.Domain), StringComparison.OrdinalIgnoreCase)
                        && acc.TryGetValue("password", out v) && v == (web.Password ?? string.Empty);
                if (ok)
                {
                    account = acc;
                    return sDir;
                }
            }
            throw HttpError(HttpStatusCode.Unauthorized);
        }

        static string UserKey(string sUser, string sDomain)
        {
            sUser = sUser ?? string.Empty;
            if (!string.IsNullOrEmpty(sDomain) && sUser.IndexOf('@') < 0 && sUser.IndexOf('\\') < 0)
                sUser = sDomain + "\\" + sUser;
            return sUser.Replace('\\', '_');
        }

        internal static ServiceRequestException HttpError(HttpStatusCode code)
        {
            string s = string.Format("The remote server returned an error: ({0}) {1}.", (int)code, code);
            return new ServiceRequestException("The request failed. " + s,
                new WebException(s, null, WebExceptionStatus.ProtocolError, StoreHttpResponse.Create(code)));
        }

        /// <summary>Runs an action on the mailbox of the service under the mailbox lock, saving it when asked.</summary>
        public static T Use<T>(ExchangeService service, bool bSave, Func<Mailbox, T> action)
        {
            Dictionary<string, string> account;
            string sDir = Authenticate(service, out account);
            string sFile = Path.Combine(sDir, "mailbox.xml");
            object oLock;
            lock (s_locks)
            {
                if (!s_locks.TryGetValue(sFile, out oLock))
                    s_locks[sFile] = oLock = new object();
            }
            lock (oLock)
            {
                Mailbox mb = Load(sFile);
                mb.Account = account;
                T result = action(mb);
                if (bSave || mb.Created)
                    mb.Save();
                return result;
            }
        }

        bool Created;

        static Mailbox Load(string sFile)
        {
            var mb = new Mailbox { File = sFile };
            if (!System.IO.File.Exists(sFile))
            {
                mb.CreateDefaultFolders();
                mb.Created = true;
                return mb;
            }
            XElement root = XDocument.Load(sFile).Root;
            mb.Rev = (long)root.Attribute("rev");
            foreach (XElement e in root.Elements("folder"))
            {
                mb.Folders.Add(new StoreFolder
                {
                    Id = (string)e.Attribute("id"), ParentId = (string)e.Attribute("parent"),
                    DisplayName = (string)e.Attribute("name"), FolderClass = (string)e.Attribute("class"),
                    WellKnown = e.Attribute("wk") == null ? (WellKnownFolderName?)null : (WellKnownFolderName)(int)e.Attribute("wk"),
                    Hidden = (bool?)e.Attribute("hidden") ?? false, Deleted = (bool?)e.Attribute("deleted") ?? false,
                    CreatedRev = (long)e.Attribute("created"), Rev = (long)e.Attribute("rev"),
                });
            }
            foreach (XElement e in root.Elements("item"))
            {
                var it = new StoreItem
                {
                    Id = (string)e.Attribute("id"), FolderId = (string)e.Attribute("folder"), ItemClass = (string)e.Attribute("class"),
                    LastModified = DateTime.Parse((string)e.Attribute("modified"), null, System.Globalization.DateTimeStyles.RoundtripKind),
                };
                foreach (XElement p in e.Elements("p"))
                    it.Props.Add(new KeyValuePair<string, string>((string)p.Attribute("n"), p.Value));
                foreach (XElement a in e.Elements("a"))
                    it.Attachments.Add(new StoreAttachment { Id = (string)a.Attribute("id"), Name = (string)a.Attribute("name"), IsContactPhoto = (bool)a.Attribute("photo"), Content = Convert.FromBase64String(a.Value) });
                mb.Items.Add(it);
            }
            return mb;
        }

        void Save()
        {
            var root = new XElement("mailbox", new XAttribute("rev", Rev));
            foreach (StoreFolder f in Folders)
            {
                var e = new XElement("folder", new XAttribute("id", f.Id), new XAttribute("name", f.DisplayName ?? string.Empty),
                    new XAttribute("class", f.FolderClass ?? string.Empty), new XAttribute("created", f.CreatedRev), new XAttribute("rev", f.Rev));
                if (f.ParentId != null) e.Add(new XAttribute("parent", f.ParentId));
                if (f.WellKnown.HasValue) e.Add(new XAttribute("wk", (int)f.WellKnown.Value));
                if (f.Hidden) e.Add(new XAttribute("hidden", true));
                if (f.Deleted) e.Add(new XAttribute("deleted", true));
                root.Add(e);
            }
            foreach (StoreItem it in Items)
            {
                var e = new XElement("item", new XAttribute("id", it.Id), new XAttribute("folder", it.FolderId),
                    new XAttribute("class", it.ItemClass ?? string.Empty), new XAttribute("modified", it.LastModified.ToString("o")));
                foreach (var p in it.Props)
                    e.Add(new XElement("p", new XAttribute("n", p.Key), p.Value));
                foreach (StoreAttachment a in it.Attachments)
                    e.Add(new XElement("a", new XAttribute("id", a.Id), new XAttribute("name", a.Name ?? string.Empty), new XAttribute("photo", a.IsContactPhoto), Convert.ToBase64String(a.Content ?? new byte[0])));
                root.Add(e);
            }
            string sTmp = File + ".tmp";
            using (XmlWriter w = XmlWriter.Create(sTmp, new XmlWriterSettings { Indent = true, NewLineHandling = NewLineHandling.Entitize }))
                new XDocument(root).Save(w);
            if (System.IO.File.Exists(File))
                System.IO.File.Delete(File);
            System.IO.File.Move(sTmp, File);
        }

        public static string NewId()
        {
            return Guid.NewGuid().ToString("N");
        }

        void CreateDefaultFolders()
        {
            StoreFolder root = AddFolder(null, "Root", "IPF.Note", WellKnownFolderName.Root);
            StoreFolder top = AddFolder(root.Id, "Top of Information Store", "IPF.Note", WellKnownFolderName.MsgFolderRoot);
            AddFolder(root.Id, "Finder", "IPF.Note", WellKnownFolderName.SearchFolders);
            AddFolder(top.Id, "Calendar", "IPF.Appointment", WellKnownFolderName.Calendar);
            AddFolder(top.Id, "Contacts", "IPF.Contact", WellKnownFolderName.Contacts);
            AddFolder(top.Id, "Deleted Items", "IPF.Note", WellKnownFolderName.DeletedItems);
            AddFolder(top.Id, "Drafts", "IPF.Note", WellKnownFolderName.Drafts);
            AddFolder(top.Id, "Inbox", "IPF.Note", WellKnownFolderName.Inbox);
            AddFolder(top.Id, "Journal", "IPF.Journal", WellKnownFolderName.Journal);
            AddFolder(top.Id, "Junk Email", "IPF.Note", WellKnownFolderName.JunkEmail);
            AddFolder(top.Id, "Notes", "IPF.StickyNote", WellKnownFolderName.Notes);
            AddFolder(top.Id, "Outbox", "IPF.Note", WellKnownFolderName.Outbox);
            AddFolder(top.Id, "Sent Items", "IPF.Note", WellKnownFolderName.SentItems);
            AddFolder(top.Id, "Tasks", "IPF.Task", WellKnownFolderName.Tasks);
        }

        public StoreFolder AddFolder(string sParentId, string sName, string sClass, WellKnownFolderName? wk = null)
        {
            var f = new StoreFolder { Id = NewId(), ParentId = sParentId, DisplayName = sName, FolderClass = sClass, WellKnown = wk };
            f.CreatedRev = f.Rev = ++Rev;
            Folders.Add(f);
            return f;
        }

        public StoreFolder FindFolder(FolderId id)
        {
            if (id == null)
                return null;
            return Folders.FirstOrDefault(f => !f.Deleted && (id.FolderName.HasValue ? f.WellKnown == id.FolderName : string.Equals(f.Id, id.UniqueId, StringComparison.OrdinalIgnoreCase)));
        }

        public StoreFolder GetFolder(FolderId id)
        {
            StoreFolder f = FindFolder(id);
            if (f == null)
                throw new ServiceResponseException(new ServiceResponse(ServiceError.ErrorFolderNotFound, "The specified folder could not be found in the store."));
            return f;
        }

        public StoreItem FindItem(string sId)
        {
            return Items.FirstOrDefault(i => string.Equals(i.Id, sId, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Writes a new item into the folder and gives the item its id, time and attachment ids.</summary>
        public void SaveItem(Item item, StoreFolder folder)
        {
            var si = new StoreItem { Id = NewId(), FolderId = folder.Id, ItemClass = item.ItemClass, LastModified = DateTime.UtcNow };
            item.Write(si.Props, Account);
            foreach (Attachment a in item.Attachments)
            {
                var fa = a as FileAttachment;
                a.Id = NewId();
                si.Attachments.Add(new StoreAttachment { Id = a.Id, Name = a.Name, IsContactPhoto = fa != null && fa.IsContactPhoto, Content = fa == null ? null : fa.Content });
            }
            Items.Add(si);
            item.Load(si);
        }

        public ServiceResponse DeleteItem(string sId, DeleteMode mode)
        {
            StoreItem si = sId == null ? null : FindItem(sId);
            if (si == null)
                return new ServiceResponse(ServiceError.ErrorItemNotFound, "The specified object was not found in the store.");
            StoreFolder deleted = FindFolder(new FolderId(WellKnownFolderName.DeletedItems));
            if (mode == DeleteMode.MoveToDeletedItems && deleted != null && si.FolderId != deleted.Id)
            {
                si.FolderId = deleted.Id;
                si.LastModified = DateTime.UtcNow;
            }
            else
                Items.Remove(si);
            return new ServiceResponse();
        }

        public bool IsBelow(StoreFolder f, StoreFolder root)
        {
            for (StoreFolder p = f; p != null && p.ParentId != null; )
            {
                if (p.ParentId == root.Id)
                    return true;
                p = Folders.FirstOrDefault(x => x.Id == p.ParentId);
            }
            return false;
        }

        /// <summary>Folders below the root, each parent before its children.</summary>
        public IEnumerable<StoreFolder> Tree(StoreFolder root)
        {
            foreach (StoreFolder f in Folders.Where(x => x.ParentId == root.Id))
            {
                yield return f;
                foreach (StoreFolder c in Tree(f))
                    yield return c;
            }
        }
    }

    /// <summary>
    /// The HTTP response of a refused request, carried by the WebException inside ServiceRequestException.
    /// HttpWebResponse has no public constructor, so the object is made without one.
    /// </summary>
    internal class StoreHttpResponse : HttpWebResponse
    {
        HttpStatusCode m_code;
        StoreHttpResponse() : base(null, new System.Runtime.Serialization.StreamingContext()) { }
        public static StoreHttpResponse Create(HttpStatusCode code)
        {
            var r = (StoreHttpResponse)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(StoreHttpResponse));
            r.m_code = code;
            return r;
        }
        public override HttpStatusCode StatusCode { get { return m_code; } }
        public override string StatusDescription { get { return m_code.ToString(); } }
    }
}
